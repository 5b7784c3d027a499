using Android.Content;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Services;

namespace JalvaTro.Droid.Activities
{
    /// <summary>
    /// Receives "BUILDARY_DIARY_SWITCH_PROJECT" (registered by MainActivity) with an int extra
    /// "ProjectId", the diary-side twin of the BUILDARY_TICKETS_SWITCH_PROJECT broadcast that
    /// DroidAppLoader sends. Like a launch intent in SplashScreen, it hands the project to
    /// StartAppState and opens Home, which loads that project and its diary list.
    /// </summary>
    public class JalvaTroDroidProjectReciever : MvxBroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            // A missing extra gives 0, which means no project was requested.
            int projectId = intent.GetIntExtra("ProjectId", 0);

            if (projectId == 0)
                return;

            var startAppState = Mvx.IoCProvider.Resolve<StartAppState>();
            startAppState.ProjectId = projectId;
            startAppState.ResolveIntentRequest = true;

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<HomeViewModel>();
        }
    }
}

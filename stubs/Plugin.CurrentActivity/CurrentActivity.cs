// Stand-in for Plugin.CurrentActivity (not served): plain stand-in. Activity is the one set, else the activity on top of
// the Android host stand-in's activity stack.
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        Android.App.Activity activity;

        public Android.App.Activity Activity
        {
            get => activity != null && !activity.IsFinishing ? activity : Android.App.Instrumentation.Instance.CurrentActivity;
            set => activity = value;
        }
    }
}

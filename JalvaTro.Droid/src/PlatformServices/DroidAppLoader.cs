/*
 * Hands a project, or one entry of it, over to the companion app installed as
 * com.elterel.galrovan. Each method resolves the current top activity from MvvmCross and sends an
 * implicit broadcast describing the request. It then starts the companion's launcher intent with
 * the same extras, or opens its Play Store page when there is no launcher intent. Any failure,
 * such as no top activity or no app for the store link, is caught and dropped, so callers get no
 * signal.
 */
using JalvaTro.Data;
using System;
using Android.App;
using Android.Content;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Droid.Activities;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidAppLoader : IAppLoader
    {

        public void CreateTicket(int projectId, OtherEntry entry)
        {
            try
            {
                Activity mContext = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

                // The broadcast carries the project, the section type as the enum's int value and
                // the entry id; any receiver registered for this action gets it whether or not the
                // companion is launched afterwards.
                Intent toSend = new Intent("BUILDARY_TICKETS_CREATE_OTHER_ENTRY_TICKET");
                toSend.PutExtra("EntryProjectId", projectId);
                toSend.PutExtra("SectionType", (int)entry.Header.Section.Type);
                toSend.PutExtra("EntryId", entry.Id);              
                mContext.SendBroadcast(toSend);


                // GetLaunchIntentForPackage returns null when the package is not installed or has
                // no launcher activity, which selects the store fallback below.
                Intent LaunchTransintentIntent = mContext.PackageManager.GetLaunchIntentForPackage("com.elterel.galrovan");

                if (LaunchTransintentIntent != null)
                {

                    LaunchTransintentIntent.PutExtra("ProjectId", projectId);
                    // The project id goes out under both ProjectId and EntryProjectId.
                    LaunchTransintentIntent.PutExtra("EntryProjectId", projectId);
                    LaunchTransintentIntent.PutExtra("SectionType", (int)entry.Header.Section.Type);
                    LaunchTransintentIntent.PutExtra("EntryId", entry.Id);


                    mContext.StartActivity(LaunchTransintentIntent);

                }
                else
                {
                    var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=com.elterel.galrovan");
                    var intent = new Intent(Intent.ActionView, uri);
                    mContext.StartActivity(intent);
                }

            }
            catch (Exception ex)
            {
            }
        }


        public void OpenTickets(int projectId)
        {
            try
            {
                Activity mContext = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

                Intent toSend = new Intent("BUILDARY_TICKETS_SWITCH_PROJECT");
                toSend.PutExtra("ProjectId", projectId);
                mContext.SendBroadcast(toSend);


                Intent LaunchTransintentIntent = mContext.PackageManager.GetLaunchIntentForPackage("com.elterel.galrovan");

                if (LaunchTransintentIntent != null)
                {

                    LaunchTransintentIntent.PutExtra("ProjectId", projectId);

                    mContext.StartActivity(LaunchTransintentIntent);

                }
                else
                {
                    var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=com.elterel.galrovan");
                    var intent = new Intent(Intent.ActionView, uri);
                    mContext.StartActivity(intent);
                }

            }
            catch (Exception ex)
            {
            }
        }
    }
}

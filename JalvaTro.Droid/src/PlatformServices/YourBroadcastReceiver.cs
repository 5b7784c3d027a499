/*
 * Registered through the attributes on its class, so Android creates it for matching broadcasts
 * without any runtime registration call.
 */
using System;
using Android.App;
using Android.Content;
using MvvmCross.Platforms.Android.Services;

namespace JalvaTro.Droid.PlatformServices
{
    /// <summary>
    /// Listens for the "com.elterel.buildary_onlinex" action, yet only reacts to "YOUR_ACTION".
    /// </summary>
    [BroadcastReceiver(Enabled = true), IntentFilter(new[] { "com.elterel.buildary_onlinex" })]
    public class YourBroadcastReceiver : MvxBroadcastReceiver
    {

        
        public override void OnReceive(Context context, Intent intent)
        {


            if (intent.Action == "YOUR_ACTION")
            {
               

                // GetIntExtra falls back to 0 when ProjectId is absent.
                int projectId = intent.GetIntExtra("ProjectId", 0);

            }



        }


    }
}

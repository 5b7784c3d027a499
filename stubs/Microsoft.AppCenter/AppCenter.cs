// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics (not served): plain
// stand-in. Nothing is sent anywhere: errors and events the app reports are written to Serilog's static Log.
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The app secret is ignored and no SDK starts; the real AppCenter.Start starts the named
        /// services with that secret.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Log.Information("AppCenter stand-in started with {Services}", services.Select(s => s.Name).ToArray());
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string Text { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) =>
            Log.Error(exception, "AppCenter stand-in TrackError {Properties} {Attachments}", properties, attachments?.Select(a => a.FileName).ToArray());
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Log.Information("AppCenter stand-in TrackEvent {Name} {Properties}", name, properties);
    }
}

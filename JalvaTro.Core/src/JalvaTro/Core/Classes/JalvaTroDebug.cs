/*
 * Shows debug toasts only while the Debug switch is on. It joins a message and an optional
 * exception into one text, logs that text through Serilog at debug level and hands it to
 * DeltaUserDialogs.Toast.
 */
using JalvaTro.Core.Helpers;
using Serilog;
using System;

namespace JalvaTro.Core.Classes
{
    public static class JalvaTroDebug
    {
        public static bool Debug { get; set; }
        public static bool Test { get; set; }
        public static bool HideDbErrors { get; set; }


        public static void Toast(string message, Exception exception = null)
        {
            if (Debug)
            {
                var msg = BuildMessage(message, exception);
                // Empty text is dropped, for example an empty message with no exception.
                if (!string.IsNullOrEmpty(msg))
                {
                    Log.Debug($"Debug Toast : {msg}");
                    try
                    {

                        DeltaUserDialogs.Toast(msg);
                    }
                    catch (Exception e)
                    {
                        // A failure while showing the toast is logged as an error and not
                        // rethrown.
                        Log.Error(e, "JalvaTroDebug exception Toast");

                    }
                }
            }
        }
        public static void Toast(Exception exception)
        {
            Toast("", exception);
        }
        /// <summary>
        /// When both parts are present, the message comes first and the exception text follows on
        /// its own line. For example, "Save failed" and "Disk full" become two lines.
        /// </summary>
        private static string BuildMessage(string message, Exception exception = null)
        {
            string res;
            if (exception == null)
            {
                res = message;
            }
            else if (string.IsNullOrEmpty(message))
            {
                res = exception.Message;
            }
            else
            {
                res = message + "\n" + exception.Message;

            }
            return res;
        }
    }
}

/*
 * Wraps the Acr.UserDialogs singleton so that alerts, confirmations, toasts and loading indicators
 * rarely pass exceptions to callers. Alert and confirm calls first hide any loading indicator. On
 * failure they retry twice, after 500 ms and then 1000 ms pauses, logging each failure through
 * Serilog. An alert that still fails falls back to a toast, and a confirmation that still fails
 * shows the error as a toast and reports false. Loading calls only log and swallow errors, while
 * PromptAsync passes straight through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Serilog;

namespace JalvaTro.Core.Helpers
{
    public static class DeltaUserDialogs
    {
        public static async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            try
            {
                // Only the first attempt hides the loading indicator; the retries below go
                // straight to the alert.
                HideLoading();
                await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);
            }
            catch (Exception)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error($"DeltaUserDialogs AlertAsync error 1 : {message}");
                    await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);

                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                    Log.Error($"DeltaUserDialogs AlertAsync error 2 : {message}");

                    try
                    {
                        await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);
                    }
                    catch (Exception)
                    {
                        // Last resort: the text reads "title : message", for example "Error : Save
                        // failed". With a null title it begins with " : ".
                        await DeltaUserDialogs.ToastAsync($"{title} : {message}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Identical to ConfirmAsync; it forwards all arguments unchanged.
        /// </summary>
        public static async Task<Boolean> ConfirmAlertAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return await ConfirmAsync(message, title, okText, cancelText, cancelToken);
        }

        public static async Task<Boolean> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            // Starts false, so the method reports false whenever no dialog call completed.
            Boolean result = false;
            try
            {
                HideLoading();
                result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
            }
            catch (Exception)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error($"DeltaUserDialogs ConfirmAlertAsync error 1 : {message}");
                    result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                    Log.Error($"DeltaUserDialogs ConfirmAlertAsync error 2 : {message}");

                    try
                    {
                        result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
                    }
                    catch (Exception ex)
                    {
                        // A false returned from here cannot be told apart from the user pressing
                        // cancel.
                        await DeltaUserDialogs.ToastAsync(ex.Message);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The first attempt shows a black toast with white text and ignores dismissTimer. Only the
        /// fallback call passes dismissTimer, and it uses the library's default styling.
        /// </summary>
        public static void Toast(string title, TimeSpan? dismissTimer = null)
        {
            try
            {
                var toastConfig = new ToastConfig(title)
                {
                    BackgroundColor = System.Drawing.Color.Black,
                    MessageTextColor = System.Drawing.Color.White
                };
                UserDialogs.Instance.Toast(toastConfig);
            }
            catch (Exception)
            {
                try
                {
                    Task.Delay(500);
                    Log.Error($"DeltaUserDialogs Toast error 1 : {title}");
                    UserDialogs.Instance.Toast(title, dismissTimer);
                }
                catch (Exception)
                {
                    Task.Delay(1000);
                    Log.Error($"DeltaUserDialogs Toast error 2 : {title}");
                }
            }
        }

        /// <summary>
        /// Same flow as Toast, but the pauses between attempts are awaited; the toast call itself
        /// is synchronous.
        /// </summary>
        public static async Task ToastAsync(string title, TimeSpan? dismissTimer = null)
        {
            try
            {
                var toastConfig = new ToastConfig(title)
                {
                    BackgroundColor = System.Drawing.Color.Black,
                    MessageTextColor = System.Drawing.Color.White
                };
                UserDialogs.Instance.Toast(toastConfig);
            }
            catch (Exception)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error($"DeltaUserDialogs Toast error 1 : {title}");
                    UserDialogs.Instance.Toast(title, dismissTimer);
                }
                catch (Exception)
                {
                    await Task.Delay(1000);
                    Log.Error($"DeltaUserDialogs Toast error 2 : {title}");
                }
            }
        }


        
        /// <summary>
        /// Failures are logged with the title and swallowed, so the caller carries on even if no
        /// indicator appeared.
        /// </summary>
        public static void ShowLoading(string title = null, MaskType? maskType = null)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(title, maskType);
            }
            catch (Exception)
            {
                Log.Error($"DeltaUserDialogs ShowLoading error  : {title}");
            }
        }

        /// <summary>
        /// Called at the start of AlertAsync and ConfirmAsync; errors are logged and swallowed.
        /// </summary>
        public static void HideLoading()
        {
            try
            {
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                Log.Error($"DeltaUserDialogs HideLoading error ");
            }
        }

        /// <summary>
        /// Unlike the other members, this has no retry or catch, so any exception from the dialog
        /// reaches the caller. It also does not hide an open loading indicator first.
        /// </summary>
        public static async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            return await UserDialogs.Instance.PromptAsync(message, title, okText, cancelText, placeholder, inputType, cancelToken);
        }
    }
}

/*
 * Wraps the shared Acr.UserDialogs instance for alerts, confirms, toasts, loading masks and
 * prompts, adding retries because a dialog call can throw. Alerts and confirms first hide any
 * loading mask, then try up to three times with delays of 500 ms and 1000 ms between attempts,
 * logging each failure through Serilog. Toast and loading calls log their errors and swallow them,
 * and PromptAsync passes straight through with no handling. ConfirmAlertAsync only forwards to
 * ConfirmAsync.
 */
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services
{
    public class deltaUserDialogService : IDeltaUserDialogService
    {
        /// <summary>
        /// The third attempt is not guarded, so if it throws, the exception reaches the caller.
        /// </summary>
        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            try
            {
                // Any visible loading mask is closed before the alert is shown.
                HideLoading();
                await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);
            }
            catch (Exception e1)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error(string.Format("DeltaUserDialogs AlertAsync error 1 : {0}", message));
                    await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);
                }
                catch (Exception e2)
                {
                    await Task.Delay(1000);
                    // Only this last attempt replaces a null or empty message with fixed
                    // placeholder text, which is then both logged and displayed.
                    if(string.IsNullOrEmpty(message))
                    {
                        message = "message==null";
                    }
                    Log.Error(string.Format("DeltaUserDialogs AlertAsync error 2 : {0}", message));
                    await UserDialogs.Instance.AlertAsync(message, title, okText, cancelToken);
                }

            }
        }
        public async Task<bool> ConfirmAlertAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return await ConfirmAsync(message, title, okText, cancelText, cancelToken);
        }
        /// <summary>
        /// Returns the user's choice; if all three attempts fail, it shows the last error as a
        /// toast and returns false instead of throwing.
        /// </summary>
        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            bool result = false;
            try
            {
                HideLoading();
                result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
            }
            catch (Exception e1)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error(string.Format("DeltaUserDialogs ConfirmAlertAsync error 1 : {0}", message));
                    result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
                }
                catch (Exception e2)
                {
                    await Task.Delay(1000);
                    Log.Error(string.Format("DeltaUserDialogs ConfirmAlertAsync error 2 : {0}", message));
                    try
                    {
                        result = await UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText, cancelToken);
                    }
                    catch (Exception e3)
                    {
                        await ToastAsync(e3.Message);
                        result = false;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Tries the toast twice; a second failure is only logged, so callers never see an
        /// exception.
        /// </summary>
        public void Toast(string title, TimeSpan? dismissTimer = null)
        {
            try
            {
                UserDialogs.Instance.Toast(title, dismissTimer);
            }
            catch (Exception e1)
            {
                try
                {
                    Task.Delay(500);
                    Log.Error(string.Format("DeltaUserDialogs Toast error 1 : {0}", title));
                    UserDialogs.Instance.Toast(title, dismissTimer);
                }
                catch (Exception e2)
                {
                    Task.Delay(1000);
                    Log.Error(string.Format("DeltaUserDialogs Toast error 2 : {0}", title));
                }

            }
        }
        /// <summary>
        /// UserDialogs' Toast call is synchronous, so awaiting this method only waits on the retry
        /// path.
        /// </summary>
        public async Task ToastAsync(string title, TimeSpan? dismissTimer = null)
        {
            try
            {
                UserDialogs.Instance.Toast(title, dismissTimer);
            }
            catch (Exception e1)
            {
                try
                {
                    await Task.Delay(500);
                    Log.Error(string.Format("DeltaUserDialogs Toast error 1 : {0}", title));
                    UserDialogs.Instance.Toast(title, dismissTimer);
                }
                catch (Exception e2)
                {
                    await Task.Delay(1000);
                    Log.Error(string.Format("DeltaUserDialogs Toast error 2 : {0}", title));
                }

            }
        }
        /// <summary>
        /// A null title becomes the common_LoadingData resource text, while an explicit empty
        /// string is kept as is.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            try
            {
                if(title == null)
                {
                    title = CoreResourceManager.GetResourceString("common_LoadingData");
                }
                UserDialogs.Instance.ShowLoading(title, maskType);
            }
            catch (Exception e1)
            {

                Log.Error(string.Format("DeltaUserDialogs ShowLoading error  : {0}", title));

            }
        }
        /// <summary>
        /// AlertAsync and ConfirmAsync call this before showing a dialog, so a failure here is
        /// logged and swallowed rather than aborting the dialog.
        /// </summary>
        public void HideLoading()
        {
            try
            {
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception e1)
            {

                Log.Error(string.Format("DeltaUserDialogs HideLoading error "));

            }
        }
        /// <summary>
        /// Has no retry or catch, so exceptions from the prompt reach the caller.
        /// </summary>
        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            return await UserDialogs.Instance.PromptAsync(message, title, okText, cancelText, placeholder, inputType, cancelToken);
        }
    }
}

/*
 * Declares the app's user dialogs built on Acr.UserDialogs types: alerts, two confirmation forms,
 * a text prompt returning PromptResult, a loading indicator driven by separate show and hide
 * calls, and toasts. Optional titles and button texts default to null. Each awaitable dialog
 * accepts an optional cancellation token.
 */
using Acr.UserDialogs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services
{
    public interface IDeltaUserDialogService
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAlertAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        void HideLoading();
        /// <summary>
        /// placeholder defaults to an empty string and inputType to InputType.Default.
        /// </summary>
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = MaskType.None);
        /// <summary>
        /// Toast has a synchronous form and an awaitable ToastAsync form; both take an optional
        /// dismissTimer.
        /// </summary>
        void Toast(string title, TimeSpan? dismissTimer = null);
        Task ToastAsync(string title, TimeSpan? dismissTimer = null);
    }
}

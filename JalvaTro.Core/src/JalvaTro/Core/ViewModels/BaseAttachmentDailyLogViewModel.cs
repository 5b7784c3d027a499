/*
 * Opens a daily-log entry's attachments, either in the app's document viewer or with the
 * platform's default handler, and offers both through an action sheet. Both open paths share the
 * same steps. They use the attachment's bytes if it has them and otherwise fetch them from the
 * attachment service, then write them to a file through the document viewer. Failures become user
 * alerts. For a server that does not respond, the user may confirm a retry, which calls the same
 * method again. Each path shows a loading mask and hides it once the outcome is known.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Core.ViewModels.DailyLog;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.Services;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public abstract class BaseAttachmentDailyLogViewModel : DailyLogBaseViewModel
    {
        /// <summary>
        /// Fetches attachment bytes when the attachment holds none of its own.
        /// </summary>
        protected IEntryAttachmentService entryAttachmentService;

        /// <summary>
        /// Saves attachment bytes to a file, and shows that file for ShowAttachment.
        /// </summary>
        protected IDocumentViewer documentViewer;

        public BaseAttachmentDailyLogViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, JalvaTroState jalvaTroState, ISettings settings, IEntryAttachmentService entryAttachmentService, IDocumentViewer documentViewer) : base(navigationService, logProvider, deltaUserDialogService, jalvaTroState, settings)
        {
            this.documentViewer = documentViewer;
            this.entryAttachmentService = entryAttachmentService;

            // Views bind to these commands: the first opens an attachment directly, the second
            // shows the action sheet.
            ShowAttachmentCommand = new MvxAsyncCommand<EntryAttachment>(ShowAttachment);
            ActionAttachmentCommand = new MvxAsyncCommand<EntryAttachment>(ActionAttachment);
        }
        /// <summary>
        /// Show attachment
        /// </summary>
        /// <param name="attachment">EntryAttachment</param>
        /// <returns></returns>
        public virtual async Task<bool> ShowAttachment(EntryAttachment attachment)
        {
            // Stays true only when no exception is caught; any failure, including one followed by
            // a confirmed retry, returns false.
            bool res = true;
            try
            {
                DeltaUserDialogService.ShowLoading(maskType: MaskType.Gradient);
                byte[] attachmentData;
                // Null and zero-length data are treated alike, so an attachment with no bytes
                // loaded is fetched from the service.
                if (attachment.Data == null || attachment.Data.Length == 0)
                {
                    attachmentData = await entryAttachmentService.GetAttachmentDataAsync(attachment);
                }
                else attachmentData = attachment.Data;
                var stream = new MemoryStream(attachmentData);

                // The same stream is passed first for saving and then for showing, under the
                // attachment's name.
                await documentViewer.SaveFileStreamAsync(stream, attachment.Name);
                await documentViewer.ShowDocumentStreamAsync(stream, attachment.Name, "");
            }
            catch (NotFoundOfflineException offlineEx)
            {
                // Raised when the attachment is not held offline and cannot be fetched, so the
                // user gets a fixed message and no retry.
                await DeltaUserDialogService.AlertAsync(Resources.ResourceManager.GetString("attachment_IsUnaviableInOffline"));
                res = false;

            }
            catch (Core.ApiService.NotResponseException notResponseEx)
            {
                ExceptionAlertHelper exceptionAlertHelperServerEx = new ExceptionAlertHelper(DeltaUserDialogService);
                // If the user confirms the retry, the whole method runs again with its own loading
                // mask and result, but this call still returns false.
                if (await exceptionAlertHelperServerEx.ShowConfirmAlertAsync(notResponseEx, ""))
                {
                    await ShowAttachment(attachment);
                };
                res = false;
            }
            catch (Exception ex)
            {
                // Unexpected errors are reported to crash tracking before the generic alert is
                // shown.
                Crashes.TrackError(ex);
                ExceptionAlertHelper exceptionAlertHelper = new ExceptionAlertHelper(DeltaUserDialogService);
                await exceptionAlertHelper.ShowAlertAsync(ex, "");
                res = false;
            }

            // This runs after both success and every caught exception, because all of them are
            // handled inside the method.
            DeltaUserDialogService.HideLoading();

            return res;
        }
        /// <summary>
        /// Other handle attachment
        /// </summary>
        /// <param name="attachment">EntryAttachment</param>
        /// <returns></returns>
        public virtual async Task<bool> OtherAttachmentAction(EntryAttachment attachment)
        {
            bool res = true;
            try
            {
                DeltaUserDialogService.ShowLoading(maskType: MaskType.Gradient);
                byte[] attachmentData;
                if (attachment.Data == null || attachment.Data.Length == 0)
                {
                    attachmentData = await entryAttachmentService.GetAttachmentDataAsync(attachment);
                }
                else attachmentData = attachment.Data;
                // Unlike ShowAttachment, the saved file's path is kept and handed to the platform
                // launcher, which opens the file in another app.
                var stream = new MemoryStream(attachmentData);

                var path = await documentViewer.SaveFileStreamAsync(stream, attachment.Name);
                await Launcher.OpenAsync(new OpenFileRequest(attachment.Name, new ReadOnlyFile(path)));
            }
            catch (NotFoundOfflineException offlineEx)
            {
                await DeltaUserDialogService.AlertAsync(Resources.ResourceManager.GetString("attachment_IsUnaviableInOffline"));
                res = false;

            }
            catch (Core.ApiService.NotResponseException notResponseEx)
            {
                ExceptionAlertHelper exceptionAlertHelperServerEx = new ExceptionAlertHelper(DeltaUserDialogService);
                if (await exceptionAlertHelperServerEx.ShowConfirmAlertAsync(notResponseEx, ""))
                {
                    // On confirmation the method retries itself recursively, just as
                    // ShowAttachment does.
                    await OtherAttachmentAction(attachment);
                };
                res = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ExceptionAlertHelper exceptionAlertHelper = new ExceptionAlertHelper(DeltaUserDialogService);
                await exceptionAlertHelper.ShowAlertAsync(ex, "");
                res = false;
            }

            DeltaUserDialogService.HideLoading();

            return res;
        }
        public IMvxAsyncCommand<EntryAttachment> ShowAttachmentCommand { get; private set; }
        public IMvxAsyncCommand<EntryAttachment> ActionAttachmentCommand { get; private set; }

        /// <summary>
        /// Show Action Cheet
        /// </summary>
        /// <param name="attachment"></param>
        /// <returns></returns>
        private async Task ActionAttachment(EntryAttachment attachment)
        {
            // These option labels are compared with the chosen text below, so a label changed here
            // must also change in those checks.
            string[] buttons = {
                GetResourceString("common_Show"),
                GetResourceString("attachment_OtherAction"),
                GetResourceString("attachment_ShowInfo"),
            };

            string destructionButton = null;
            string cancelButton = GetResourceString("common_Cancel");

            // No destructive button is given; cancelling or dismissing returns text that matches
            // no option, so nothing happens.
            var result = await UserDialogs.Instance.ActionSheetAsync(attachment.Name, cancelButton, destructionButton, buttons: buttons);

            if (result == GetResourceString("common_Show"))
            {
                await ShowAttachmentCommand.ExecuteAsync(attachment);
            }
            else if (result == GetResourceString("attachment_OtherAction"))
            {
                await OtherAttachmentAction(attachment);
            }
            else if (result == GetResourceString("attachment_ShowInfo"))
            {
                // Shows the attachment size formatted by FileSizeFormatter, titled with the
                // attachment name.
                await DeltaUserDialogService.AlertAsync($"{Resources.ResourceManager.GetString("attachmentInfo_Size")} : {FileSizeFormatter.FormatSize(attachment.Size)}", title: attachment.Name);
            }
        }
    }
}

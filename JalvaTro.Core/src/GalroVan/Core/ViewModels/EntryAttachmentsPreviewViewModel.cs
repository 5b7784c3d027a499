/*
 * Manages a caller-owned collection of entry attachments: it loads thumbnail previews, opens
 * attachment content and removes attachments or marks them deleted. An attachment's bytes come
 * from the attachment itself or, when missing, from the service's local source. They are then
 * saved through the document viewer and either shown in the app or handed to the platform
 * launcher. ActionAttachment builds an action sheet and routes the tapped caption to the show,
 * other-action, info and delete paths by comparing it with resource strings. Deletion changes the
 * collection passed to the constructor and raises AttachmentsPreviewChanged so the owner can
 * react.
 */
using GalroVan.Core;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using MvvmCross.Navigation;

namespace GalroVan.Core.ViewModels
{
    public class EntryAttachmentsPreviewViewModel : MvxViewModel
    {
        private IEntryAttachmentService EntryAttachmentService { get; set; }
        private IDocumentViewer DocumentViewer { get; set; }
        private IDeltaUserDialogService DeltaUserDialogService { get; set; }
        private IMvxNavigationService navigationService;
        /// <summary>
        /// This is the same collection instance the caller passed in, so removals made here are
        /// visible to the caller.
        /// </summary>
        private ObservableCollection<EntryAttachment> Attachments { get; set; }
        public bool PreviewsLoading { get; set; } = false;
        public bool Loaded { get; set; } = false;
        /// <summary>
        /// The event is raised with null EventArgs after each deletion, so handlers must not
        /// dereference e.
        /// </summary>
        public delegate void AttachmentsPreviewChangedHandler(object sender, EventArgs e);
        public event AttachmentsPreviewChangedHandler AttachmentsPreviewChanged;

        public EntryAttachmentsPreviewViewModel(ObservableCollection<EntryAttachment> parameter, IEntryAttachmentService entryAttachmentApiService, IDocumentViewer documentViewer, IDeltaUserDialogService deltaUserDialogService, IMvxNavigationService navigationService)
        {
            Attachments = parameter;
            EntryAttachmentService = entryAttachmentApiService;
            DocumentViewer = documentViewer;
            this.navigationService = navigationService;
            DeltaUserDialogService = deltaUserDialogService;



            // allowConcurrentExecutions is false for all three commands, so each command reports
            // CanExecute false while a run is in progress.
            ShowAttachmentCommand = new MvxAsyncCommand<EntryAttachment>(ShowAttachment, null, false);
            DeleteAttachmentCommand = new MvxAsyncCommand<EntryAttachment>(DeleteAttachment, null, false);
            ActionAttachmentCommand = new MvxAsyncCommand<EntryAttachment>(ActionAttachment, null, false);
        }
        /// <summary>
        /// Shows a loading mask, gets the bytes, saves them and shows them, returning false on any
        /// handled failure.
        /// </summary>
        private async Task<bool> ShowAttachment(EntryAttachment attachment)
        {
            bool res = true;
            try
            {
                DeltaUserDialogService.ShowLoading(null, Acr.UserDialogs.MaskType.Gradient);
                byte[] data = null;
                // An empty array is treated like null, so an attachment whose Data has zero length
                // is also fetched from the service.
                if (attachment.Data == null || attachment.Data.Length == 0)
                {
                    data = await EntryAttachmentService.GetAttachmentDataAsync(attachment, RequiredDataSource.Local);
                }
                else
                {
                    data = attachment.Data;
                }
                // The same MemoryStream is passed to the viewer twice, first to save the file and
                // then to show it.
                MemoryStream stream = new MemoryStream(data);
                await DocumentViewer.SaveFileStreamAsync(stream, attachment.Name);
                await DocumentViewer.ShowDocumentStreamAsync(stream, attachment.Name,"");
            }
            catch (NotFoundOfflineException e1)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_IsUnaviableInOffline"));
                res = false;

            }
            catch (NotResponseException e1)
            {
                // A confirmed retry calls this method recursively; the outer call still returns
                // false, and each level calls HideLoading on its way out.
                if (await new ExceptionAlertHelper(DeltaUserDialogService).ShowConfirmAlertAsync(e1))
                {
                    await ShowAttachment(attachment);
                }
                res = false;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                res = false;
            }
            // Reached on every path, since all exceptions are caught above.
            DeltaUserDialogService.HideLoading();
            return res;
        }
        /// <summary>
        /// Follows the same data path as ShowAttachment, but the saved file is opened with the
        /// Xamarin.Essentials launcher so another app handles it.
        /// </summary>
        private async Task<bool> OtherAttachmentAction(EntryAttachment attachment)
        {
            bool res = true;
            try
            {
                DeltaUserDialogService.ShowLoading(null, Acr.UserDialogs.MaskType.Gradient);
                byte[] data = null;
                if (attachment.Data == null || attachment.Data.Length == 0)
                {
                    data = await EntryAttachmentService.GetAttachmentDataAsync(attachment, RequiredDataSource.Local);
                }
                else
                {
                    data = attachment.Data;
                }
                MemoryStream stream = new MemoryStream(data);
                // The launcher opens the path returned by the save, so the file must be written
                // before OpenAsync is called.
                string path = await DocumentViewer.SaveFileStreamAsync(stream, attachment.Name);
                await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest(attachment.Name, new Xamarin.Essentials.ReadOnlyFile(path)));
            }
            catch (NotFoundOfflineException e1)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_IsUnaviableInOffline"));
                res = false;

            }
            catch (NotResponseException e1)
            {
                if (await new ExceptionAlertHelper(DeltaUserDialogService).ShowConfirmAlertAsync(e1))
                {
                    await OtherAttachmentAction(attachment);
                }
                res = false;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                res = false;
            }
            DeltaUserDialogService.HideLoading();
            return res;
        }
        public IMvxAsyncCommand<EntryAttachment> ShowAttachmentCommand { get; private set; }

        /// <summary>
        /// Iterates over a snapshot copy so the live collection can change during the awaits, and
        /// looks each item up again by Id. An item removed in the meantime gives null and is
        /// skipped; with duplicate Ids, the first match is used.
        /// </summary>
        public async Task<ObservableCollection<EntryAttachment>> GetAttachmentsPreview(ObservableCollection<EntryAttachment> attachments = null, bool forceRefresh = false)
        {
            // A null argument falls back to the constructor's collection, but the method always
            // returns that collection, even when a different one was passed in.
            if (attachments == null) attachments = Attachments;
            PreviewsLoading = true;
            try
            {
                foreach (var item in new List<EntryAttachment>(attachments))
                {
                    var attachment = attachments.FirstOrDefault(p => p.Id == item.Id);
                    // Skips items with no available preview, and keeps previews that are already
                    // loaded unless forceRefresh is true.
                    if (attachment != null && attachment.PreviewAvailable && (attachment.Preview == null || forceRefresh))
                    {
                        try
                        {

                            var data = await EntryAttachmentService.GetAttachmentPrewiewAsync(attachment, RequiredDataSource.Local);
                            attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };

                        }
                        catch (Exception)
                        {
                            attachment.Preview = null;
                            await DeltaUserDialogService.ToastAsync(CoreResourceManager.GetResourceString("attachment_PreviewLoadinError"));
                        }
                    }
                }
                PreviewsLoading = false;
                Loaded = true;
            }
            catch (Exception e)
            {
                // Reached only for errors outside the per-item handler; in that case Loaded stays
                // false and PreviewsLoading stays true.
                Crashes.TrackError(e);
                await DeltaUserDialogService.ToastAsync(CoreResourceManager.GetResourceString("attachment_PreviewLoadinError"));
            }

            return Attachments;
        }
        public IMvxAsyncCommand<EntryAttachment> DeleteAttachmentCommand { get; private set; }
        /// <summary>
        /// An attachment in the New state with Id 0 is removed from the list outright; any other
        /// attachment stays in the list with EditState set to Deleted. The method always returns
        /// true.
        /// </summary>
        private async Task<bool> DeleteAttachment(EntryAttachment attachment)
        {

            bool res = false;
            if (attachment.EditState == EditState.New && attachment.Id == 0)
            {
                Attachments.Remove(attachment);

            }
            else
            {
                attachment.EditState = EditState.Deleted;
            }
            res = true;

            // Notifies the property name AttachmentsPreview and then raises the event for
            // listeners that are not bound through the view model.
            await this.RaisePropertyChanged("AttachmentsPreview");
            AttachmentsPreviewChanged?.Invoke(this, null);
            return res;
        }
        public IMvxAsyncCommand<EntryAttachment> ActionAttachmentCommand { get; private set; }

        /// <summary>
        /// Both branches build the same button list, and Delete is always added as the destructive
        /// button.
        /// </summary>
        private async Task ActionAttachment(EntryAttachment attachment)
        {
            string[] buttons;
            string destructiveButton = null;
            string cancelButton = CoreResourceManager.GetResourceString("common_Cancel");
            
            if (attachment.EditState == EditState.New)
            {
                buttons = new string[]
                {
                            CoreResourceManager.GetResourceString("common_Show"),
                            CoreResourceManager.GetResourceString("attachment_OtherAction"),
                            CoreResourceManager.GetResourceString("attachment_ShowInfo"),

            };

            }
            else
            {
                buttons = new string[]
                {
                            CoreResourceManager.GetResourceString("common_Show"),
                            CoreResourceManager.GetResourceString("attachment_OtherAction"),
                            CoreResourceManager.GetResourceString("attachment_ShowInfo"),
            };
            }
            
                destructiveButton = CoreResourceManager.GetResourceString("common_Delete");
            
            
        // The sheet returns the tapped caption, so each branch compares it with a resource string;
        // if two resources had the same text, the first matching branch would win, and Cancel
        // matches none of them.
        string actionResult = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(attachment.Name, cancelButton, destructiveButton,null, buttons);
            if (actionResult == CoreResourceManager.GetResourceString("common_Show"))
            {
                // Runs through the command rather than the method, so the command's no-concurrency
                // rule applies; OtherAttachmentAction below is called directly instead.
                await ShowAttachmentCommand.ExecuteAsync(attachment);
            }
            else if (actionResult == CoreResourceManager.GetResourceString("attachment_OtherAction"))
            {
                await OtherAttachmentAction(attachment);
            }
            else if (actionResult == CoreResourceManager.GetResourceString("button_change"))
            {
            }
            else if (actionResult == CoreResourceManager.GetResourceString("attachment_ShowInfo"))
            {
                // Shows the size formatted by FileSizeFormatter, with the attachment name as the
                // dialog title.
                await DeltaUserDialogService.AlertAsync($"{JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachmentInfo_Size")} : {FileSizeFormatter.FormatSize(attachment.Size)}", attachment.Name);

            }
            else if (actionResult == CoreResourceManager.GetResourceString("common_Delete"))
            {
                await DeleteAttachmentCommand.ExecuteAsync(attachment);

            }

        }
    }
}

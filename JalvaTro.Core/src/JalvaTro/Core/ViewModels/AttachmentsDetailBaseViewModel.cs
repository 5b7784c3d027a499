/*
 * Lets a daily-log entry's detail screen collect attachments from the camera, video recorder,
 * photo gallery or file picker, keep them in the entry's own attachment collection, and send the
 * changes to the server on save. Each capture command ends in AddEntryAttachment, which appends a
 * New item and raises AttachmentsPreview so the previews reload. SaveAttachments later posts New
 * items, deletes Deleted ones and removes the deleted ones locally. DoButtonCancelClick instead
 * undoes edits that were not saved. The commands exist only after Initialize has run, and _Entry
 * is expected to implement IEntryWithAttachments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Implementations;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.EntryAttachments;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Generic over the parent daily-log view model and the editable entry type; the attachment
    /// code casts the entry to IEntryWithAttachments, so TEntry instances must also implement that
    /// interface.
    /// </summary>
    public abstract class AttachmentsDetailBaseViewModel<TBaseViewModel, TEntry> : DetailBaseViewModel<TBaseViewModel, TEntry>
        where TBaseViewModel : DailyLogBaseViewModel
        where TEntry : BaseEditableSyncModel
    {

        protected IEntryAttachmentService entryAttachmentService;
        protected IAttachmentService attachmentService;
        protected IDocumentViewer documentViewer;
        public EntryAttachmentsPreviewViewModel AttachmentsPreviewsViewModel { get; set; }        
        /// <summary>
        /// Size threshold for picked files: 1024 * 1024 * 30 = 31,457,280 bytes, shown to the user
        /// as 30 in the confirmation text; larger files are added only after the user confirms.
        /// </summary>
        private readonly int AttachmentLimitSize = 1024 * 1024 * 30;
        private bool noOfflineMode = false;
        /// <summary>
        /// AddEntryAttachment sets this to true so the previews view knows it must reload; nothing
        /// in this class resets it.
        /// </summary>
        public bool NeedRefreshPreviewsView = false;
        /// <summary>
        /// The entry's attachments the view shows as previews; the change is raised by name when
        /// one is added or removed or when the previews are loaded.
        /// </summary>
        public ObservableCollection<EntryAttachment> AttachmentsPreview
        {
            // Returns null rather than throwing when _Entry is null or does not implement
            // IEntryWithAttachments.
            get { return (_Entry as IEntryWithAttachments)?.Attachments; }
        }

        public AttachmentsDetailBaseViewModel(IMvxNavigationService navigationService,

            ConnectivityService connectivityService,
            IEntryAttachmentService entryAttachmentService, IAttachmentService attachmentService,
            IDocumentViewer documentViewer,
            IDeltaUserDialogService deltaUserDialogService,
            IMvxLogProvider logProvider,
            StartAppState startAppState,
            Plugin.Settings.Abstractions.ISettings settings) : base(navigationService, connectivityService, logProvider, startAppState, deltaUserDialogService, settings)
        {

            this.entryAttachmentService = entryAttachmentService;
            this.attachmentService = attachmentService;
            this.documentViewer = documentViewer;

        }



        public override async Task Initialize()
        {
            // The base initialization runs first; the four commands stay null until this method
            // finishes.
            await base.Initialize();

            TakePhotoAttachmentCommand = new MvxAsyncCommand(TakePhotoAttachment);
            TakeVideoAttachmentCommand = new MvxAsyncCommand(TakeVideoAttachment);
            TakeGalleryAttachmentCommand = new MvxAsyncCommand(TakeGalleryAttachment);
            PickFileAttachmentCommand = new MvxAsyncCommand(PickFileAttachment);
        }


        public bool AttachmentsPreviewLoading { get; set; } = false;

        /// <summary>
        /// Walks the attachments once, posting each New one and deleting each Deleted one, then
        /// removes the deleted items locally. The SaveAttachmentError argument comes back as the
        /// result and is set to true if a post fails with an unexpected exception. It is never
        /// cleared here, so a caller can pass in an earlier failure and keep it.
        /// </summary>
        protected async virtual Task<bool> SaveAttachments(ObservableCollection<EntryAttachment> Attachments, bool SaveAttachmentError, int entryId)
        {

            foreach (var attachment in Attachments)
            {

                if (attachment.EditState == EditState.New)
                {

                    try
                    {
                        // The owning entry's id is known only at save time, so it is stamped here
                        // before posting; the id the service returns then replaces the 0 set in
                        // AddEntryAttachment.
                        attachment.EntryId = entryId;
                        var id = await entryAttachmentService.PostAttachmentAsync(attachment, noOfflineMode ? RequiredDataSource.Server : RequiredDataSource.ServerFirst);
                        attachment.Id = id;
                    }

                    catch (NoAttahcmentDataExceptoion e)
                    {
                        // An attachment without data is reported in a toast and logged, but it
                        // does not set the error flag.
                        deltaUserDialogService.Toast(String.Format(GetResourceString("attachment_AttachmnetHaveNoData"), attachment.Name));
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged to App Center and marks the save as failed,
                        // while the loop goes on with the next attachment.
                        SaveAttachmentError = true;
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                    }

                }
                else
                {
                    if (attachment.EditState == EditState.Deleted)
                    {
                        try
                        {
                            // Only NotFoundException is caught here, so any other delete failure
                            // leaves this method by exception and skips the local removal below.
                            await entryAttachmentService.DeleteAttachmentAsync(attachment, noOfflineMode ? RequiredDataSource.Server : RequiredDataSource.ServerFirst);
                        }
                        catch (NotFoundException nfex)
                        {
                            //We have no problem we delete what do not exist
                        }
                    }
                }

            }

            // Removal runs as a second pass over a ToList snapshot because changing an
            // ObservableCollection while it is being enumerated throws. Deleted items are removed
            // even when the server delete reported NotFoundException.
            foreach (var Item in Attachments.Where(p => p.EditState == EditState.Deleted).ToList())
            {
                Attachments.Remove(Item);
            }
            return SaveAttachmentError;
        }

        public override async Task<bool> DoButtonCancelClick()
        {
            // Rolls back attachment edits before the base cancel runs. Items added since the last
            // save are removed, and every other item, including one marked Deleted, goes back to
            // Unchanged.
            var s = (_Entry as IEntryWithAttachments).Attachments;
            if (s != null)
            {
                foreach (var Item in s.ToList())
                {

                    if (Item.EditState == EditState.New)
                    {
                        s.Remove(Item);
                    }
                    else
                    {
                       Item.EditState = EditState.Unchanged;
                    }
                }

            }

            return await base.DoButtonCancelClick();
        }

        /// <summary>
        /// Take Photo Attachment 
        /// </summary>
        /// <returns></returns>

        #region "Buttonclicks"

        public IMvxAsyncCommand TakePhotoAttachmentCommand { get; private set; }
        private async Task TakePhotoAttachment()
        {
            try
            {
                int MaxHeightWidth;
                // The maximum photo side comes from settings as text. A value that does not parse
                // falls back to 1280, and larger values are capped at 1280: "2000" gives 1280,
                // while "800" stays 800.
                if (!int.TryParse(settings.GetValueOrDefault("pref_maxWidthHeight", "1280"), out MaxHeightWidth))
                    MaxHeightWidth = 1280;
                if (MaxHeightWidth > 1280)
                {
                    MaxHeightWidth = 1280;
                }

                var attachmentInfo = await attachmentService.TakePhoto("",

                    new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        MaxWidthHeight = MaxHeightWidth,
                        SaveToAlbum = settings.GetValueOrDefault(GlobalSettings.SavePhotoToGalleryGlobal, false),
                        SaveMetaData = true,
                        Directory = "Sytalia",
                        CompressionQuality = 75,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                    });

                if (attachmentInfo != null)
                {
                    // Photos are flagged as images, which also marks a preview as available.
                    AddEntryAttachment(attachmentInfo, true);
                }

            }
            catch (Plugin.Media.Abstractions.MediaPermissionException exc)
            {
                // A denied camera or storage permission gets a plain alert; any other failure goes
                // through ExceptionAlertHelper.
                await deltaUserDialogService.AlertAsync(GetResourceString("attachment_PermitonDenied"));

            }
            catch (Exception e)
            {

                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
            }
        }

        /// <summary>
        /// Take Video Attachment 
        /// </summary>
        /// <returns></returns>
        public IMvxAsyncCommand TakeVideoAttachmentCommand { get; private set; }
        private async Task TakeVideoAttachment()
        {

            try
            {
                var attachmentInfo = await attachmentService.TakeVideo("SytaliaVideo.mp4");

                if (attachmentInfo != null)
                {
                    AddEntryAttachment(attachmentInfo, false);
                }

            }
            catch (Plugin.Media.Abstractions.MediaPermissionException exc)
            {
                await deltaUserDialogService.AlertAsync(GetResourceString("attachment_PermitonDenied"));

            }

            catch (Exception e)
            {

                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
            }
        }

        /// <summary>
        /// Take Gallery Attachment 
        /// </summary>
        /// <returns></returns>
        public IMvxAsyncCommand TakeGalleryAttachmentCommand { get; private set; }
        private async Task TakeGalleryAttachment()
        {
            try
            {
                int MaxHeightWidth;
                if (!int.TryParse(settings.GetValueOrDefault("pref_maxWidthHeight", "1280"), out MaxHeightWidth))
                    MaxHeightWidth = 1280;
                if (MaxHeightWidth > 1280)
                {
                    MaxHeightWidth = 1280;
                }
                // used a try catch  becuase in the photopiker  path to picture is nulle when the image is used from whatsapp 
                // seems to be an  xamarin forms issue 
                AttachmentInfo attachmentInfo = null;
                try
                {
                    // Any exception from PickPhoto, a permission one included, is caught by the
                    // surrounding try and only logged. attachmentInfo then stays null and nothing
                    // is added, so the outer handlers see only exceptions raised outside this
                    // call.
                    attachmentInfo = await attachmentService.PickPhoto(new Plugin.Media.Abstractions.PickMediaOptions()
                    {
                        MaxWidthHeight = MaxHeightWidth,
                        SaveMetaData = true,
                        CompressionQuality = 75,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight
                    });
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }


                if (attachmentInfo != null)
                {
                    AddEntryAttachment(attachmentInfo, true);
                }
            }
            catch (Plugin.Media.Abstractions.MediaPermissionException exc)
            {
                await deltaUserDialogService.AlertAsync(GetResourceString("attachment_PermitonDenied"));

            }
            catch (Exception e)
            {

                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
            }
        }


        /// <summary>
        /// Pick File Attachment 
        /// </summary>
        /// <returns></returns>
        public IMvxAsyncCommand PickFileAttachmentCommand { get; private set; }
        private async Task PickFileAttachment()
        {
            try
            {
                // The project's file-type blacklist is passed to SelectFile; the handlers below
                // show the too-big or blacklist dialog when it throws BigFileExeption or
                // BlackListFileExeption.
                AttachmentInfo attachmentInfo = await attachmentService.SelectFile(ParentDailyLogViewModel.JalvaTroState.Project.FileTypesBlackList);

                if (attachmentInfo != null)
                {
                    // Above 31,457,280 bytes the user's answer alone decides whether the file is
                    // added; declining drops it.
                    if (attachmentInfo.Size > AttachmentLimitSize)
                    {
                        await Task.Delay(1000);
                        if (await deltaUserDialogService.ConfirmAlertAsync(String.Format(GetResourceString("attachment_OutOfLimitConfirmation"),
                            AttachmentLimitSize / 1024 / 1024)))
                            AddEntryAttachment(attachmentInfo, false);
                    }
                    else
                    {
                        AddEntryAttachment(attachmentInfo, false);
                    }
                }
            }
            catch (BigFileExeption exc)
            {
                await Task.Delay(1000);
                // ConfirmAlertAsync is used here only to show the message; its answer is ignored
                // and no attachment is added.
                await deltaUserDialogService.ConfirmAlertAsync(GetResourceString("attachment_OutOfLimit"));

            }
            catch (BlackListFileExeption exc)
            {
                await Task.Delay(1000);
                await deltaUserDialogService.ConfirmAlertAsync(String.Format(GetResourceString("attachment_BlackListFile"), exc.Message));

            }
            catch (Exception e)
            {
                await Task.Delay(1000);
                await (new ExceptionAlertHelper(deltaUserDialogService, true)).ShowAlertAsync(e);
            }
        }

        /// <summary>
        /// Builds the new attachment from the picked data and adds it to the entry. Id 0 and
        /// EditState New mark it for posting by SaveAttachments. Section must be set and FileData
        /// must be non-null, since Section.Id and Data.Length are read.
        /// </summary>
        protected virtual void AddEntryAttachment(AttachmentInfo attachmentInfo, bool isImage)
        {
            var _attachment = new EntryAttachment
            {
                Id = 0,
                EditState = EditState.New,
                Section = this.Section,
                SectionId = this.Section.Id,
                Name = attachmentInfo.Name,
                Data = attachmentInfo.FileData,
            };
            _attachment.Size = _attachment.Data.Length;
            _attachment.IsImage = isImage;
            _attachment.PreviewAvailable = isImage;
            (_Entry as IEntryWithAttachments).Attachments.Add(_attachment);                        
            NeedRefreshPreviewsView = true;
            // The view binds to AttachmentsPreview, whose getter returns the same collection, so
            // the change is raised by name to make the previews reload.
            RaisePropertyChanged("AttachmentsPreview");
        }

        #endregion


        protected override void OnMessageReceived(DeltaDataUpdatedMessage obj)
        {
            base.OnMessageReceived(obj);
            // A "msg_AddAttachment" message adds a fixed non-image attachment named TestFile.txt,
            // holding the four ASCII bytes of "Test", without opening any picker.
            if (obj.WhichData == "msg_AddAttachment")
            {
                var store = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.File.IMvxFileStore>();
                var aInfo = new AttachmentInfo() { Name = "TestFile.txt" };
                aInfo.FileData = System.Text.Encoding.ASCII.GetBytes("Test");
                AddEntryAttachment(aInfo, false);
            }
        }
    }
}

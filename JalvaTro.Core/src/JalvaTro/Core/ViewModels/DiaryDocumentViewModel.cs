/*
 * Backs a screen for viewing and editing one diary document and its file attachments. Prepare
 * takes the document object, Initialize loads the lookup lists for its diary (partners for
 * autocomplete, document forms), and every bound property writes straight into that same object.
 * Attachments are added, marked for deletion or dropped only in memory while the screen is open.
 * Pressing OK runs SaveData, which creates or updates the document through the service and then
 * uploads new attachments and deletes marked ones. The screen closes with the saved document as
 * its result, or with null on cancel or when changes are dropped.
 */
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Implementations;
using GalroVan.Data;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    public class DiaryDocumentViewModel : BaseViewModel<DiaryDocumentExt, DiaryDocument>
    {
        /// <summary>
        /// The document being edited, held by reference from Prepare onward; the property setters
        /// change it in place, and DoButtonOKClick returns this same object when it closes.
        /// </summary>
        private DiaryDocument diaryDocument;
        private IDeltaUserDialogService deltaUserDialogService { get; set; }
        private IDiaryDocumentService diaryDocumentService;
        private IDocumentViewer documentViewer;
        private IAttachmentService attachmentService;
        /// <summary>
        /// Limit in bytes, compared with AttachmentInfo.Size in AddAttachment; a larger file is not
        /// refused but needs the user's confirmation.
        /// </summary>
        private readonly int AttachmentLimitSize = 31457280; //30 megabytes
        private DiaryDocumentLookups lookups { get; set; }
        public bool CanEdit { get; set; } = true;
        public bool HasAttachments { get; set; } = true;

        /// <summary>
        /// Set to true whenever the attachment list or its previews change, just before
        /// "AttachmentsPreview" is raised; this class never sets it back to false.
        /// </summary>
        public bool NeedRefreshPreviewsView = false;
        private List<TextObject> _autoCompleteSuggestions = new List<TextObject>();

        /// <summary>
        /// Backing list for DocumentFormList; it stays null until Initialize runs, so
        /// SelectedDocumentForm can only be read after that.
        /// </summary>
        private ObservableCollection<LookupItemViewModel<int>> documentFormList;
        public DiaryDocumentViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, IDiaryDocumentService diaryDocumentService, JalvaTro.Core.Classes.IDocumentViewer documentViewer, IAttachmentService attachmentService) : base(navigationService, logProvider)
        {
            this.deltaUserDialogService = deltaUserDialogService;
            this.diaryDocumentService = diaryDocumentService;
            ShowAttachmentCommand = new MvxAsyncCommand<DiaryDocumentAttachment>(ShowAttachment);
            ActionAttachmentCommand = new MvxAsyncCommand<DiaryDocumentAttachment>(ActionAttachment);
            AddAttachmentCommand = new MvxAsyncCommand(AddAttachment);
            this.documentViewer = documentViewer;
            this.attachmentService = attachmentService;

            ButtonOKCommand = new MvxAsyncCommand(DoButtonOKClick);
            ButtonCancelCommand = new MvxAsyncCommand(DoButtonCancelClick);

            // The three date commands share one pattern: a cancellable compact date prompt whose
            // confirmed result goes through the matching property setter, which writes the
            // document and raises the change.
            SelectIssueDateCommand = new MvxAsyncCommand(async () =>
            {
                var result = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig
                {
                    IsCancellable = true,
                    iOSPickerStyle = iOSPickerStyle.Compact
                });
                // Only a confirmed prompt writes its SelectedDate into the field.
                if (result.Ok)
                    IssueDate = result.SelectedDate;
            });

            SelectFulfillmentDateCommand = new MvxAsyncCommand(async () =>
            {
                var result = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig
                {
                    IsCancellable = true,
                    iOSPickerStyle = iOSPickerStyle.Compact
                });
                if (result.Ok)
                    FulfillmentDate = result.SelectedDate;
            });

            SelectDeliveryDateCommand = new MvxAsyncCommand(async () =>
            {
                var result = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig
                {
                    IsCancellable = true,
                    iOSPickerStyle = iOSPickerStyle.Compact
                });
                if (result.Ok)
                    DeliveryDate = result.SelectedDate;
            });

            // PartnerAutoCompleteList is static, so each new instance replaces the one shared
            // collection here before its own Initialize fills it.
            PartnerAutoCompleteList = new ObservableCollection<TextObject>();
        }

        /// <summary>
        /// CanEdit is copied from the document once here; ActionAttachment reads it later to decide
        /// whether a Delete choice is offered.
        /// </summary>
        public override void Prepare(DiaryDocumentExt document)
        {
            base.Prepare();
            diaryDocument = document;
            CanEdit = document.CanEdit;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The lookups depend on the document's diary, so Prepare has to run first to set
            // diaryDocument; the partner names feed the autocomplete filter and the document forms
            // feed the form picker.
            lookups = await diaryDocumentService.GetDiaryDocumentLookups(diaryDocument.Diary);
            FillAutoCompleteListSpecifications(lookups.Partners.ToList());
            // Assigning through the DocumentFormList setter, not the field, keeps the document's
            // current form selected against the new list.
            DocumentFormList = new ObservableCollection<LookupItemViewModel<int>>(lookups.DocumentForms);
        }

        /// <summary>
        /// Runs only when the document has at least one attachment. Errors while loading previews
        /// are logged and tracked but not shown, and the loading flag is cleared in every case
        /// because the catch does not rethrow. The view is then told to rebuild its previews.
        /// </summary>
        public async override void ViewAppeared()
        {
            if (Attachments != null && Attachments.Count > 0)
            {
                AttachmentsPreviewLoading = true;
                // AttachmentsPreviewLoading is an auto-property that raises nothing, so the change
                // has to be raised by hand each time the flag is set.
                await RaisePropertyChanged(() => AttachmentsPreviewLoading);
                try
                {
                    await GetAttachmentsPreview(Attachments);
                }
                catch (Exception ex)
                {
                    _log.Error($"{GetType().ToString()} : ViewAppeared : {ex.Message}");
                    Crashes.TrackError(ex);
                }
                AttachmentsPreviewLoading = false;
                await RaisePropertyChanged(() => AttachmentsPreviewLoading);
                NeedRefreshPreviewsView = true;
                await RaisePropertyChanged("AttachmentsPreview");
            }
        }

        /// <summary>
        /// Fetches previews one after another, only for attachments that offer a preview and don't
        /// hold one yet. An attachment that got preview data on an earlier appearance is skipped,
        /// so showing the view again does not fetch it twice.
        /// </summary>
        private async Task GetAttachmentsPreview(List<DiaryDocumentAttachment> attachments)
        {
            foreach (DiaryDocumentAttachment attachment in attachments)
            {
                if (attachment.PreviewAvailable && attachment.PreviewData == null)
                {
                    var preview = await diaryDocumentService.GetDiaryDocumentPreviewAsync(attachment);
                    attachment.PreviewData = preview;
                }
            }
        }

        public bool AttachmentsPreviewLoading { get; set; }

        /// <summary>
        /// Type and the properties below it have no fields of their own: each one reads and writes
        /// the wrapped diaryDocument and raises its own name.
        /// </summary>
        public DocumentType Type
        {
            get { return diaryDocument.Type; }
            set { diaryDocument.Type = value; RaisePropertyChanged(() => Type); }
        }

        public bool DocumentTypeIsTest
        {
            // Computed on each read; true only for the TestAndMeasurement type.
            get { return Type == DocumentType.TestAndMeasurement; }
        }

        public int ItemNumber
        {
            get { return diaryDocument.ItemNumber; }
            set { diaryDocument.ItemNumber = value; RaisePropertyChanged(() => ItemNumber); }
        }

        public string ReferenceNumber
        {
            get { return diaryDocument.ReferenceNumber; }
            set { diaryDocument.ReferenceNumber = value; RaisePropertyChanged(() => ReferenceNumber); }
        }

        public DateTime? IssueDate
        {
            get { return diaryDocument.IssueDate; }
            set { diaryDocument.IssueDate = value; RaisePropertyChanged(() => IssueDate); }
        }

        public string Subject
        {
            get { return diaryDocument.Subject; }
            set { diaryDocument.Subject = value; RaisePropertyChanged(() => Subject); }
        }

        public DocumentForm DocumentForm
        {
            get { return diaryDocument.DocumentForm; }
            set
            {
                // SelectedDocumentForm is derived from DocumentForm, so both names are raised so
                // that the picker's selection follows the value.
                diaryDocument.DocumentForm = value;
                RaisePropertyChanged(() => DocumentForm);
                RaisePropertyChanged(() => SelectedDocumentForm);
            }
        }

        public string IssuedBy
        {
            get { return diaryDocument.IssuedBy; }
            set { diaryDocument.IssuedBy = value; RaisePropertyChanged(() => IssuedBy); }
        }

        public DateTime? DeliveryDate
        {
            get { return diaryDocument.DeliveryDate; }
            set { diaryDocument.DeliveryDate = value; RaisePropertyChanged(() => DeliveryDate); }
        }

        public DateTime? FulfillmentDate
        {
            get { return diaryDocument.FulfillmentDate; }
            set { diaryDocument.FulfillmentDate = value; RaisePropertyChanged(() => FulfillmentDate); }
        }

        public string StorageLocation
        {
            get { return diaryDocument.StorageLocation; }
            set { diaryDocument.StorageLocation = value; RaisePropertyChanged(() => StorageLocation); }
        }

        public string Note
        {
            get { return diaryDocument.Note; }
            set { diaryDocument.Note = value; RaisePropertyChanged(() => Note); }
        }

        public string Location
        {
            get { return diaryDocument.Location; }
            set { diaryDocument.Location = value; RaisePropertyChanged(() => Location); }
        }

        public string Company
        {
            get { return diaryDocument.Company; }
            set { diaryDocument.Company = value; RaisePropertyChanged(() => Company); }
        }

        public string Result
        {
            get { return diaryDocument.Result; }
            set { diaryDocument.Result = value; RaisePropertyChanged(() => Result); }
        }

        public List<DiaryDocumentAttachment> Attachments
        {
            get { return diaryDocument.Attachments; }
            set { diaryDocument.Attachments = value; RaisePropertyChanged(() => Attachments); }
        }

        /// <summary>
        /// The attachments the view shows as previews; the change is raised by name when one is
        /// added or removed or when the previews are loaded.
        /// </summary>
        public List<DiaryDocumentAttachment> AttachmentsPreview
        {
            get { return Attachments; }
        }

        public ObservableCollection<LookupItemViewModel<int>> DocumentFormList
        {
            get { return documentFormList; }
            // The current form is kept in temp and written back after the list changes. Whatever
            // selection change the view makes while rebinding to the new list is then replaced by
            // the saved form, and DocumentForm and SelectedDocumentForm are raised again.
            set { documentFormList = value; var temp = DocumentForm; RaisePropertyChanged(() => DocumentFormList); DocumentForm = temp; }
        }

        public LookupItemViewModel<int> SelectedDocumentForm
        {
            // Returns the first lookup whose Value equals the form's numeric value, or null when
            // no lookup matches.
            get { return documentFormList.Where(p => p.Value == (int)DocumentForm).FirstOrDefault(); }
            // The lookup's int value is narrowed to byte before it becomes a DocumentForm; for
            // example a lookup with Value 3 sets the form whose underlying value is 3.
            set { DocumentForm = (DocumentForm)(byte)value.Value; }
        }

        public IMvxAsyncCommand SelectIssueDateCommand { get; set; }
        public IMvxAsyncCommand SelectFulfillmentDateCommand { get; set; }
        public IMvxAsyncCommand SelectDeliveryDateCommand { get; set; }

        public IMvxAsyncCommand ButtonOKCommand { get; set; }
        public IMvxCommand ButtonCancelCommand { get; set; }

        /// <summary>
        /// Shared by all instances: each constructor assigns a new collection, and each Initialize
        /// clears and refills it. CurrentTextHintPartner filters it by prefix.
        /// </summary>
        static ObservableCollection<TextObject> PartnerAutoCompleteList;
        /// <summary>
        /// Shows a loading mask, saves, and closes with the document only when SaveData reports no
        /// attachment error. A false result only shows an alert, so the screen stays open. Each
        /// exception type gets its own handling below, and the finally block hides the mask on
        /// every path.
        /// </summary>
        public async Task DoButtonOKClick()
        {
            try
            {
                deltaUserDialogService.ShowLoading(GetResourceString("common_SendData"), MaskType.Black);
                if (await SaveData())
                {
                    await NavigationService.Close(this, diaryDocument);
                }
                else
                {
                    await deltaUserDialogService.AlertAsync(GetResourceString("attachment_SaveError"));
                }
            }
            catch (NotResponseException nrex)
            {
                _log.Error($"{GetType().ToString()} : DoButtonOKClick : {nrex.Message}");
                await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
            }
            catch (NotConnectedException ncex)
            {
                _log.Error($"{GetType().ToString()} : DoButtonOKClick : {ncex.Message}");
                await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotSendDataInOffline"));
            }
            catch (InvalidRequestException irex)
            {
                _log.Error($"{GetType().ToString()} : DoButtonOKClick : {irex.Message}");
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException);
                // The user is offered to drop the changes; confirming closes the screen with a
                // null result, otherwise the screen stays open for another try.
                var response = await alertHelper.ShowConfirmAlertAsync(irex, GetResourceString("sync_DropChangesOption"));

                if (response)
                {
                    await NavigationService.Close(this, default(DiaryDocument));
                }
            }
            catch (NotFoundException nfex)
            {
                // A missing document can't be saved, so after the alert the screen always closes
                // with a null result.
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, true);
                await alertHelper.ShowAlertAsync(nfex, "");
                await NavigationService.Close(this, default(DiaryDocument));
            }
            catch (Exception ex)
            {
                _log.Error($"{GetType().ToString()} : DoButtonOKClick Exception : {ex.Message}");
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException);
                await alertHelper.ShowAlertAsync(ex, "");
            }
            finally
            {
                DeltaUserDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Returns false only when some attachment failed with a general exception. An exception
        /// from creating or updating the document itself is not caught here and goes on to
        /// DoButtonOKClick.
        /// </summary>
        protected async Task<bool> SaveData()
        {
            bool SaveAttachmentError = false;

            // An Id of 0 marks a document not yet stored on the service.
            if (diaryDocument.Id == 0)
            {
                //Create
                var id = await diaryDocumentService.CreateDiaryDocumentAsync(diaryDocument);
                // The new id must be stored before the attachments are saved, because
                // SaveAttachments copies document.Id into each new attachment's DiaryDocumentId.
                diaryDocument.Id = id;
                //save attachments
                if (diaryDocument.Attachments != null)
                {
                    // A new document can only have new attachments, so deleted ones are not looked
                    // for here.
                    if (diaryDocument.Attachments.Where(x => x.EditState == EditState.New).Count() > 0)
                    {
                        SaveAttachmentError = await SaveAttachments(diaryDocument.Attachments, SaveAttachmentError, diaryDocument);
                    }
                }
            }
            else
            {
                await diaryDocumentService.UpdateDiaryDocument(diaryDocument);
                //save attachments
                if (diaryDocument.Attachments != null)
                {
                    // An existing document needs a save pass when attachments were added or marked
                    // for deletion; unchanged ones alone skip it.
                    if (diaryDocument.Attachments.Where(x => x.EditState == EditState.New || x.EditState == EditState.Deleted).Count() > 0)
                    {
                        SaveAttachmentError = await SaveAttachments(diaryDocument.Attachments, SaveAttachmentError, diaryDocument);
                    }
                }
            }
            return !SaveAttachmentError;
        }

        /// <summary>
        /// Walks the document's attachments and sends each New one to the service or deletes each
        /// one marked Deleted; attachments in any other state are skipped. The returned flag starts
        /// at the value passed in and turns true only when an upload fails with a general
        /// exception.
        /// </summary>
        private async Task<bool> SaveAttachments(List<DiaryDocumentAttachment> attachments, bool saveAttachmentError, DiaryDocument document)
        {
            foreach (DiaryDocumentAttachment attachment in Attachments)
            {
                switch (attachment.EditState)
                {
                    case EditState.New:
                        try
                        {
                            // The attachment is linked to its document before upload. The returned
                            // server id and the Unchanged state are set only on success, so a
                            // failed upload stays New and is tried again on the next OK.
                            attachment.DiaryDocumentId = document.Id;
                            attachment.DiaryDocument = document;
                            attachment.Id = await diaryDocumentService.CreateAttachmentAsync(attachment);
                            attachment.EditState = EditState.Unchanged;
                        }
                        catch (NoAttahcmentDataExceptoion attachmentExeption)
                        {
                            // An attachment without data is reported with a toast naming it and
                            // tracked, but it does not set the error flag, so the save can still
                            // count as successful.
                            deltaUserDialogService.Toast(string.Format(GetResourceString("attachment_AttachmnetHaveNoData"), attachment.Name));
                            Crashes.TrackError(attachmentExeption);
                        }
                        catch (Exception ex1)
                        {
                            saveAttachmentError = true;
                            Crashes.TrackError(ex1);
                        }
                        break;
                    case EditState.Deleted:
                        try
                        {
                            await diaryDocumentService.DeleteAttachmentAsync(attachment);
                        }
                        catch (NotFoundException)
                        {

                        }
                        break;
                }
            }
            // ToList takes a copy first, because removing items from the list while enumerating a
            // query over that same list would throw an InvalidOperationException.
            foreach (var attachment in Attachments.Where(p => p.EditState == EditState.Deleted).ToList())
            {
                Attachments.Remove(attachment);
            }
            return saveAttachmentError;
        }

        public async Task<bool> DoButtonCancelClick()
        {
            // Closes with a null result, so the caller receives no document.
            return await NavigationService.Close(this, default(DiaryDocument));
        }

        /// <summary>
        /// Uses the bytes held in memory when there are any, such as a file just added and not yet
        /// uploaded; otherwise it downloads them. The file is handed to the document viewer to save
        /// and then to show. The result is true only when no exception occurred.
        /// </summary>
        private async Task<bool> ShowAttachment(DiaryDocumentAttachment attachment)
        {
            bool res = true;
            try
            {
                deltaUserDialogService.ShowLoading(null, MaskType.Black);
                byte[] file;
                if (attachment.Data == null || attachment.Data.Length == 0)
                {
                    file = await diaryDocumentService.DownloadDiaryDocumentAsync(attachment);
                }
                else
                {
                    file = attachment.Data;
                }

                MemoryStream stream = new MemoryStream(file);

                await documentViewer.SaveFileStreamAsync(stream, attachment.Name);
                await documentViewer.ShowDocumentStreamAsync(stream, attachment.Name, "");
            }
            catch (NotFoundOfflineException)
            {
                await deltaUserDialogService.AlertAsync(GetResourceString("attachment_IsUnaviableInOffline"));
                res = false;
            }
            catch (NotResponseException nrex1)
            {
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException);
                // When the user confirms, the whole method runs again, with its own loading mask
                // and result. This call still returns false whatever the retry does.
                if (await alertHelper.ShowConfirmAlertAsync(nrex1, ""))
                {
                    await ShowAttachment(attachment);
                }
                res = false;
            }
            catch (Exception exb)
            {
                Crashes.TrackError(exb);
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException);
                await alertHelper.ShowAlertAsync(exb, "");
                res = false;
            }
            // Reached after every catch, since none of them rethrows, so the mask shown at the
            // start is hidden on each path.
            deltaUserDialogService.HideLoading();
            return res;
        }

        public IMvxAsyncCommand<DiaryDocumentAttachment> ShowAttachmentCommand { get; private set; }

        /// <summary>
        /// Offers Show and Show info. A destructive Delete choice is added only when CanEdit is
        /// true; otherwise null is passed in its place. The chosen button is recognised by
        /// comparing the returned text with the same localized strings, and Cancel matches none of
        /// them.
        /// </summary>
        private async Task ActionAttachment(DiaryDocumentAttachment attachment)
        {

            string[] attachmentActions = null;
            string deleteAction = null;
            if (attachment.EditState == EditState.New)
            {
                attachmentActions = new[] { GetResourceString("common_Show"), GetResourceString("attachment_ShowInfo") };
            }
            else
            {
                attachmentActions = new[] { GetResourceString("common_Show"), GetResourceString("attachment_ShowInfo") };
            }
            if (CanEdit)
            {
                deleteAction = GetResourceString("common_Delete");
            }

            string configAction = await UserDialogs.Instance.ActionSheetAsync(attachment.Name, GetResourceString("common_Cancel"), deleteAction, null, attachmentActions);

            if (configAction == GetResourceString("common_Show"))
            {
                await ShowAttachmentCommand.ExecuteAsync(attachment);
            }
            else if (configAction == GetResourceString("attachment_ShowInfo"))
            {
                // The alert, titled with the file name, shows the size formatted by
                // FileSizeFormatter from the attachment's byte count.
                await deltaUserDialogService.AlertAsync(string.Format("{0} : {1}", (GetResourceString("attachmentInfo_Size")), FileSizeFormatter.FormatSize(attachment.Size)), attachment.Name);
            }
            else if (configAction == GetResourceString("common_Delete"))
            {
                await DeleteAttachment(attachment);
            }

        }

        /// <summary>
        /// An attachment never sent to the service (New with Id 0) is simply taken out of the list.
        /// Any other one is only marked Deleted, so SaveAttachments removes it from the service and
        /// then from the list when OK is pressed. The result is always true.
        /// </summary>
        private async Task<bool> DeleteAttachment(DiaryDocumentAttachment attachment)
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

            //Force refresh previews
            NeedRefreshPreviewsView = true;
            await RaisePropertyChanged("AttachmentsPreview");

            return res;
        }

        public IMvxAsyncCommand<DiaryDocumentAttachment> ActionAttachmentCommand { get; private set; }

        private async Task AddAttachment()
        {
            try
            {
                // The file picker gets the project's blacklist of file types. A null result means
                // nothing was chosen, and nothing happens.
                AttachmentInfo attachmentInfo = await attachmentService.SelectFile(diaryDocument.Diary.Project.FileTypesBlackList);
                
                if (attachmentInfo != null)
                {

                    // Sizes are in bytes. For example, a 40 MB file exceeds 31457280 bytes, and
                    // the prompt shows the limit as 31457280 / 1024 / 1024 = 30. The file is added
                    // only if the user confirms.
                    if (attachmentInfo.Size > AttachmentLimitSize)
                    {
                        await Task.Delay(1000);
                        var answer = await deltaUserDialogService.ConfirmAlertAsync(string.Format(GetResourceString("attachment_OutOfLimitConfirmation"), AttachmentLimitSize / 1024 / 1024), null, null, null);
                        if (answer)
                        {
                            // Files chosen here are always added with isImage false, so their
                            // PreviewAvailable is false and ViewAppeared never fetches a preview
                            // for them.
                            AddEntryAttachment(attachmentInfo, false);
                        }
                    }
                    else
                    {
                        AddEntryAttachment(attachmentInfo, false);
                    }
                }
            }
            catch (BigFileExeption)
            {
                // Each error dialog in this method is shown after a one-second wait. A file
                // rejected as too big or blacklisted gets its own message, the blacklisted one
                // including the exception's message.
                await Task.Delay(1000);
                await deltaUserDialogService.ConfirmAlertAsync(GetResourceString("attachment_OutOfLimit"), null, null, null);
            }
            catch(BlackListFileExeption ex)
            {
                await Task.Delay(1000);
                await deltaUserDialogService.ConfirmAlertAsync(string.Format(GetResourceString("attachment_BlackListFile"), ex.Message), null, null, null);
            }
            catch (Exception ex)
            {
                await Task.Delay(1000);
                var alertHelper = new ExceptionAlertHelper(deltaUserDialogService, true);
                await alertHelper.ShowAlertAsync(ex, "");
            }
        }

        public IMvxAsyncCommand AddAttachmentCommand { get; private set; }

        /// <summary>
        /// Builds an unsaved attachment (Id 0, state New) that holds the file bytes in Data. Size
        /// comes from the byte array's length, not from the size the picker reported. It is added
        /// to the document's own list and the previews are refreshed. The method is virtual, so a
        /// derived class can pass isImage true.
        /// </summary>
        protected virtual void AddEntryAttachment(GalroVan.Core.Services.AttachmentInfo attachmentInfo, bool isImage)
        {
            var newAttachment =
                new DiaryDocumentAttachment()
                {
                    Id = 0,
                    EditState = EditState.New,
                    Name = attachmentInfo.Name,
                    Data = attachmentInfo.FileData,
                    Size = attachmentInfo.FileData.Length,
                    IsImage = isImage,
                    PreviewAvailable = isImage
                };
            Attachments.Add(newAttachment);
            NeedRefreshPreviewsView = true;
            RaisePropertyChanged("AttachmentsPreview");
        }

        /// <summary>
        /// Empties the shared partner list before refilling it, so names loaded by an earlier
        /// Initialize don't remain.
        /// </summary>
        private void FillAutoCompleteListSpecifications(List<string> partners)
        {
            PartnerAutoCompleteList.Clear();
            foreach (var item in partners)
            {
                PartnerAutoCompleteList.Add(new TextObject(item));
            }
        }

        public List<TextObject> AutoCompleteSuggestions
        {
            get
            {
                // Never returns null: a null value stored by the setter is replaced with an empty
                // list on the next read.
                if (_autoCompleteSuggestions == null)
                    _autoCompleteSuggestions = new List<TextObject>();

                return _autoCompleteSuggestions;
            }
            set
            {
                _autoCompleteSuggestions = value;
                RaisePropertyChanged("AutoCompleteSuggestions");
            }
        }

        private object _SelectedObject;
        public object SelectedObject
        {
            get { return _SelectedObject; }

            // Writes the value's text into the document's IssuedBy field directly, so no IssuedBy
            // change is raised. The value must not be null, since ToString is called on it.
            private set
            {
                _SelectedObject = value;
                diaryDocument.IssuedBy = value.ToString();
                RaisePropertyChanged("SelectedObjectEntry");
                return;
            }
        }

        string _currentTextHintPartner;
        /// <summary>
        /// Filters partner names by a case-insensitive prefix match, with a null name counted as
        /// empty; for example "ab" matches "Abc" but not "Cab". Setting the same text again changes
        /// nothing, and null or empty text clears the suggestions.
        /// </summary>
        public string CurrentTextHintPartner
        {
            get
            {
                return _currentTextHintPartner;
            }
            set
            {
                _log.Warn("Partial Text Value Sent {0}", value);

                if (_currentTextHintPartner != value)
                {
                    _currentTextHintPartner = value;

                    if (!string.IsNullOrEmpty(_currentTextHintPartner))
                    {
                        // The suggestions are cleared at once, before the new list is published
                        // from a separate task.
                        SetSuggestionsEmpty();
                        // The query is lazy: it is evaluated in ToList inside the delayed task,
                        // against the field's value at that moment.
                        var list = PartnerAutoCompleteList.Where(i =>
                            (i.Text ?? "").ToUpper().StartsWith(_currentTextHintPartner.ToUpper())
                        );

                        if (list.Count() > 0)
                        {
                            // When there are matches, they replace the suggestions after 5 ms.
                            // When there are none, the suggestions are cleared again after 50 ms.
                            // Both tasks are started without being awaited.
                            new System.Threading.Tasks.Task(async () =>
                            {
                                await Task.Delay(5);
                                AutoCompleteSuggestions = list.ToList();
                            }).Start();
                            return;
                        }
                        else
                        {
                            new System.Threading.Tasks.Task(async () =>
                            {
                                await Task.Delay(50);
                                SetSuggestionsEmpty();
                            }).Start();
                            return;
                        }
                    }

                    SetSuggestionsEmpty();
                }
            }
        }

        private void SetSuggestionsEmpty()
        {
            // A new empty list is assigned rather than the old one cleared, so the setter raises
            // the change for the view.
            AutoCompleteSuggestions = new List<TextObject>();
        }
    }
}

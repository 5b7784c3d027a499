/*
 * Loads the documents of one diary into a list grouped by document type, with a header row before
 * each group, and handles opening, adding and deleting entries. Prepare must supply the diary
 * before Initialize runs, because loading, adding and opening all pass that diary on. Opening and
 * adding navigate to DiaryDocumentViewModel and await its result; a non-null result triggers the
 * refresh command. Opening and deleting share one busy flag, so only one of them runs at a time.
 * Each document row carries the delete command, so a swipe-delete on a row comes back to
 * DeleteItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class DiaryDocumentsListViewModel : BaseViewModel<Diary>
    {
        /// <summary>
        /// Set only by Prepare; it is the key for fetching documents and the parent of any new
        /// document.
        /// </summary>
        private Diary diary;

        private readonly IDiaryDocumentService diaryDocumentService;
        private readonly IDeltaUserDialogService deltaUserDialogService;
        private readonly StartAppState startAppState;

        /// <summary>
        /// Shared guard for DocumentSelected and DeleteItem; it is cleared 500 ms after either one
        /// finishes, so taps in that window are ignored.
        /// </summary>
        private bool busy = false;

        private JalvaTroState jalvaTroState { get; set; }
        /// <summary>
        /// Filled from the service result in GetDiaryDocumentsList; it gates DeleteItem and is
        /// passed as CanEdit to the detail screen.
        /// </summary>
        public bool CanCreate { get; set; }

        public DiaryDocumentsListViewModel(IMvxNavigationService navigationService, IDiaryDocumentService diaryDocumentService, JalvaTroState jalvaTroState, IMvxLogProvider logProvider, 
            IDeltaUserDialogService deltaUserDialogService, StartAppState startAppState)
            : base(navigationService, logProvider)
        {
            this.diaryDocumentService = diaryDocumentService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.jalvaTroState = jalvaTroState;
            this.startAppState = startAppState;
            // DeleteDocumentCommand must exist before Initialize builds rows, since each
            // DiaryDocumentViewItem keeps a reference to it.
            RefreshDiaryDocumentsCommand = new MvxCommand(RefreshDiaryDocuments);
            AddDiaryDocumentCommand = new MvxAsyncCommand<DocumentType>(AddDiaryDocument);
            DocumentSelectedCommand = new MvxAsyncCommand<DiaryDocumentViewItem>(DocumentSelected);
            DeleteDocumentCommand = new MvxAsyncCommand<DiaryDocumentViewItem>(DeleteItem);
            CloseCommand = new MvxAsyncCommand(Close);
        }

        public override void Prepare(Diary parameter)
        {
            diary = parameter;
        }


        public override async Task Initialize()
        {
            try
            {
                try
                {
                    await base.Initialize();

                    // The outer finally hides this mask whether loading succeeds or throws.
                    deltaUserDialogService.ShowLoading(Resources.ResourceManager.GetString("common_LoadingData"), MaskType.Black);
                    MvxObservableCollection<DiaryDocument> diaryDocuments = await GetDiaryDocumentsList();
                    Loaded = true;

                    // A new collection is assigned through the setter, so the view gets one
                    // property change rather than one per added row.
                    DiaryDocuments = new MvxObservableCollection<DiaryDocumentViewItem>();
                    if (diaryDocuments.Count > 0)
                    {

                        // Sorting by type makes each type's documents contiguous, e.g. types Y, X,
                        // X, Z become header X, X, X, header Y, Y, header Z, Z. The Count check
                        // above keeps FirstOrDefault from returning null here.
                        var first = diaryDocuments.OrderBy(o => o.Type).FirstOrDefault().Type;
                        DiaryDocuments.Add(new DiaryDocumentViewItem()
                        {
                            IsHeaderViewItem = true,
                            Type = first
                        });

                        foreach (var diaryDoc in diaryDocuments.OrderBy(o => o.Type))
                        {
                            // A header is added only when the type differs from the previous
                            // row's, so each type gets exactly one header.
                            if (first != diaryDoc.Type)
                            {
                                DiaryDocuments.Add(new DiaryDocumentViewItem()
                                {
                                    IsHeaderViewItem = true,
                                    Type = diaryDoc.Type
                                });
                                first = diaryDoc.Type;
                            }

                            DiaryDocuments.Add(new DiaryDocumentViewItem(diaryDoc, DeleteDocumentCommand));
                        }
                    }
                }
                catch (ServerException ex)
                {
                    // Server errors are shown and swallowed, so Initialize still completes and the
                    // finally block still runs.
                    await (new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException)).ShowAlertAsync(ex);
                }
                catch (Exception ex)
                {
                    await deltaUserDialogService.AlertAsync(ex.Message);
                    // The dialog is awaited first, so the user sees the message before the inner
                    // exception, or the exception itself when it has none, propagates out of Initialize.
                    if (ex.InnerException != null)
                        throw ex.InnerException;
                    throw;
                }
            }
            finally
            {
                deltaUserDialogService.HideLoading();

                await RaisePropertyChanged(() => LoadDiaryDocumentsTask);
                await RaisePropertyChanged("RefreshShow");
            }
        }

        public override async void ViewAppeared()
        {
            // Only when a start request names a project other than the current one does the screen
            // leave for the home view; a ProjectId of 0 never triggers this.
            if (startAppState.ResolveIntentRequest
                && (startAppState.ProjectId != 0)
                && (startAppState.ProjectId != jalvaTroState.Project.Id))
            {
                try
                {
                    await NavigationService.Navigate<HomeViewModel>();
                }
                catch (NotFoundException ex)
                {
                    await (new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException)).ShowAlertAsync(ex);
                    
                }

                // Runs after the navigation attempt even when NotFoundException was caught.
                deltaUserDialogService.HideLoading();
            }

            base.ViewAppeared();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
        }

        public IMvxAsyncCommand<DocumentType> AddDiaryDocumentCommand { get; }

        private async Task AddDiaryDocument(DocumentType documentType)
        {
            // The new document starts with its type, the parent diary and an empty attachment
            // list; the detail screen returns null when nothing was saved, so no refresh happens
            // then.
            var result = await navigationService.Navigate<DiaryDocumentViewModel, DiaryDocumentExt, DiaryDocument>(
                new DiaryDocumentExt()
                {
                    Type = documentType,
                    Diary = diary,
                    CanEdit = this.CanCreate,
                    Attachments = new List<DiaryDocumentAttachment>()
                });
            if (result != null)
            {
                RefreshDiaryDocumentsCommand.Execute();

            }
        }

        public MvxNotifyTask LoadDiaryDocumentsTask { get; private set; }
        public bool RefreshShow { get; set; }
        public IMvxCommand RefreshDiaryDocumentsCommand { get; }

        /// <summary>
        /// Besides returning the items, this updates CanCreate and raises its change, so UI bound
        /// to it reflects the server's permission after each load.
        /// </summary>
        public async Task<MvxObservableCollection<DiaryDocument>> GetDiaryDocumentsList()
        {
            var documents = await diaryDocumentService.GetDiaryDocumentsAsync(diary);

            CanCreate = documents.CanCreate;
            await RaisePropertyChanged(() => CanCreate);

            return new MvxObservableCollection<DiaryDocument>(documents.Items);
        }

        private MvxObservableCollection<DiaryDocumentViewItem> diaryDocuments = new MvxObservableCollection<DiaryDocumentViewItem>();

        public MvxObservableCollection<DiaryDocumentViewItem> DiaryDocuments
        {
            get { return diaryDocuments; }
            set { SetProperty(ref diaryDocuments, value); }
        }

        /// <summary>
        /// The rows the view redraws; raised by name when a swiped row stays after a cancelled
        /// delete.
        /// </summary>
        public MvxObservableCollection<DiaryDocumentViewItem> NotifyDataSetChanged => DiaryDocuments;

        public IMvxAsyncCommand<DiaryDocumentViewItem> DocumentSelectedCommand { get; set; }

        public async Task DocumentSelected(DiaryDocumentViewItem diaryDocument)
        {
            // Header rows are not documents, so tapping them does nothing.
            if (!busy && !diaryDocument.IsHeaderViewItem)
            {
                try
                {
                    busy = true;

                    var result = await navigationService.Navigate<DiaryDocumentViewModel, DiaryDocumentExt, DiaryDocument>(
                        new DiaryDocumentExt(diaryDocument) {CanEdit = this.CanCreate});
                    if (result != null)
                    {
                        RefreshDiaryDocumentsCommand.Execute();

                    }
                }
                finally
                {
                    // HideLoading covers any mask left by the detail screen; the delay keeps a
                    // quick second tap from opening a second screen.
                    deltaUserDialogService.HideLoading();
                    await Task.Delay(500);
                    busy = false;
                }
            }
        }

        public MvxAsyncCommand<DiaryDocumentViewItem> DeleteDocumentCommand { get; set; }

        public async Task DeleteItem(DiaryDocumentViewItem diaryDocument)
        {
            // Deleting needs the same CanCreate permission used for editing.
            if (!busy && !diaryDocument.IsHeaderViewItem && this.CanCreate)
            {
                try
                {
                    busy = true;

                    if (await deltaUserDialogService.ConfirmAlertAsync(GetResourceString("common_DeleteEntryQuery")))
                    {
                        busy = true;
                        deltaUserDialogService.ShowLoading(null, MaskType.Black);

                        // The row is looked up by Id in the current list; if none matches, nothing
                        // is deleted but the list is still refreshed.
                        var item = DiaryDocuments.Where(t => t.Id == diaryDocument.Id).FirstOrDefault();

                        if (item != null)
                        {
                            await diaryDocumentService.DeleteDiaryDocumentAsync(item);
                        }

                        RefreshDiaryDocumentsCommand.Execute();
                    }
                    else
                    {
                        // On cancel, the row stays, and raising this name makes the view redraw it
                        // out of its swiped state.
                        await RaisePropertyChanged("NotifyDataSetChanged");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure of the confirm, delete or refresh is shown to the user instead
                    // of propagating.
                    await (new ExceptionAlertHelper(deltaUserDialogService, false)).ShowAlertAsync(ex);
                }
                finally
                {
                    deltaUserDialogService.HideLoading();
                    await Task.Delay(500);
                    busy = false;
                }
            }
        }

        public IMvxCommand CloseCommand { get; set; }

        public string ViewTitle {
            get { return GetResourceString("diary_DiaryDocuments"); }
        }


        private async Task<bool> Close()
        {
            // Returns whether the navigation service closed this view model.
            return await NavigationService.Close(this);
        }
    }

    /// <summary>
    /// A list row: either a header carrying only Type, built with the parameterless constructor, or
    /// a copy of a DiaryDocument with the delete command attached.
    /// </summary>
    public class DiaryDocumentViewItem : DiaryDocument, IHaveDeleteCommand
    {
        public DiaryDocumentViewItem(DiaryDocument diaryDocument, MvxAsyncCommand<DiaryDocumentViewItem> deleteCommand)
        {
            DeleteCommand = deleteCommand;
            Map(diaryDocument);
        }

        public DiaryDocumentViewItem() { }

        /// <summary>
        /// Copies each listed field from source onto this item and returns this, so it can be
        /// chained after construction.
        /// </summary>
        public DiaryDocumentViewItem Map(DiaryDocument source)
        {
            Id = source.Id;
            Diary = source.Diary;
            DiaryId = source.DiaryId;
            Type = source.Type;
            ItemNumber = source.ItemNumber;
            ReferenceNumber = source.ReferenceNumber;
            IssueDate = source.IssueDate;
            Subject = source.Subject;
            DocumentForm = source.DocumentForm;
            IssuedBy = source.IssuedBy;
            DeliveryDate = source.DeliveryDate;
            FulfillmentDate = source.FulfillmentDate;
            StorageLocation = source.StorageLocation;
            Note = source.Note;
            Location = source.Location;
            Company = source.Company;
            Result = source.Result;
            AuthorId = source.AuthorId;
            Attachments = source.Attachments;

            return this;
        }

        public MvxAsyncCommand<DiaryDocumentViewItem> DeleteCommand { get; }
        public void Delete()
        {
            // Header rows have no command, so Delete on them does nothing.
            DeleteCommand?.Execute(this);
        }

        public bool IsHeaderViewItem { get; set; }

        public string IssueDateString
        {
            get
            {
                // A null IssueDate yields an empty string; otherwise the date is formatted in the
                // current culture's short date format.
                if (IssueDate != null)
                    return ((DateTime)IssueDate).ToShortDateString();

                return "";
            }
        }

        public bool CanDelete
        {
            // Only document rows can be swiped to delete; headers cannot.
            get { return !IsHeaderViewItem; }
        }

        public string this[string index]
        {
            get
            {
                // Lets bindings fetch localized text by resource key; ResourceManager returns null
                // for an unknown key.
                return Resources.ResourceManager.GetString(index);
            }
        }
    }
}

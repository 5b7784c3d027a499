/*
 * Loads and manages one day's "other" entries for the current section. RefreshDataAsync fetches an
 * OtherHeader through IOtherService and keeps its OtherEntries collection in _OtherEntryList. From
 * that collection it builds _MappedEntryList, the view items the list binds to, which
 * MappedEntryList may narrow by _FilterQuery. Per-item commands are offered through a context menu
 * that is built once. They sync local edits, download or upload PDF reports, sign in-app through
 * SignDayViewModel, delete, react, mail or open a thread, and several reload data afterwards
 * through RefreshDataRequestAsync. Code that replaces or removes an entry must keep the header
 * collection and the mapped list in step, so it rebuilds, edits or re-raises the mapped list each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Core.ViewModels;
using GalroVan.Data.Classes;
using JalvaTro.Core.Services;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using MimeMapping;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Day-log page for "other" entries, built on the attachment-aware base. It works through
    /// shared state it inherits: Section, SelectedDay, SelectedItem, MultiselectMode and
    /// JalvaTroState.
    /// </summary>
    public class OtherDailyLogViewModel : BaseAttachmentDailyLogViewModel
    {
        /// <summary>
        /// Header loaded for SelectedDay, or null when the service reported no data. After a
        /// refresh, _OtherEntryList points at this header's OtherEntries collection, so an in-place
        /// replacement in one is seen by the other.
        /// </summary>
        private OtherHeader _OtherHeader;
        private IOtherService otherService;
        /// <summary>
        /// Unfiltered view items. The MappedEntryList getter returns either this instance or a
        /// filtered copy of it.
        /// </summary>
        private OtherMappedEntryList _MappedEntryList;
        private ObservableCollection<OtherEntry> _OtherEntryList;
        private IAppLoader appLoader;
        /// <summary>
        /// Keeps the SigningViaExternalApp value seen when the menu was first built. The cached
        /// menu is not rebuilt if that setting later changes.
        /// </summary>
        private bool MenuWithSigningViaExternalApp = false;
        /// <summary>
        /// Set by the react command to the id of the entry being answered, just before navigating
        /// to OtherDetailReactViewModel with this instance as its parameter.
        /// </summary>
        public int? ReferencedOtherEntryId;
        private List<ToolBarMenuItem<OtherEntryViewItem>> _ContextMenuItems;
        /// <summary>
        /// Backing field for IsThreadView. Every RefreshDataAsync resets it to false.
        /// </summary>
        private bool _IsThreadView;

        /// <summary>
        /// Stores the entry service and app loader that the commands use; everything else goes to
        /// the base class. IconName holds the drawable name used for this section's icon.
        /// </summary>
        public OtherDailyLogViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider,
            IDeltaUserDialogService deltaUserDialogService, JalvaTroState jalvaTroState,
            Plugin.Settings.Abstractions.ISettings settings, IOtherService otherService,
            IDocumentViewer documentViewer, IEntryAttachmentService entryAttachmentService, IAppLoader appLoader) : base(navigationService,
            logProvider, deltaUserDialogService, jalvaTroState, settings, entryAttachmentService, documentViewer)
        {
            this.otherService = otherService;
            this.appLoader = appLoader;
            IconName = "ic_sc_other_entries";
        }

        /// <summary>
        /// Starts with an empty mapped list, so bindings see a non-null collection before the first
        /// load finishes.
        /// </summary>
        public override void Prepare(Section section)
        {
            base.Prepare(section);
            MappedEntryList = new OtherMappedEntryList();
        }

        /// <summary>
        /// ItemClickedCommand turns the list off before it opens the detail page and does not turn
        /// it back on when that succeeds. Re-enabling it here unlocks the list when the user comes
        /// back to this page.
        /// </summary>
        public override void ViewAppearing()
        {
            ListViewEnabled = true;
            base.ViewAppearing();
        }

        /// <summary>
        /// False for a null header, a null entry collection or an empty one. True only when at
        /// least one entry is loaded.
        /// </summary>
        public bool HasEntries => _OtherHeader != null
                                  && _OtherHeader.OtherEntries != null
                                  && _OtherHeader.OtherEntries.Count > 0;

        /// <summary>
        /// Forced read-only while IsThreadView is true, whatever the base class decides.
        /// </summary>
        public override bool ReadOnly => base.ReadOnly || IsThreadView;

        /// <summary>
        /// Built on first access and then cached, so its contents depend on Section.CanMakeData and
        /// SigningViaExternalApp at that moment. Each item carries an Id and a GroupId, and its
        /// VisibilityFunc is run for each list item to decide whether the action appears. If
        /// building throws, the error is logged and an empty list is returned without being cached,
        /// so the next access tries again.
        /// </summary>
        public List<ToolBarMenuItem<OtherEntryViewItem>> ContextMenuItems
        {
            get
            {
                try
                {
                    if (DailyLogFragmentViewModel == null)
                    {
                        Crashes.TrackError(new Exception("List<ToolBarMenuItem<OtherEntryViewItem>> ContextMenuItems DailyLogFragmentViewModel == null"));
                    }

                    if (_ContextMenuItems == null)
                    {
                        MenuWithSigningViaExternalApp = DailyLogFragmentViewModel.SigningViaExternalApp;
                        _ContextMenuItems = new List<ToolBarMenuItem<OtherEntryViewItem>>();
                        _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                        {
                            Caption = GetResourceString("sync_SendChangesToServer"),
                            CommandWithResult = ItemSyncEntryCommand,
                            Id = 10,
                            GroupId = 0,
                            Icon = "upload",
                            VisibilityFunc = (dataContext) =>
                            {
                                // Offered only for items with unsent local changes. Together with
                                // the preview item below, exactly one of the two shows for any
                                // item.
                                return dataContext.LocalChanges;
                            }
                        });

                        _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                        {
                            Caption = GetResourceString("dailyLog_DownloadPreview"),
                            CommandWithResult = ItemOtherEntryDownloadCommand,
                            Id = 0,
                            GroupId = 0,
                            Icon = "download",
                            VisibilityFunc = (dataContext) =>
                            {
                                // Downloading a preview needs the server copy, so it is hidden
                                // while the item has local changes.
                                return !dataContext.LocalChanges;
                            }
                        });

                        

                        // Only sections that allow creating data get the signing, scan-upload,
                        // mail and react actions. Thread and Delete are added for every section.
                        if (Section.CanMakeData)
                        {
                            

                            // Choose between two signing routes. With external-app signing the
                            // user downloads the PDF and uploads the signed file; otherwise the
                            // in-app Sign action does both through SignDayViewModel.
                            if (DailyLogFragmentViewModel.SigningViaExternalApp)
                            {
                                _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                                {
                                    Caption = GetResourceString("dailyLog_DownloadDayToPDFForDigitalSignature"),
                                    CommandWithResult = ItemOtherEntryDownloadForSignatureCommand,
                                    Id = 1,
                                    GroupId = 1,
                                    Icon = "download",
                                    VisibilityFunc = (dataContext) =>
                                    {
                                        // Flags such as LockedByAuthorizedConvertedReport and
                                        // CanSignOtherEntry live on the OtherEntry, not on the
                                        // view item, so the entry is looked up in the header by
                                        // id. This check uses Day.IsLocked, while the upload and
                                        // sign items use Day.IsLockedExceptUserLock.
                                        return !_OtherHeader.OtherEntries.Where(i => i.Id == dataContext.Id).FirstOrDefault().LockedByAuthorizedConvertedReport
                                               && !JalvaTroState.Day.IsLocked
                                               && !dataContext.LocalChanges;
                                    }
                                });
                                _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                                {
                                    Caption = GetResourceString("dailyLog_UploadSignedPDF"),
                                    CommandWithResult = ItemOtherEntryUloadSignedFileCommand,
                                    Id = 2,
                                    GroupId = 1,
                                    Icon = "upload",
                                    VisibilityFunc = (dataContext) =>
                                    {
                                        // Uploading the signed file needs signing rights on the
                                        // entry, a day not blocked by IsLockedExceptUserLock, and
                                        // no pending local changes.
                                        return _OtherHeader.OtherEntries.Where(i => i.Id == dataContext.Id).FirstOrDefault().CanSignOtherEntry
                                               && !JalvaTroState.Day.IsLockedExceptUserLock
                                               && !dataContext.LocalChanges;
                                    }
                                });
                            }
                            else
                            {
                                _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                                {
                                    Caption = GetResourceString("other_SignEntry"),
                                    CommandWithResult = ItemOtherEntrySignCommand,
                                    Id = 4,
                                    GroupId = 1,
                                    Icon = "sign",
                                    VisibilityFunc = (dataContext) =>
                                    {
                                        // Same conditions as the external upload item, so the
                                        // in-app route has the same gate as the external one.
                                        return _OtherHeader.OtherEntries.Where(i => i.Id == dataContext.Id).FirstOrDefault().CanSignOtherEntry 
                                               && !JalvaTroState.Day.IsLockedExceptUserLock
                                               && !dataContext.LocalChanges;
                                    }
                                });
                            }

                            // Scan upload depends only on CanChange and on having no local
                            // changes. Its command also refuses entries that are already Locked.
                            _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                            {
                                Caption = GetResourceString("dailyLog_UploadScanFile"),
                                CommandWithResult = ItemOtherEntryUloadSignedFileAuthorizedCommand,
                                Id = 3,
                                GroupId = 1,
                                Icon = "upload",
                                VisibilityFunc = (dataContext) =>
                                {
                                    return _OtherHeader.OtherEntries.Where(i => i.Id == dataContext.Id).FirstOrDefault().CanChange 
                                           && !dataContext.LocalChanges;
                                }
                            });

                            // No VisibilityFunc and no GroupId are set, so this item uses the
                            // menu's defaults for both.
                            _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                            {
                                Caption = GetResourceString("other_MailRecepients"),
                                CommandWithResult = ItemOtherEntryMailRecepientCommandAsync,
                                Id = 5,
                                Icon = "mail_bulk"
                            });


                            _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                            {
                                Caption = GetResourceString("other_ReactToEntry"),
                                CommandWithResult = ItemOtherEntryReactCommand,
                                Id = 6,
                                Icon = "reply",
                                VisibilityFunc = (dataContext) =>
                                {
                                    // Reacting needs an entry that is not in the New edit state.
                                    return dataContext.EditState != EditState.New;
                                 }
                            });

                        }
                        
                        // The thread view is offered in every section, but not for entries in the
                        // New state.
                        _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                        {
                            Caption = GetResourceString("other_Thread"),
                            CommandWithResult = ItemOtherEntryThreadCommand,
                            Id = 7,
                            Icon = "releated_entry",
                            VisibilityFunc = (dataContext) =>
                            {
                                return dataContext.EditState != EditState.New;
                            }
                        });
                        
                        // Marked destructive and shown when CanChange is true. DoDeleteEntry still
                        // checks authorship and lock before deleting.
                        _ContextMenuItems.Add(new ToolBarMenuItem<OtherEntryViewItem>()
                        {
                            Caption = GetResourceString("common_Delete"),
                            CommandWithResult = ItemOtherEntryDeleteCommand,
                            Id = 9,
                            GroupId = 2,
                            Icon = "ic_attachments_trash",
                            Destructive = true,
                            VisibilityFunc = (dataContext) =>
                            {
                                return _OtherHeader.OtherEntries.Where(i => i.Id == dataContext.Id).FirstOrDefault().CanChange;
                            }
                        });
                    }

                    return _ContextMenuItems;
                }
                catch (Exception E)
                {
                    Log.Error("List<ToolBarMenuItem<OtherEntryViewItem>> ContextMenuItems get");
                    Crashes.TrackError(E);
                    return new List<ToolBarMenuItem<OtherEntryViewItem>>();
                }
            }
        }


        public OtherHeader OtherHeader
        {
            get => _OtherHeader;
            set => SetProperty(ref _OtherHeader, value);
        }

        public bool IsThreadView
        {
            get => _IsThreadView;
            set => SetProperty(ref _IsThreadView, value);
        }

        public OtherMappedEntryList MappedEntryList
        {
            get
            {
                // With no filter, or with nothing loaded, the stored list is returned as it is.
                // Otherwise every get builds a new list of the items whose ToString contains the
                // query, compared in upper case. For example, the query "abc" matches an item
                // whose text is "Abc site". The copy holds the same item objects, but removing
                // from it does not touch _MappedEntryList.
                if (String.IsNullOrEmpty(_FilterQuery) || _MappedEntryList == null)
                {
                    return _MappedEntryList;
                }

                return new  OtherMappedEntryList(_MappedEntryList.Where(i => (i.ToString() ?? "").ToUpper().Contains(_FilterQuery.ToUpper())));
            }
            set
            {
                // SetProperty raises the change notification only when the reference actually
                // changes.
                SetProperty(ref _MappedEntryList, value);
            }
        }

        /// <summary>
        /// Drops the header, the entry collection and the mapped list, so nothing from the previous
        /// day stays bound.
        /// </summary>
        protected override void ClearData()
        {
            base.ClearData();
            OtherHeader = null;
            _OtherEntryList = null;
            MappedEntryList = null;
        }

        /// <summary>
        /// Returns null when the service throws NotFoundException, which callers treat as "no data
        /// for this day". Any other exception reaches the caller.
        /// </summary>
        private async Task<OtherHeader> GetOtherDayData(DateTime date, Section section)
        {
            try
            {
                
                var dailyWorkHeader = await otherService.GetOtherHeaderAsync(section, date);
                return dailyWorkHeader;
                
            }
            catch (ApiService.NotFoundException ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Ignores both parameters and always asks for the current Section and SelectedDay date.
        /// </summary>
        protected override async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await otherService.GetLocalChangedEntriesId(Section, SelectedDay.Date);
        }

        /// <summary>
        /// Also ignores its parameters and the callback. It passes null as the entry argument,
        /// where ItemClickedCommand passes one entry's id, and sends progress to
        /// ShowDailyLogSyncServiceActionMessage.
        /// </summary>
        protected override async Task<List<JalvaTro.Data.Models.Sync.RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            return await otherService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, null, ShowDailyLogSyncServiceActionMessage);
        }

        /// <summary>
        /// Leaves thread view and loads the header for the day selected at call time. When
        /// refreshSourceData is false, nothing is fetched, so result stays null and the header and
        /// both lists are cleared. Returns false when the selected day changed while the fetch was
        /// awaited.
        /// </summary>
        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            IsThreadView = false;
            // The date is captured before the await so the result can be matched to the day it was
            // requested for.
            DateTime RequestDate = SelectedDay.Date;
            _log.Warn("Other.RefreshData.RequestedDate: " + RequestDate.ToString());
            OtherHeader result = null;

            if (refreshSourceData)
            {
                result = await GetOtherDayData(RequestDate, Section);
            }

            // Guard against stale data: if the user moved from day A to day B during the fetch,
            // A's result is dropped and false is returned, leaving B's load to fill the page.
            if (RequestDate != SelectedDay.Date) return false;

            OtherHeader = result;
            if (result != null)
            {
                // The collection is shared, not copied, so later in-place edits to _OtherEntryList
                // also change OtherHeader.OtherEntries.
                _OtherEntryList = OtherHeader.OtherEntries;
                FillEntryAuthorPictures(result.OtherEntries);
                RefreshMappedEntryList();                
            }
            else
            {
                MappedEntryList = null;
                _OtherEntryList = null;
            }
            
            // Records which date the page now holds data for. This happens even when the header is
            // null.
            _haveDataFor = RequestDate;
            
            return RequestDate == SelectedDay.Date;
        }

        /// <summary>
        /// Copies each entry author's picture from the diary's authorized persons, matched by
        /// AuthorId. Entries with no match keep whatever picture they had. A failure on one entry
        /// is reported and the loop moves on to the next.
        /// </summary>
        private void FillEntryAuthorPictures(ObservableCollection<OtherEntry> otherEntries)
        {
            if(otherEntries!=null)
            {
                foreach(var item in otherEntries)
                {
                    try
                    {
                        var author = JalvaTroState.Diary.AuthorizedPersons?.FirstOrDefault(p => p.Id == item.AuthorId);
                        if(author!=null)
                        {
                            item.AuthorPicture = author.PictureData;
                        }
                    }
                    catch (Exception E)
                    {
                        Crashes.TrackError(E);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new view-item list from the header. Each item gets the attachment service, this
        /// view model as owner, and the current UpdatedAtVisible flag, so it can act on its own.
        /// With no header it returns an empty list and leaves MappedEntryList unchanged.
        /// </summary>
        public OtherMappedEntryList RefreshMappedEntryList()
        {
            var result = new OtherMappedEntryList();
            if (OtherHeader != null)
            {
                result.FillMappedEntryList(OtherHeader.OtherEntries, Section, this);
                foreach (var item in result)
                {
                    item.EntryAttachmentService = entryAttachmentService;
                    item.OwnerViewModel = this;
                    item.UpdatedAtVisible = UpdatedAtVisible;
                }
                MappedEntryList = result;
            }
            return result;
        }

        /// <summary>
        /// Handles a tap on an item. In multiselect mode the tap only toggles selection. Otherwise
        /// the list is disabled, an entry with local edits is synced first, and the detail page
        /// opens with the resulting entry as SelectedItem.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemClick;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemClickedCommand
        {
            get
            {
                _itemClick = _itemClick ??
                             new MvxAsyncCommand<OtherEntryViewItem>(async (x) =>
                             {
                                 if (MultiselectMode)
                                 {
                                     x.Selected = !x.Selected;
                                     return;
                                 }

                                 ListViewEnabled = false;
                                 try
                                 {
                                     // The index is taken before syncing so the refreshed entry
                                     // replaces the old one in the same slot.
                                     var entry = _OtherEntryList.Where(i => i.Id == x.Id).FirstOrDefault();
                                     var index = _OtherEntryList.IndexOf(entry);
                                     if (entry.EditState != EditState.Unchanged)
                                     {
                                         try
                                         {
                                             DeltaUserDialogs.ShowLoading(GetResourceString(""));
                                             // A successful sync returns the server version. It
                                             // replaces the local copy, and the mapped list is
                                             // rebuilt so the row stops showing local changes.
                                             entry = await otherService.SyncLocalEntry(entry.Id, Section, SelectedDay.Date);
                                             _OtherEntryList[index] = entry;
                                             RefreshMappedEntryList();

                                         }
                                         catch (ApiService.NotConnectedException ex)
                                         {
                                             //Offline nelze synchronizovat...
                                         }
                                         catch (Exception e)
                                         {
                                             // A sync conflict: conflict details for this one
                                             // entry are fetched and shown in
                                             // SyncEntriesConflictsViewModel, which returns the
                                             // user's resolution. If any result still carries an
                                             // error, DeltaSyncException is thrown to the outer
                                             // handler, which alerts the user and reloads the
                                             // page. Otherwise the first result decides what
                                             // happens next.
                                             if (e is ISyncException)
                                             {
                                                 var syncResult = await otherService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, entry.Id, ShowDailyLogSyncServiceActionMessage);
                                                 DeltaUserDialogs.HideLoading();
                                                 var result = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<JalvaTro.Data.Models.Sync.RecordSyncResultInfo>, JalvaTro.Data.Models.Sync.SyncResult>(syncResult, null);
                                                 if(result.EntrySyncResultInfos.Where(p => p.ErrorType != JalvaTro.Data.Models.Sync.SyncErrorType.None).Count() > 0)
                                                 {
                                                     throw new DeltaSyncException();
                                                 }
                                                 else
                                                 {
                                                     // The conflict was resolved by deletion. The entry
                                                     // is removed locally and set to null, so no detail
                                                     // page is opened.
                                                     if (result.EntrySyncResultInfos[0].NewState == EditState.Deleted)
                                                     {
                                                         _OtherEntryList.RemoveAt(index);
                                                         RefreshMappedEntryList();
                                                         entry = null;
                                                     }
                                                     else
                                                     {
                                                         // A new id from the sync result is applied before
                                                         // the entry is fetched again. Otherwise
                                                         // GetEntryAsync would look up the old id.
                                                         if (result.EntrySyncResultInfos[0].NewId != null)
                                                         {
                                                             entry.Id = result.EntrySyncResultInfos[0].NewId.Value;
                                                         }
                                                         entry = await otherService.GetEntryAsync(entry, Section, SelectedDay.Date);
                                                         _OtherEntryList[index] = entry;
                                                     }
                                                 }
                                             }
                                             else
                                             {
                                                 // Errors that are not sync errors go to the outer
                                                 // handler, which alerts the user and reloads the
                                                 // page.
                                                 throw e;
                                             }

                                         }
                                         finally
                                         {
                                             DeltaUserDialogs.HideLoading();
                                         }
                                     }

                                     // A null SelectedItem, after a deletion or when no entry
                                     // matched, skips navigation.
                                     this.SelectedItem = entry;
                                     if (this.SelectedItem != null)
                                     {
                                         await NavigationService.Navigate<OtherDetailViewModel, OtherDailyLogViewModel>(this);
                                     }
                                 }
                                 catch (Exception E)
                                 {
                                     // Any failure is reported, shown to the user, and followed by
                                     // a reload, so the list does not keep a half-updated entry.
                                     Crashes.TrackError(E);
                                     await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(E);
                                     await RefreshDataRequestAsync(false, false);
                                 }
                             });
                return _itemClick;
            }
        }
        /// <summary>
        /// Sends one entry's local changes and replaces it in place. Offline gives a notice.
        /// ServerException and DeltaSyncException reload the day instead of alerting. Any other
        /// error is shown.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemSyncEntryCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemSyncEntryCommand
        {
            get
            {
                _itemSyncEntryCommand = _itemSyncEntryCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_SyncLocalChanges"));
                            OtherEntry entry = await otherService.SyncLocalEntry(x.Id, Section, SelectedDay.Date);
                            // If no loaded entry has this id, IndexOf gets null and returns -1,
                            // the indexer throws, and the general handler shows the error.
                            _OtherEntryList[_OtherEntryList.IndexOf(_OtherEntryList.Where(p => p.Id == x.Id).FirstOrDefault())] = entry;
                            RefreshMappedEntryList();                            
                        }
                        catch (ApiService.NotConnectedException ex )
                        {
                            //Offline nelze synchronizovat...
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                        }
                        catch (ApiService.ServerException ex)
                        {
                            await RefreshDataRequestAsync(true, false);
                        }
                        catch (DeltaSyncException ex)
                        {
                            await RefreshDataRequestAsync(true, false);

                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                        finally
                        {
                            DeltaUserDialogs.HideLoading();
                        }
                    });

                return _itemSyncEntryCommand;
            }
        }
        
        /// <summary>
        /// Downloads the entry's report as a PDF and opens it in the document viewer. For example,
        /// id 42 opens as "OtherRecord42.pdf". The entry passed to the service carries only the
        /// header, the id and the header id. A new CancellationToken() can never be cancelled, so
        /// the download cannot be aborted from here.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryDownloadCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryDownloadCommand
        {
            get
            {
                _itemOtherEntryDownloadCommand = _itemOtherEntryDownloadCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_Donwloading"));
                            Stream downloadStream = await otherService.DownloadOtherEntryReportAsync(Section, new OtherEntry { Header = OtherHeader, Id = x.Id, OtherHeaderId = OtherHeader.Id }, new CancellationToken() );
                            await documentViewer.ShowDocumentStreamAsync(downloadStream, String.Format("OtherRecord{0}.pdf", x.Id), "application/pdf");
                        }
                        catch (ApiService.NotConnectedException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                        finally
                        {
                            DeltaUserDialogs.HideLoading();
                        }
                    });

                return _itemOtherEntryDownloadCommand;
            }
        }

        /// <summary>
        /// Same as the preview download, except that true is passed as the extra argument to
        /// DownloadOtherEntryReportAsync.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryDownloadForSignatureCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryDownloadForSignatureCommand
        {
            get
            {
                _itemOtherEntryDownloadForSignatureCommand = _itemOtherEntryDownloadForSignatureCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_Donwloading"));
                            Stream downloadStream = await otherService.DownloadOtherEntryReportAsync(Section, new OtherEntry { Header = OtherHeader, Id = x.Id, OtherHeaderId = OtherHeader.Id }, new CancellationToken(), true);
                            await documentViewer.ShowDocumentStreamAsync(downloadStream, String.Format("OtherRecord{0}.pdf", x.Id), "application/pdf");
                        }
                        catch (ApiService.NotConnectedException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                        finally
                        {
                            DeltaUserDialogs.HideLoading();
                        }
                    });

                return _itemOtherEntryDownloadForSignatureCommand;
            }
        }

        /// <summary>
        /// Lets the user pick a file and uploads it as this entry's report under the picked file
        /// name. A null pick means nothing was chosen, and nothing is uploaded. HideLoading in
        /// finally also runs when loading was never shown. The list is not reloaded afterwards.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryUloadSignedFileCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryUloadSignedFileCommand
        {
            get
            {
                _itemOtherEntryUloadSignedFileCommand = _itemOtherEntryUloadSignedFileCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            var file = await PickFile();
                            if (file != null)
                            {
                                Stream fileStream = await file.OpenReadAsync();
                                DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_Uploading"));
                                await otherService.UploadOtherEntryReportAsync(Section, 
                                    new OtherEntry { Header = OtherHeader, Id = x.Id, OtherHeaderId = OtherHeader.Id }, 
                                    file.FileName, new CancellationToken(), fileStream);
                            }
                        }
                        catch (ApiService.NotConnectedException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(global::JalvaTro.Core.Properties.Resources.ResourceManager.GetString("sync_CanNotInOffline"));
                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                        finally
                        {
                            DeltaUserDialogs.HideLoading();
                        }
                    });

                return _itemOtherEntryUloadSignedFileCommand;
            }
        }
        /// <summary>
        /// Uploads a scanned file through the authorized endpoint. After success the item is marked
        /// Locked, so a second tap is refused even before the reload finishes. NotFound and
        /// no-response errors reload the day. Offline and other errors only alert.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryUloadSignedFileAuthorizedCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryUloadSignedFileAuthorizedCommand
        {
            get
            {
                _itemOtherEntryUloadSignedFileAuthorizedCommand = _itemOtherEntryUloadSignedFileAuthorizedCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        if (x.Locked)  //když už je jednou nahrané, tak nelze znovu nahrávat
                        {
                            await DeltaUserDialogs.AlertAsync(global::JalvaTro.Core.Properties.Resources.ResourceManager.GetString("other_LockedEntryCantUploadScan"));
                        }
                        else
                        {
                            try
                            {
                                var file = await PickFile();
                                if (file != null)
                                {
                                    var fileStream = await file.OpenReadAsync();
                                    DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_UploadingSigned"));
                                    await otherService.UploadOtherEntryAuthorizedReportAsync(Section, 
                                        new OtherEntry { Header = OtherHeader, Id = x.Id, OtherHeaderId = OtherHeader.Id }, 
                                        file.FileName, new CancellationToken(), fileStream);


                                    x.Locked = true;
                                    // Loading is hidden before the reload, which may show its own
                                    // progress.
                                    DeltaUserDialogs.HideLoading();
                                    await RefreshDataRequestAsync(true, false);
                                }
                            }
                            catch (ApiService.NotFoundException ex)
                            {
                                await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(ex);
                                await RefreshDataRequestAsync(true, false);
                            }
                            catch (ApiService.NotConnectedException ex)
                            {
                                await DeltaUserDialogs.AlertAsync(global::JalvaTro.Core.Properties.Resources.ResourceManager.GetString("sync_CanNotInOffline"));
                            }
                            catch (ApiService.NotResponseException ex)
                            {
                                await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
                                await RefreshDataRequestAsync(true, false);
                            }
                            catch (Exception e)
                            {
                                await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                            }
                        }
                    });

                return _itemOtherEntryUloadSignedFileAuthorizedCommand;
            }
        }

        /// <summary>
        /// In-app signing. It downloads the entry's PDF with the same extra true argument as the
        /// signature download, hands the stream to SignDayViewModel, and uploads whatever stream
        /// comes back, then reloads the day. A null result from the signing page skips the upload.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntrySignCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntrySignCommand
        {
            get
            {
                _itemOtherEntrySignCommand = _itemOtherEntrySignCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            DeltaUserDialogs.Toast(GetResourceString("dailyLog_DonwloadingForSigning"));
                            DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_DonwloadingForSigning"));
                            Stream downloadStream = await otherService.DownloadOtherEntryReportAsync(Section, 
                                new OtherEntry { Header = OtherHeader, Id = x.Id, OtherHeaderId = OtherHeader.Id }, 
                                new CancellationToken(), true);
                            // Rewinds the stream so the length check and the signing page both
                            // read from the start. An empty stream is turned into an exception
                            // that the general handler shows.
                            downloadStream.Position = 0;
                            if (downloadStream.Length == 0)
                            {
                                throw new Exception($"ItemOtherEntrySignCommand downloadStream.Length==0");
                            }
                            DeltaUserDialogs.HideLoading();
                            // The downloaded stream is no longer needed after signing, so it is
                            // disposed whether or not a signed stream came back.
                            Stream signedStream = await NavigationService.Navigate<SignDayViewModel, Stream, Stream>(downloadStream);
                            downloadStream.Dispose();
                            if (signedStream != null)
                            {
                                signedStream.Position = 0;
                                string format = "yyyy-MM-dd";
                                string formattedDate = JalvaTroState.Date.ToString(format);
                                // The upload name joins a fixed prefix, the diary id, an
                                // underscore and the day as zero-padded yyyy-MM-dd, followed by
                                // ".pdf". For example, diary id 15 gives the prefix, then "15_",
                                // then the date and ".pdf".
                                string reportName = "denni_zaznam_" + JalvaTroState.Diary.Id.ToString() + "_" + formattedDate + ".pdf";

                                DeltaUserDialogs.Toast(GetResourceString("dailyLog_UploadingSigned"));
                                DeltaUserDialogs.ShowLoading(GetResourceString("dailyLog_UploadingSigned"));
                                await otherService.UploadOtherEntryReportAsync(Section, new OtherEntry { Header = OtherHeader, Id= x.Id, OtherHeaderId = OtherHeader.Id }, reportName, new CancellationToken(), signedStream);
                                DeltaUserDialogs.HideLoading();
                                signedStream.Dispose();
                                await RefreshDataRequestAsync(true, false);
                            }

                        }
                        catch (ApiService.NotConnectedException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                        }
                        catch (ApiService.NotResponseException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
                            await RefreshDataRequestAsync(true, false);
                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                    });

                return _itemOtherEntrySignCommand;
            }
        }


        /// <summary>
        /// All the checks and the local removal happen in DoDeleteEntry. This command only shows
        /// any exception it throws.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryDeleteCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryDeleteCommand
        {
            get
            {
                _itemOtherEntryDeleteCommand = _itemOtherEntryDeleteCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(
                    async (x) =>
                    {
                        try
                        {
                            await DoDeleteEntry(x.Id);

                        }
                        catch (Exception e)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                        }
                    });

                return _itemOtherEntryDeleteCommand;
            }
        }

        /// <summary>
        /// Opens the reply page for an entry. The entry becomes SelectedItem and its id is kept in
        /// ReferencedOtherEntryId, and both are read after the navigation through this instance.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryReactCommand;

        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryReactCommand
        {
            get
            {
                _itemOtherEntryReactCommand = _itemOtherEntryReactCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(async (x) =>
                    {
                        SelectedItem = _OtherHeader.OtherEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                        ReferencedOtherEntryId = x.Id;
                        await NavigationService.Navigate<OtherDetailReactViewModel, OtherDailyLogViewModel>(this);
                    });

                return _itemOtherEntryReactCommand;
            }
        }

        /// <summary>
        /// Selects the entry and opens the mail-recipient page, passing this view model so that
        /// page can reach SelectedItem.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> itemOtherEntryMailRecepientCommandAsync;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryMailRecepientCommandAsync
        {
            get
            {
                itemOtherEntryMailRecepientCommandAsync = itemOtherEntryMailRecepientCommandAsync ??
                    new MvxAsyncCommand<OtherEntryViewItem>(async (x) =>
                    {
                        SelectedItem = _OtherHeader.OtherEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                        await NavigationService.Navigate<OtherMailRecepientViewModel, OtherDailyLogViewModel>(this);
                        
                    });

                return itemOtherEntryMailRecepientCommandAsync;
            }
        }

        /// <summary>
        /// Passes the current project id and the entry matching the item's id to the app loader,
        /// which may be null if no entry matches. This command is not in the context menu built
        /// above.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> itemOtherEntryCreateTicketCommandAsync;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryCreateTicketCommandAsync
        {
            get
            {
                itemOtherEntryCreateTicketCommandAsync = itemOtherEntryCreateTicketCommandAsync ??
                    new MvxAsyncCommand<OtherEntryViewItem>(async (x) =>
                    {
                        var SelectedEntry = _OtherHeader.OtherEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                        appLoader.CreateTicket(JalvaTroState.Project.Id, SelectedEntry);
                    });

                return itemOtherEntryCreateTicketCommandAsync;
            }
        }
        
        /// <summary>
        /// Opens the related-entries view with an entry holding only the id and the current header.
        /// Nothing happens when no header is loaded. Offline gives a notice, and other exceptions
        /// are not caught here.
        /// </summary>
        IMvxAsyncCommand<OtherEntryViewItem> _itemOtherEntryThreadCommand;
        public IMvxAsyncCommand<OtherEntryViewItem> ItemOtherEntryThreadCommand
        {
            get
            {
                _itemOtherEntryThreadCommand = _itemOtherEntryThreadCommand ??
                    new MvxAsyncCommand<OtherEntryViewItem>(async (x) =>
                    {
                        try
                        {
                            if (_OtherHeader != null)
                            {
                                await navigationService.Navigate<OtherReleatedEntriesViewModel, OtherEntry>(new OtherEntry { Id = x.Id, Header = _OtherHeader });
                            }
                        }
                        catch (ApiService.NotConnectedException ex)
                        {
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                        }
                        
                    });
                return _itemOtherEntryThreadCommand;
            }
        }

        /// <summary>
        /// Returns the picked file, or null when nothing was chosen. The upload commands use null
        /// to skip the upload.
        /// </summary>
        private async Task<FileResult> PickFile()
        {
            return await DeltaFilePicker.PickFile();
        }

        /// <summary>
        /// Runs the base action, then opens the detail page with no selected item, which means
        /// creating a new entry. The floating button is re-enabled once the navigation task, which
        /// carries the detail page's result, completes.
        /// </summary>
        public override async Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();
            SelectedItem = null;
            await NavigationService.Navigate<OtherDetailViewModel, OtherDailyLogViewModel, GalroVan.Data.BaseModel>(this);
            this.DailyLogFragmentViewModel.FABEnabled = true;
        }
      
        /// <summary>
        /// Deletes one entry after two checks. An entry not written by this user, or one with any
        /// Lock other than None, only gets a toast, and the method returns false. A toast failure
        /// is only logged. First() throws when the id is not loaded, so callers must pass a loaded
        /// id.
        /// </summary>
        public override async Task<bool> DoDeleteEntry(int id)
        {
            var entry = OtherHeader.OtherEntries.Where(x => x.Id == id).First();
            if (!entry.IsAuthor)
            {
                try
                {
                    await DeltaUserDialogs.ToastAsync(global::JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CanNotDeleteOtherAuthorEntry"));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                }
                return false;
            }
            else if (entry.Lock != Lock.None)
            {
                try
                {
                    await DeltaUserDialogs.ToastAsync(global::JalvaTro.Core.Properties.Resources.ResourceManager.GetString("other_LockedEntry"));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                }
                return false;
            }
            try
            {
                // Deletes on the service first. Local removal runs only after that succeeds, so a
                // failed delete leaves the list unchanged. Because _OtherEntryList shares the
                // header's collection, one removal updates both.
                await otherService.DeleteEntryAsync(Section, entry.Header.Date, entry);
                OtherHeader.OtherEntries.Remove(OtherHeader.OtherEntries.Where(x => x.Id == entry.Id).First());
                // Removes from the backing list; the shown list is raised again so an active
                // filter's separate copy is rebuilt.
                _MappedEntryList.Remove(_MappedEntryList.Where(x => x.Id == entry.Id).First());
                RaisePropertyChanged(nameof(MappedEntryList));
                return true;
            }
            catch(Exception ex)
            {
                // Errors go back to the caller. ItemOtherEntryDeleteCommand shows them to the
                // user.
                throw ex;
            }
        }

        /// <summary>
        /// Works on the filtered view, so a selected item hidden by the filter is left out. For
        /// example, with three items selected and one filtered away, two ids are returned. Filtered
        /// copies hold the same item objects, so their Selected flags are current.
        /// </summary>
        public override MvxObservableCollection<int> GetSelectedIdList()
        {
            return new MvxObservableCollection<int>(MappedEntryList.Where(x => x.Selected == true).Select(x => x.Id));
        }

        /// <summary>
        /// Multiselect operations in the base class see the same filtered items as the list.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<JalvaTro.Data.Classes.IHaveSelected> SelectableEntries => MappedEntryList;

        /// <summary>
        /// Ids of the items currently visible, after any filter.
        /// </summary>
        public override MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>(MappedEntryList.Select(x => x.Id));
        }

        /// <summary>
        /// Walks the unfiltered backing list, so hidden items also switch mode. Leaving multiselect
        /// clears every selection, so stale selections do not come back next time.
        /// </summary>
        protected override void MultiselectModeChanged()
        {
            if (_MappedEntryList != null)
            {
                foreach (var entry in _MappedEntryList)
                {
                    entry.MultiselectMode = MultiselectMode;
                    if (!MultiselectMode)
                    {
                        entry.Selected = false;
                    }
                }
            }
        }

        protected override async Task DeleteLocalEntryDayData(Section section, DateTime date)
        {
            // Unlike the other overrides, this one uses the section and date it is given.
            await otherService.DeleteLocalDayDataAsync(section, date);
        }

        /// <summary>
        /// With id 0 it sets the first loaded entry's Contractor to "Server" and writes it with
        /// RequiredDataSource.Server. That index throws when no entries are loaded. Any other id
        /// does nothing, and both paths return false.
        /// </summary>
        public override async Task<bool> TestUpdateServerEntry(int id = 0)
        {
            if (id == 0)
            {
                var serverEntry = OtherHeader.OtherEntries[0];
                serverEntry.Contractor = "Server";
                await otherService.UpdateEntryAsync(Section, SelectedDay, serverEntry, RequiredDataSource.Server, true);
                return false;
            }
            return false;
        }
    }

 
}

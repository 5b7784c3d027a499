/*
 * Loads the entries related to one OtherEntry and shows them as a read-only thread. Prepare stores
 * that entry, and it must run before Initialize, because Initialize, UpdatedAtVisible and the
 * mapping all read its Header.Section. Initialize fetches the reference list from the other
 * service and copies author pictures from the diary's authorized persons onto it. It then maps the
 * list into an ordered OtherMappedEntryList and adapts each item for thread display. A server that
 * does not respond can be retried by the user; any other failure shows an alert and ends loading.
 */
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaTro.Core.Helpers.PlatformInterfaces;

namespace JalvaTro.Core.ViewModels
{
    public partial class OtherReleatedEntriesViewModel : BaseViewModel<OtherEntry>
    {
        OtherEntry otherEntry;
        IDeltaUserDialogService deltaUserDialogService;
        JalvaTroState jalvaTroState;
        IOtherService otherDataService;

        public OtherMappedEntryList OtherMappedEntriesList { get; set; }
        public String ViewTitle => GetResourceString("other_Thread");
        public Boolean SwipeRefreshing => false;
        /// <summary>
        /// True when the prepared entry's section has an "UpdatedAt" field that is not Hidden;
        /// RefreshMappedEntryList reads it again for every item it maps.
        /// </summary>
        public Boolean UpdatedAtVisible => otherEntry.Header.Section.Fields.Exists(f => f.Name == "UpdatedAt" && f.Mode != SectionFieldMode.Hidden);

        public OtherReleatedEntriesViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, JalvaTroState jalvaTroState, ISettings settings, IOtherService otherService,
            IDocumentViewer documentViewer, IEntryAttachmentService entryAttachmentService, IAppLoader appLoader)
            : base(navigationService, logProvider)
        {
            this.otherDataService = otherService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.jalvaTroState = jalvaTroState;

            this.BackCommand = new MvxAsyncCommand(this.Back);
            this.RefreshDataCommand = new MvxCommand(RefreshData);
        }

        public override void Prepare(OtherEntry entry)
        {
            otherEntry = entry;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            await InitializeAsync();
        }

        async Task InitializeAsync()
        {
            // The flag is cleared at the top of each pass, so the loop repeats only when the user
            // confirms a retry after NotResponseException.
            var show = true;

            try
            {
                do
                {
                    // show waiting animation dialog
                    this.deltaUserDialogService.ShowLoading();
                    show = false;

                    try
                    {
                        var data = await this.otherDataService.GetOtherEntryReferencesList(this.otherEntry.Header.Section, otherEntry);
                        // Author pictures are set on the fetched entries before they are mapped
                        // into view items.
                        this.FillEntryAuthorPictures(data);

                        this.OtherMappedEntriesList = RefreshMappedEntryList(data);
                        foreach (var item in this.OtherMappedEntriesList) { 

                            // Every item is flagged as a thread item and loses its attachments, so
                            // the thread never shows detail photos even when the entry has them.
                            item.IsThreadView = true;
                            if (item.Attachments != null)
                            {// dont' show entry detail photos in thread view
                                item.Attachments.Clear();
                            }
                        }

                        await this.RaisePropertyChanged(() => OtherMappedEntriesList);
                    }
                    catch (NotResponseException)
                    {
                        deltaUserDialogService.HideLoading();

                        // A true answer (Try again) sets show and loops back to reload; declining
                        // leaves show false and ends the loop with an empty or stale list.
                        var tryAgainCnfirm = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_NotResponseException"), GetResourceString("sync_ServerError"),
                            GetResourceString("common_TryAgain"));

                        show = tryAgainCnfirm;
                    }
                    catch (UnauthorizedException ex)
                    {
                        deltaUserDialogService.HideLoading();

                        // Unauthorized errors get the same alert as any other exception and are
                        // never retried.
                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    }
                    catch (Exception ex)
                    {
                        deltaUserDialogService.HideLoading();

                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    }
                }
                while (show);
            }
            finally
            {
                // Runs even after a catch block has already hidden the dialog, so loading is
                // hidden on every exit path, including an exception thrown by an alert.
                this.deltaUserDialogService.HideLoading();

                // SwipeRefreshing is always false, so this notification only tells a bound view
                // that its refresh spinner should stop.
                await this.RaisePropertyChanged(() => SwipeRefreshing);
                await this.RaisePropertyChanged(() => this.RefreshDataTask);
            }
        }


        /// <summary>
        /// A null or empty list is skipped. Each entry's AuthorId is matched against the Id of the
        /// diary's AuthorizedPersons. With no match, or a null AuthorizedPersons, the picture is
        /// left unchanged. An exception for one entry is reported to App Center and the loop moves
        /// on to the next entry.
        /// </summary>
        void FillEntryAuthorPictures(List<OtherEntry> otherEntries)
        {
            if (otherEntries != null && otherEntries.Any())
            {
                foreach (var item in otherEntries)
                {
                    try
                    {
                        var author = this.jalvaTroState
                            .Diary.AuthorizedPersons?
                            .FirstOrDefault(p => p.Id == item.AuthorId);

                        if (author != null)
                        {
                            item.AuthorPicture = author.PictureData;
                        }
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
            }
        }

        public MvxNotifyTask RefreshDataTask { get; private set; }
        public Boolean RefreshShow { get; set; } = false;

        public IMvxCommand RefreshDataCommand { get; private set; }
        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }
        /// <summary>
        /// Positive Ids come first in ascending order, then negative Ids in descending order. Id 0
        /// and Deleted entries are dropped. For example, Ids 5, 2, 0, -1, -3 give 2, 5, -1, -3. A
        /// null list throws.
        /// </summary>
        public OtherMappedEntryList RefreshMappedEntryList(List<OtherEntry> data)
        {
            var mapEntryList = new OtherMappedEntryList();

            foreach (var entry in data.Where(p => p.Id > 0).OrderBy(o => o.Id))
            {
                if (entry.EditState != GalroVan.Data.Classes.EditState.Deleted)
                    mapEntryList.Add(mapEntryList.Map(new OtherEntryViewItem() { UpdatedAtVisible = this.UpdatedAtVisible }, entry, otherEntry.Header.Section));
            }

            foreach (var entry in data.Where(p => p.Id < 0).OrderByDescending(o => o.Id))
            {
                if (entry.EditState != GalroVan.Data.Classes.EditState.Deleted)
                    mapEntryList.Add(mapEntryList.Map(new OtherEntryViewItem() { UpdatedAtVisible = this.UpdatedAtVisible }, entry, otherEntry.Header.Section));
            }

            return mapEntryList;
        }

        public IMvxAsyncCommand BackCommand { get; private set; }
        /// <summary>
        /// Closes this view model through the navigation service. It is exposed as BackCommand.
        /// </summary>
        async Task Back()
        {
            await this.navigationService.Close(this);
        }
    }
}

/*
 * Extends the detail base for screens that edit one synced entry, TEntry. Prepare takes the entry
 * from the parent's SelectedItem and sets ReadOnly from authorship, section permission and the
 * parent's own ReadOnly. The class exposes the entry's update time and legal-deadline hours for
 * display. It also offers helpers that fill an autocomplete list from the diary's partner history
 * and add new partners to that history.
 */
using GalroVan.Core;
using GalroVan.Core.Classes;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Services;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    public abstract class DetailBaseViewModel<TBaseViewModel, TEntry> : DetailBaseViewModel<TBaseViewModel> where TBaseViewModel : DailyLogBaseViewModel where TEntry : BaseEditableSyncModel
    { 
        /// <summary>
        /// Assigned in Prepare only when the parent has a selected item. UpdatedAt and
        /// HoursAfterLegalDeadline dereference it, so they need an entry.
        /// </summary>
        public TEntry _Entry;

        protected StartAppState StartAppState;

        /// <summary>
        /// True only after the view has appeared and while the fields are editable.
        /// </summary>
        protected bool HistoryIsInitialized => viewIsAppereaded && !ReadOnly;


        public DetailBaseViewModel(IMvxNavigationService navigationService,
                                   ConnectivityService connectivityService,
                                   IMvxLogProvider logProvider,
                                   StartAppState startAppState,
                                   IDeltaUserDialogService deltaUserDialogService,
                                   ISettings settings) : base(navigationService, connectivityService, logProvider, deltaUserDialogService, settings)
        {
            StartAppState = startAppState;
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        public DateTime UpdatedAt => _Entry.UpdatedAt;


        /// <summary>
        /// Example: if the "UpdatedAt" field is in Normal mode and HoursAfterLegalDeadline is 3,
        /// the result is true. A value of 0 or null, or a missing or non-Normal field, gives false.
        /// </summary>
        public bool AlertTimeVisibility
        {
            get
            {
                if (Section.Fields.Exists(f => f.Name == "UpdatedAt" && f.Mode == SectionFieldMode.Normal))
                {
                    if (HoursAfterLegalDeadline.HasValue)
                    {
                        return HoursAfterLegalDeadline.Value > 0;
                    }
                    else
                        return false;
                }
                return false;
            }
        }

        /// <summary>
        /// DateTime.MinValue is treated as "never updated", so the time is hidden even when the
        /// parent allows it.
        /// </summary>
        public bool UpdatedAtVisible => ParentDailyLogViewModel.UpdatedAtVisible && UpdatedAt > DateTime.MinValue;


        public int? HoursAfterLegalDeadline => _Entry.HoursAfterLegalDeadline;



        public override void Prepare(TBaseViewModel parameter)
        {
            base.Prepare(parameter);

            if (ParentDailyLogViewModel.SelectedItem != null)
            {
                // The cast throws if the selected item is not a TEntry.
                _Entry = (TEntry)ParentDailyLogViewModel.SelectedItem;
            }
            // A null _Entry fails the is-test and takes the else branch. An entry whose IsAuthor
            // is false is read-only even when the section allows creating data.
            if (_Entry is IHaveIsAuthor)
            {
                ReadOnly = ((IHaveIsAuthor)_Entry).IsAuthor == false || Section.CanMakeData == false || ParentDailyLogViewModel.ReadOnly;
            }
            else
            {
                ReadOnly = Section.CanMakeData == false || ParentDailyLogViewModel.ReadOnly;
            }
        }

        public override void ViewAppeared()
        {
            //Send information for Application start local evidence
            StartAppState.ResolveIntentRequest = false;
            Log.Debug($"{this.GetType().ToString()} : ViewAppeared");
            base.ViewAppeared();
        }


        /// <summary>
        /// Autocomplete list method
        /// </summary>
        protected void FillPartnerHistory(ObservableCollection<TextObject> contractorAutoCompleteList)
        {
            // nacteme historii partneru a přidáme je do autocomplete boxu
            if (Section.Diary.PartnersHistoryList != null)
            {
                // Partners already in the list (exact text match) and blank or whitespace-only
                // names are skipped. Each check scans the whole list, so the cost grows with
                // history size times list size.
                foreach (var partner in Section.Diary.PartnersHistoryList)
                {
                    var item = contractorAutoCompleteList.FirstOrDefault(i => i.Text == partner);
                    if (item == null && !String.IsNullOrWhiteSpace(partner))
                    {
                        contractorAutoCompleteList.Add(new TextObject(partner));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the partner was newly added. Example: adding "B" to ["A","C"]
        /// gives ["A","B","C"] and returns true. An empty name, a null list or a name already
        /// present returns false.
        /// </summary>
        protected bool AddPartnerToHistory(string partner)
        {
            // Only null or empty names are rejected here. A whitespace-only name can be stored,
            // but FillPartnerHistory skips it later.
            if (string.IsNullOrEmpty(partner))
            {
                return false;
            }
            if (Section.Diary.PartnersHistoryList == null)
            {
                return false;
            }
            bool retval = (Section.Diary.PartnersHistoryList.Exists(i => i == partner) == false);
            if (retval)
            {
                Section.Diary.PartnersHistoryList.Add(partner);
                Section.Diary.PartnersHistoryList.Sort();
            }
            return retval;
        }



    }
}

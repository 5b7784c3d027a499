/*
 * Drives the form that creates or edits one labour entry in a daily log. On appearing it loads the
 * edited entry's values or defaults the hours. It then fetches lookups, fills the contractor and
 * profession suggestion lists, seeds the three autocomplete hints and registers validation rules.
 * Typing into the name or profession hint waits briefly and then queries the labour service, while
 * contractor suggestions are filtered locally. Saving makes sure the parent daily log has a labour
 * header, creates or updates the entry through the service, swaps the result into the header's
 * entry collection and refreshes the parent view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GalroVan.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.Services;
using System.Collections.ObjectModel;
using JalvaTro.Core.Properties;

namespace JalvaTro.Core.ViewModels
{
    public class LabourDetailViewModel : DetailBaseViewModel<LabourDailyLogViewModel, LabourEntry>, IMvxNotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the lookups, the name and profession history searches, and the create and
        /// update calls used when saving.
        /// </summary>
        ILabourService labourService;

        // hours
        double? _LabourDetailHours;

        // Auto Complete properies
        private LabourEntryLookupsModel labourEntryLookupsModel;

        //cache for autocomplete
        private string _currentTextHintLabourEntry;
        /// <summary>
        /// Each ErrorMsg property returns the validator text for its own field;
        /// ProcessValidationError raises change notices for all five so bound views read them
        /// again.
        /// </summary>
        public string LabourDetailNameErrorMsg { get { return PropertyIsValidText(() => LabourDetailName); } }
        public string LabourDetailProfessionErrorMsg { get { return PropertyIsValidText(() => LabourDetailProfession); } }
        public string LabourDetailContractorErrorMsg { get { return PropertyIsValidText(() => LabourDetailContractor); } }
        public string LabourDetailQuantityErrorMsg { get { return PropertyIsValidText(() => LabourDetailQuantity); } }
        public string LabourDetailHoursErrorMsg { get { return PropertyIsValidText(() => LabourDetailHours); } }
        /// <summary>
        /// The getter returns a constant false, whatever the section's field settings are.
        /// </summary>
        public bool NameVisible
        {
            get
            {
                        return false;
            }
        }

        //Auto complete CACHE
        public ObservableCollection<LabourEntryHistoryModel> AutoCompleteListLabourEntry;

        /// <summary>
        /// ContractorAutoCompleteList and AutoCompleteList2 are static, so every new instance
        /// replaces the collections that all instances share.
        /// </summary>
        public LabourDetailViewModel(IMvxNavigationService navigationService,
            ConnectivityService connectivityService,
            ILabourService labourService,
            IMvxLogProvider logProvider,
            StartAppState startAppState,
            IDeltaUserDialogService deltaUserDialogService,
            ISettings settings)
            : base(navigationService, connectivityService, logProvider, startAppState, deltaUserDialogService, settings)
        {
            MvxLogExtensions.Warn(_log, "LabourDetailViewModel.constructor");
            this.labourService = labourService;
            AutoCompleteListLabourEntry = new ObservableCollection<LabourEntryHistoryModel>();
            ContractorAutoCompleteList = new ObservableCollection<TextObject>();
            AutoCompleteList2 = new ObservableCollection<TextObject>();
        }

        public override void ViewAppearing()
        {
            MvxLogExtensions.Warn(_log, "LabourDetailViewModel.ViewAppearing");
            //If we're editing labour
            if (_Entry != null)
            {
                // Editing copies each stored value into the bound properties, including null
                // quantity or hours, so the form shows exactly what was saved.
                LabourDetailName = _Entry.Name;
                LabourDetailContractor = _Entry.Contractor;
                LabourDetailProfession = _Entry.Profession;
                LabourDetailQuantity = _Entry.Quantity;
                LabourDetailHours = _Entry.Hours;
            }
            else //if creating new labour
            {
                // A new entry takes its hours from the diary's daily hours, while quantity keeps
                // its field default of 1 and the text fields stay empty.
                LabourDetailHours = Section.Diary.HoursDaily; // default the hours
            }
        }

        /// <summary>
        /// This is async void, so the caller does not wait; the hint seeding and rule registration
        /// below run only after the lookup call has finished or failed.
        /// </summary>
        public async override void ViewAppeared()
        {
            // Clearing first keeps suggestions from an earlier showing out of this one.
            AutoCompleteListLabourEntry.Clear();
            ContractorAutoCompleteList.Clear();
            AutoCompleteList2.Clear();

            // A read-only form loads no lookups and no partner history, so its suggestion lists
            // stay empty.
            if (!ReadOnly)
            {
                //Fill autocompletes with data from cache
                try
                {
                    // The lookups are kept in a field so that clearing the name or profession hint
                    // can restore the full lists without another service call.
                    labourEntryLookupsModel = await labourService.GetLookupsAsync(Section);
                    FillAutoCompleteListProfessions(labourEntryLookupsModel.Professions);
                }
                catch (Exception e)
                {
                    // A failed lookup only shows a toast, and the form stays usable;
                    // labourEntryLookupsModel keeps whatever value it held before.
                    JalvaTroDebug.Toast(Resources.sync_GetHistoryError, e);
                }

                FillPartnerHistory(ContractorAutoCompleteList);
            }

            // Assigning the hints runs their setters, which search only when HistoryIsInitialized
            // is true and the text differs from the value they already hold.
            CurrentTextHintLabourEntry = LabourDetailName;
            CurrentTextHintContractor = LabourDetailContractor == null ? "" : LabourDetailContractor.ToString();
            CurrentTextHint2 = LabourDetailProfession;

            // form validation
            Validator.AddRule(
                nameof(LabourDetailName),
                () => RuleResult.Assert(!string.IsNullOrEmpty(LabourDetailName) || Section.Fields.Find(r => r.Name == "Name").Mode != SectionFieldMode.Required, "Name"));

            // Each field rule passes when its value is present or when the section's field of that
            // exact name is not Required, so the section's field modes decide which inputs are
            // mandatory.
            Validator.AddRule(
                nameof(LabourDetailProfession),
                () => RuleResult.Assert(!string.IsNullOrEmpty(LabourDetailProfession) || Section.Fields.Find(r => r.Name == "Profession").Mode != SectionFieldMode.Required, "Profession"));

            Validator.AddRule(
                nameof(LabourDetailContractor),
                () => RuleResult.Assert(!string.IsNullOrEmpty(LabourDetailContractor) || Section.Fields.Find(r => r.Name == "Contractor").Mode != SectionFieldMode.Required, "Contractor"));

            // For the nullable numbers, Equals(null) is true only when no value is set, so a
            // quantity or hours of 0 still counts as filled in.
            Validator.AddRule(
                nameof(LabourDetailQuantity),
                () => RuleResult.Assert(!LabourDetailQuantity.Equals(null) || Section.Fields.Find(r => r.Name == "Quantity").Mode != SectionFieldMode.Required, "Quantity"));

            Validator.AddRule(
                nameof(LabourDetailHours),
                () => RuleResult.Assert(!LabourDetailHours.Equals(null) || Section.Fields.Find(r => r.Name == "Hours").Mode != SectionFieldMode.Required, "Hours"));

            // This rule rejects a form that is fully blank: it passes as soon as any one of the
            // five fields has a value, so hours of 8 alone is enough.
            Validator.AddRule("All", () => RuleResult.Assert(
                            !string.IsNullOrEmpty(LabourDetailName) ||
                            !string.IsNullOrEmpty(LabourDetailProfession) ||
                            !string.IsNullOrEmpty(LabourDetailContractor) ||
                            !LabourDetailQuantity.Equals(null) ||
                            !LabourDetailHours.Equals(null),
                Resources.dailyLog_LeastOneFieldIsRequired));

            base.ViewAppeared();
        }

        /// <summary>
        /// Replaces the name suggestions with the given history items, in the same order and
        /// without removing duplicates.
        /// </summary>
        void FillAutoCompleteListLabourEntry(List<LabourEntryHistoryModel> history)
        {
            AutoCompleteListLabourEntry.Clear();
            foreach (LabourEntryHistoryModel entry in history)
            {
                AutoCompleteListLabourEntry.Add(entry);
            }
        }

        /// <summary>
        /// Keeps the first of each exact text and skips blank items, so ["Electrician", " ",
        /// "Electrician", "Plumber"] becomes Electrician, Plumber. The match is case-sensitive, so
        /// "plumber" and "Plumber" would both stay.
        /// </summary>
        void FillAutoCompleteListProfessions(List<string> professions)
        {
            AutoCompleteList2.Clear();
            foreach (var item in professions)
            {
                if (AutoCompleteList2.FirstOrDefault(i => i.Text == item) == null && !string.IsNullOrWhiteSpace(item))
                {
                    AutoCompleteList2.Add(new TextObject(item));
                }
            }
        }

        #region Direct Bindings

        string _LabourDetailName = "";
        public string LabourDetailName
        {
            get
            {
                return _LabourDetailName;
            }
            // Capitalises only when the stored name is empty and the new text is longer than one
            // character. "john" becomes "John", but a single typed "j" stays "j", and later
            // keystrokes are left alone because the stored name is no longer empty.
            set
            {
                //if lits currently empty, then only add the first letter as a Capital, tons of redraws happening for some reason 
                //when just using capital.
                if (value != null && (_LabourDetailName ?? "").Length == 0 && value.Length > 1)
                {
                    char[] chars = value.ToCharArray();
                    chars[0] = char.ToUpper(chars[0]);
                    value = new string(chars);
                }

                SetProperty(ref _LabourDetailName, value);
            }
        }

        string _LabourDetailProfession = "";
        public string LabourDetailProfession
        {
            get
            {
                return _LabourDetailProfession;
            }
            set
            {
                SetProperty(ref _LabourDetailProfession, value);
            }
        }

        string _LabourDetailContractor = "";
        public string LabourDetailContractor
        {
            get
            {
                return _LabourDetailContractor;
            }
            set
            {
                SetProperty(ref _LabourDetailContractor, value);
            }
        }

        
       /// <summary>
       /// A new entry starts with a quantity of 1; ViewAppearing overwrites it when an existing
       /// entry is edited.
       /// </summary>
       double? _LabourDetailQuantity = 1;
        public double? LabourDetailQuantity
        {
            get
            {
                return _LabourDetailQuantity;
            }
            set
            {
                SetProperty(ref _LabourDetailQuantity, value);
            }
        }

        public double? LabourDetailHours
        {
            get
            {
                return _LabourDetailHours;
            }
            set
            {
                SetProperty(ref _LabourDetailHours, value);
            }
        }
        #endregion

        protected async override Task<bool> SaveData()
        {

            // Read before any header is created below, so the refresh step can tell whether a
            // header existed when saving began.
            bool hasHeader = ParentDailyLogViewModel.LabourHeader != null;

            // if the parent view model doesn't have an entry already for this date, then create one before creating the labour entry
            if (ParentDailyLogViewModel.LabourHeader == null)
            {
                // CreateLabourHeader itself makes no service call; it only installs an empty
                // header on the parent.
                CreateLabourHeader();
            }
            else
            {
                if (ParentDailyLogViewModel.LabourHeader.LabourEntries == null)
                {
                    // Makes sure a collection exists for the Add calls that follow.
                    ParentDailyLogViewModel.LabourHeader.LabourEntries = new ObservableCollection<LabourEntry>();
                }
            }

            //if we're creating a new labour entry to save
            if (_Entry == null)
            {
                // The entry returned by the service, not the one built locally, is kept in _Entry
                // and added to the list.
                _Entry = await CreateLabourEntry();

                ParentDailyLogViewModel.LabourHeader.LabourEntries.Add(_Entry);
            }
            else//we're editing an existing entry
            {
                // then remove the one that currently exists before adding a new one - a bit of debt here
                // update the labour entry
                var updatedEntry = await UpdateLabourEntry(_Entry);
                // The removal must run before _Entry is replaced, because it looks up the instance
                // currently held in the list. The updated entry is then appended, so it moves to
                // the end of the collection.
                ParentDailyLogViewModel.LabourHeader.LabourEntries.Remove(_Entry);
                _Entry = updatedEntry;

                //add the updated labour entry to the parent viw model
                ParentDailyLogViewModel.LabourHeader.LabourEntries.Add(_Entry);

                // need to refresh the collection for the ui to think the value has changed
                ParentDailyLogViewModel.LabourHeader.LabourEntries = new ObservableCollection<LabourEntry>(ParentDailyLogViewModel.LabourHeader.LabourEntries);
            }

            // refresh the ui
            if (hasHeader)
            {
                // A header that already existed only needs its mapped list rebuilt. A newly
                // created header triggers a forced full refresh of the parent's data, with sync.
                ParentDailyLogViewModel.RefreshMappedEntryList();
            }
            else
            {
                await ParentDailyLogViewModel.RefreshDataRequestAsync(forceRefresh: true, skipSync: false);
            }

            // Reached only when the service calls and the refresh did not throw; any exception
            // above skips it and the return.
            AddPartnerToHistory(_Entry.Contractor);

            // The method has no failing return path; errors from the service calls surface as
            // exceptions.
            return true;
        }

        /// <summary>
        /// Builds an empty labour header for the daily log's current date and section, and installs
        /// it on the parent. Its Id comes from SectionDateToId.ToInt using the section id and the
        /// date.
        /// </summary>
        void CreateLabourHeader()
        {
            DateTime curDate = ParentDailyLogViewModel.JalvaTroState.Date;
            var n = new LabourHeader();
            n.Date = curDate;
            n.SectionId = Section.Id;
            int calcId = SectionDateToId.ToInt(n.SectionId, n.Date);
            n.Id = calcId;
            n.LabourEntries = new ObservableCollection<LabourEntry>();
            ParentDailyLogViewModel.LabourHeader = n;
        }

        /// <summary>
        /// Fills a new entry from the form, links it to the parent's header, sets IsAuthor,
        /// CanChange and a UTC creation time, then has the service create it for this section and
        /// date.
        /// </summary>
        async Task<LabourEntry> CreateLabourEntry()
        {
            LabourEntry n = new LabourEntry();

            FieldsToEntry(n);

            //assign it a header equal to the current entry of the daily log (if there is no header, then its been created in the step above)
            n.Header = ParentDailyLogViewModel.LabourHeader;
            n.LabourHeaderId = ParentDailyLogViewModel.LabourHeader.Id;
            n.IsAuthor = true;
            n.CanChange = true;
            n.CreatedAt = DateTime.UtcNow;

            n = await labourService.CreateEntryAsync(this.Section, ParentDailyLogViewModel.JalvaTroState.Date, n);

            return n;
        }

        /// <summary>
        /// The form values are written into the passed instance before the service update, so the
        /// object still in the parent's list already holds the new values before it is swapped out.
        /// </summary>
        async Task<LabourEntry> UpdateLabourEntry(LabourEntry entry)
        {
            FieldsToEntry(entry);

            entry = await labourService.UpdateEntryAsync(this.Section, ParentDailyLogViewModel.JalvaTroState.Date, entry);

            return entry;
        }

        /// <summary>
        /// Reads the backing fields directly rather than the getters, and links the entry again to
        /// the parent's current header id.
        /// </summary>
        void FieldsToEntry(LabourEntry entry)
        {
            entry.Name = _LabourDetailName;
            entry.Profession = _LabourDetailProfession;
            entry.Contractor = _LabourDetailContractor;
            entry.LabourHeaderId = ParentDailyLogViewModel.LabourHeader.Id;
            entry.Hours = _LabourDetailHours;
            entry.Quantity = _LabourDetailQuantity;
        }

        /// <summary>
        /// Copies only the text fields of the chosen history item, leaving quantity and hours as
        /// they are. Each value goes through its property setter, so the name may be capitalised if
        /// the form name was empty.
        /// </summary>
        void OnSelectEntry(LabourEntryHistoryModel entry)
        {
            LabourDetailName = entry.Name;
            LabourDetailContractor = entry.Contractor;
            LabourDetailProfession = entry.Profession;
        }

        #region Autocomplete

        LabourEntryHistoryModel _SelectedObjectLabourEntry;
        public LabourEntryHistoryModel SelectedObjectName
        {
            get { return _SelectedObjectLabourEntry; }
            // Setting a selection first notifies bindings and then fills the form from the chosen
            // item.
            protected set
            {
                _SelectedObjectLabourEntry = value;
                RaisePropertyChanged(() => SelectedObjectName);
                OnSelectEntry(_SelectedObjectLabourEntry);
            }
        }

        public string CurrentTextHintLabourEntry
        {
            get { return _currentTextHintLabourEntry; }

            // Nothing happens until HistoryIsInitialized is true, or when the text is unchanged.
            // Blank text restores the full history from the cached lookups; any other text starts
            // a background search.
            set
            {
                if (HistoryIsInitialized && _currentTextHintLabourEntry != value)
                {
                    _currentTextHintLabourEntry = value;
                    try
                    {
                        if (string.IsNullOrWhiteSpace(_currentTextHintLabourEntry))
                        {
                            FillAutoCompleteListLabourEntry(labourEntryLookupsModel?.History);
                            FilterEntryAutoComplete();
                        }
                        //if there's some entry text, then get the labour items for display in the autocomplete box
                        else if (!string.IsNullOrWhiteSpace(_currentTextHintLabourEntry))
                        {
                            // The task remembers the text, waits GlobalSettings.HintDelayGlobal,
                            // and queries only if the text is still the same. It checks again
                            // after the query so that a slower, older search cannot overwrite
                            // newer results; typing "Jo" and then "Joh" within the delay drops the
                            // "Jo" search.
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    string searchText = _currentTextHintLabourEntry;

                                    await Task.Delay(GlobalSettings.HintDelayGlobal);

                                    //Don't display outdated results
                                    if (searchText == _currentTextHintLabourEntry)
                                    {
                                        var results = await labourService.GetEntryHistoryCacheAsync(Section, _currentTextHintLabourEntry);
                                        if (searchText == _currentTextHintLabourEntry)
                                        {
                                            FillAutoCompleteListLabourEntry(results);
                                            FilterEntryAutoComplete();
                                        }
                                    }
                                }
                                catch
                                {
                                    // Errors inside the background task are caught here, because
                                    // the outer catch only covers starting the task.
                                    deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                                }
                            });
                        }
                    }
                    catch (Exception)
                    {

                        //Toast for connectivity ex. If not connected, get recent item.
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }

                }
            }
        }

        /// <summary>
        /// Publishes a copy of the history list when there is search text and an empty list
        /// otherwise. Clearing the hint therefore hides the suggestions even though the history
        /// list was just refilled.
        /// </summary>
        private void FilterEntryAutoComplete()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHintLabourEntry))
            {
                AutoCompleteSuggestionsLabourEntry = AutoCompleteListLabourEntry.ToList();
            }
            else
            {
                SetSuggestionsEmptyLabourEntry();
            }

            RaisePropertyChanged(() => AutoCompleteSuggestionsLabourEntry);
        }

        protected void SetSuggestionsEmptyLabourEntry()
        {
            AutoCompleteSuggestionsLabourEntry = new List<LabourEntryHistoryModel>();
        }

        protected List<LabourEntryHistoryModel> _autoCompleteSuggestionsLabourEntry = new List<LabourEntryHistoryModel>();

        /// <summary>
        /// The getter replaces a null list with an empty one, so bindings never receive null.
        /// </summary>
        public List<LabourEntryHistoryModel> AutoCompleteSuggestionsLabourEntry
        {
            get
            {
                if (_autoCompleteSuggestionsLabourEntry == null)
                {
                    _autoCompleteSuggestionsLabourEntry = new List<LabourEntryHistoryModel>();

                }

                return _autoCompleteSuggestionsLabourEntry;
            }
            set
            {
               
                _autoCompleteSuggestionsLabourEntry = value;
                RaisePropertyChanged(() => AutoCompleteSuggestionsLabourEntry);
            }
        }
        #endregion

        #region
        /// <summary>
        /// This static contractor suggestion source is shared by all instances and is handed to
        /// FillPartnerHistory in ViewAppeared.
        /// </summary>
        static ObservableCollection<TextObject> ContractorAutoCompleteList;

        object _SelectedObject;
        public object SelectedObject
        {
            get { return _SelectedObject; }
            // Choosing a contractor suggestion writes its text into the contractor field.
            private set
            {
                _SelectedObject = value;

                LabourDetailContractor = value.ToString();
                RaisePropertyChanged("SelectedObjectEntry");
            }
        }

        string _currentTextHintContractor;

        public string CurrentTextHintContractor
        {
            get { return _currentTextHintContractor; }
            set
            {
                MvxLogExtensions.Warn(_log, "Partial Text Value Sent {0}", value);
                // Contractor suggestions are matched locally by a case-insensitive prefix: both
                // sides are upper-cased, so the hint "ab" matches "ABC Builders".
                if (HistoryIsInitialized && _currentTextHintContractor != value)
                {
                    _currentTextHintContractor = value;
                    if (!string.IsNullOrEmpty(_currentTextHintContractor))
                    {
                        // Clearing at once removes old matches while the new list is still
                        // pending.
                        SetSuggestionsEmpty();
                        // The query is deferred, so Count and the ToList inside the task each
                        // evaluate it again using the hint value current at that moment.
                        var list = ContractorAutoCompleteList.Where(i => (i.Text ?? "").ToUpper().StartsWith(_currentTextHintContractor.ToUpper()));
                        if (list.Count() > 0)
                        {
                            // Matches are published from a task after 5 ms, and an empty list
                            // after 50 ms, so the setter returns without waiting.
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(5);
                                AutoCompleteSuggestions = list.ToList();
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                await Task.Delay(50);
                                SetSuggestionsEmpty();
                            });
                        }
                    }
                    else
                    {
                        SetSuggestionsEmpty();
                    }
                }
            }
        }

        private void SetSuggestionsEmpty()
        {
            AutoCompleteSuggestions = new List<TextObject>();
        }

        private List<TextObject> _autoCompleteSuggestions = new List<TextObject>();
        public List<TextObject> AutoCompleteSuggestions
        {
            get
            {
                if (_autoCompleteSuggestions == null)
                {
                    _autoCompleteSuggestions = new List<TextObject>();

                }

                return _autoCompleteSuggestions;
            }
            set
            {

                _autoCompleteSuggestions = value;
                RaisePropertyChanged(() => AutoCompleteSuggestions);
            }
        }

        #endregion

        /// <summary>
        /// This static profession suggestion source is shared by all instances and is rebuilt by
        /// FillAutoCompleteListProfessions.
        /// </summary>
        static ObservableCollection<TextObject> AutoCompleteList2;

        object _SelectedObject2;
        public object SelectedObject2
        {
            get { return _SelectedObject2; }
            // Choosing a profession suggestion writes its text into the profession field.
            private set
            {
                _SelectedObject2 = value;

                LabourDetailProfession = value.ToString();
                RaisePropertyChanged(() => SelectedObject2);
            }
        }

        string _currentTextHint2;

        public string CurrentTextHint2
        {
            get { return _currentTextHint2; }
            set
            {
                MvxLogExtensions.Warn(_log, "Partial Text Value Sent value=", value);
                // Uses the same wait-and-recheck pattern as the name hint, but searches
                // professions through GetLabourEntryProfessionAsync; blank text restores the
                // cached profession lookups.
                if (HistoryIsInitialized && _currentTextHint2 != value)
                {
                    _currentTextHint2 = value;
                    try
                    {
                        if (string.IsNullOrWhiteSpace(_currentTextHint2))
                        {
                            FillAutoCompleteListProfessions(labourEntryLookupsModel.Professions);
                            FilterAutoComplete2();
                        }

                        else if (!string.IsNullOrWhiteSpace(_currentTextHint2))
                        {

                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    string searchText = _currentTextHint2;

                                    await Task.Delay(GlobalSettings.HintDelayGlobal);

                                    //Don't display outdated results
                                    if (searchText == _currentTextHint2)
                                    {
                                        var results = await labourService.GetLabourEntryProfessionAsync(
                                            Section,
                                            _currentTextHint2);
                                        if (searchText == _currentTextHint2)
                                        {
                                            FillAutoCompleteListProfessions(results);
                                            FilterAutoComplete2();
                                        }
                                    }
                                }
                                catch
                                {
                                    deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                                }
                            });

                        }
                    }
                    catch (Exception)
                    {
                        //Toast for connectivity ex. If not connected, get recent item.
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
        }

        /// <summary>
        /// Does for professions what FilterEntryAutoComplete does for names: a copy of the list
        /// when there is text, an empty list when the hint is blank.
        /// </summary>
        private void FilterAutoComplete2()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHint2))
            {
                AutoCompleteSuggestions2 = AutoCompleteList2.ToList();
            }
            else
            {
                SetSuggestionsEmpty2();
            }

            RaisePropertyChanged(() => AutoCompleteSuggestions2);
        }

        private void SetSuggestionsEmpty2()
        {
            AutoCompleteSuggestions2 = new List<TextObject>();
        }

        private List<TextObject> _autoCompleteSuggestions2 = new List<TextObject>();
        public List<TextObject> AutoCompleteSuggestions2
        {
            get
            {
                if (_autoCompleteSuggestions2 == null)
                {
                    _autoCompleteSuggestions2 = new List<TextObject>();

                }

                return _autoCompleteSuggestions2;
            }
            set
            {

                _autoCompleteSuggestions2 = value;
                RaisePropertyChanged(() => AutoCompleteSuggestions2);
            }
        }

        /// <summary>
        /// Raising each message property makes bound views fetch the current error text from
        /// PropertyIsValidText.
        /// </summary>
        protected override void ProcessValidationError()
        {
            RaisePropertyChanged(() => LabourDetailNameErrorMsg);
            RaisePropertyChanged(() => LabourDetailProfessionErrorMsg);
            RaisePropertyChanged(() => LabourDetailContractorErrorMsg);
            RaisePropertyChanged(() => LabourDetailQuantityErrorMsg);
            RaisePropertyChanged(() => LabourDetailHoursErrorMsg);
        }
    }
}

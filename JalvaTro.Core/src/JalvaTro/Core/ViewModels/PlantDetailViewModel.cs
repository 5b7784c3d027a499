/*
 * Backs the add and edit screen for one plant entry of a daily log. It holds the name, crew,
 * contractor, quantity and hours being edited, offers autocomplete suggestions for the three text
 * fields, checks them against the section's field settings and saves through the plant service.
 * ViewAppearing either copies an existing entry into the fields or seeds hours from the diary.
 * ViewAppeared then loads lookups, primes the three hint properties and registers the validation
 * rules. Name and crew suggestions come from the plant service after a debounce delay, while
 * contractor suggestions are filtered locally from a list filled from partner history. SaveData
 * makes sure the parent log has a plant header, creates or updates the entry, swaps it into the
 * header's collection and refreshes the parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using GalroVan.Data;
using JalvaTro.Core.Services;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Plugin.Settings.Abstractions;
using SQLiteNetExtensionsAsync.Extensions;

namespace JalvaTro.Core.ViewModels
{

    /// <summary>
    /// Members used here but not declared here, such as _Entry, Section, ReadOnly, Validator,
    /// HistoryIsInitialized and ParentDailyLogViewModel, come from the base class.
    /// </summary>
    public class PlantDetailViewModel : DetailBaseViewModel<PlantDailyLogViewModel, PlantEntry>, INotifyPropertyChanged
    {

        public PlantDetailViewModel(IMvxNavigationService navigationService, ConnectivityService connectivityService, IPlantService plantService, IMvxLogProvider logProvider, StartAppState startAppState, IDeltaUserDialogService deltaUserDialogService, ISettings settings) :
        base(navigationService, connectivityService, logProvider, startAppState, deltaUserDialogService, settings)
        {
            this.plantService = plantService;
            // The name list belongs to this instance, but the contractor and crew lists are static
            // fields, so constructing any instance replaces the lists that every instance sees.
            AutoCompleteListPlantEntry = new ObservableCollection<PlantEntryHistoryModel>();
            ContractorAutoCompleteList = new ObservableCollection<TextObject>();
            AutoCompleteList2 = new ObservableCollection<TextObject>();
        }

        #region Properties
        /// <summary>
        /// Each error message property asks the base for the current validation text of its field;
        /// ProcessValidationError raises their change notifications so bindings read them again.
        /// </summary>
        public string PlantDetailNameErrorMsg
        {
            get => PropertyIsValidText(() => PlantDetailName);
        }

        public string PlantDetailCrewErrorMsg
        {
            get => PropertyIsValidText(() => PlantDetailCrew);
        }

        public string PlantDetailContractorErrorMsg
        {
            get => PropertyIsValidText(() => PlantDetailContractor);
        }

        public string PlantDetailQuantityErrorMsg
        {
            get => PropertyIsValidText(() => PlantDetailQuantity);
        }

        public string PlantDetailHoursErrorMsg
        {
            get => PropertyIsValidText(() => PlantDetailHours);
        }

        public bool NameVisible
        {
            get => false;
        }

        private string plantDetailName = "";
        private string plantDetailCrew = "";
        private string plantDetailContractor = "";
        /// <summary>
        /// A new entry starts with quantity 1 and no hours; for new entries ViewAppearing then sets
        /// hours from the diary's daily hours.
        /// </summary>
        private double? plantDetailQuantity = 1;
        private double? plantDetailHours = null;
        IPlantService plantService;

        /// <summary>
        /// Filled by ViewAppeared from the plant service. It stays null while read-only or if that
        /// call fails, and the hint setters read its History and Crews.
        /// </summary>
        PlantEntryLookupsModel plantEntryLookupsModel = null;
        /// <summary>
        /// Holds the name history rows last fetched; FilterEntryAutoComplete copies it into
        /// AutoCompleteSuggestionsPlantEntry for binding.
        /// </summary>
        public ObservableCollection<PlantEntryHistoryModel> AutoCompleteListPlantEntry;

        public string PlantDetailName
        {
            get { return plantDetailName; }
            // Capitalises only when a whole value of two or more characters lands on an empty
            // name, e.g. "crane" from a history pick becomes "Crane". Typing one character at a
            // time never triggers it, because the first set has length 1 and later sets find a
            // non-empty name. Length is read on the stored name and, when that is empty, on the
            // new value, so neither may be null at that point.
            set
            {
                // Capitalize First text
                if(plantDetailName.Length == 0 && value.Length>1)
                    value = Char.ToUpper(value[0]) + value.Substring(1); 
                SetProperty(ref plantDetailName, value); 
            }
        }

        public string PlantDetailCrew
        {
            get { return plantDetailCrew; }
            set { SetProperty(ref plantDetailCrew, value); }
        }

        public string PlantDetailContractor
        {
            get { return plantDetailContractor; }
            set { SetProperty(ref plantDetailContractor, value); }
        }

        public double? PlantDetailQuantity
        {
            get { return plantDetailQuantity; }
            set { SetProperty(ref plantDetailQuantity, value); }
        }

        public double? PlantDetailHours
        {
            get { return plantDetailHours; }
            set { SetProperty(ref plantDetailHours, value); }
        }
        #endregion

        #region AutoCorrect


        #region NamePlantEntry

        protected List<PlantEntryHistoryModel> _autoCompleteSuggestionsPlantEntry = new List<PlantEntryHistoryModel>();

        private PlantEntryHistoryModel _SelectedObjectPlantEntry;

        private string _currentTextHintPlantEntry;

        /// <summary>
        /// Refills the existing collection instead of replacing it, so views bound to it keep their
        /// reference. A null history makes the foreach throw after the list has already been
        /// cleared.
        /// </summary>
        private void FillAutoCompleteListPlantEntry(List<PlantEntryHistoryModel> history)
        {
            AutoCompleteListPlantEntry.Clear();

            foreach (var h in history)
            {
                AutoCompleteListPlantEntry.Add(h);
            }
        }

        /// <summary>
        /// Copies a chosen history row into all three text fields, so entry must not be null.
        /// </summary>
        private void OnSelectEntry(PlantEntryHistoryModel entry)
        {
            PlantDetailName = entry.Name;
            PlantDetailContractor = entry.Contractor;
            PlantDetailCrew = entry.Crew;
        }

        public PlantEntryHistoryModel SelectedObjectName
        {
            // The selection's change is raised before the copy, so its listeners fire ahead of the
            // three field notifications.
            protected set
            {
                _SelectedObjectPlantEntry = value;
                RaisePropertyChanged(nameof(SelectedObjectName));
                OnSelectEntry(_SelectedObjectPlantEntry);
            }
            get
            {
                return _SelectedObjectPlantEntry;
            }
        }
     
        public string CurrentTextHintPlantEntry
        {
            get => _currentTextHintPlantEntry;
            // Does nothing until the base reports history as initialised, or when the text is
            // unchanged. A blank hint resets the list to the full lookup history, which
            // FilterEntryAutoComplete then turns into an empty suggestion list; a non-blank hint
            // starts a debounced service lookup.
            set
            {

                if (HistoryIsInitialized && _currentTextHintPlantEntry != value)
                {
                    try
                    {
                        _currentTextHintPlantEntry = value;
                        if (string.IsNullOrWhiteSpace(_currentTextHintPlantEntry))
                        {
                            FillAutoCompleteListPlantEntry(plantEntryLookupsModel?.History);
                            FilterEntryAutoComplete();
                        }
                        else
                        {
                            // Debounce: the task captures the hint, waits HintDelayGlobal and
                            // queries only if the hint is still the same. It checks again after
                            // the query, so an older, slower result never overwrites a newer one.
                            // Example: typing "ex" then "exc" within the delay makes the "ex" task
                            // stop at its first check.
                            new Task(async () => 
                            {
                                try
                                {
                                    var searchText = _currentTextHintPlantEntry;
                                    await Task.Delay(GlobalSettings.HintDelayGlobal);
                                    if (searchText == _currentTextHintPlantEntry)
                                    {
                                       var list = await plantService.GetEntryHistoryCacheAsync(Section, _currentTextHintPlantEntry);
                                        if (searchText == _currentTextHintPlantEntry)
                                        {
                                            FillAutoCompleteListPlantEntry(list);
                                            FilterEntryAutoComplete();
                                        }
                                    }
                                }
                                catch
                                {
                                    // The lambda binds to an async void Action, so exceptions
                                    // after its first await cannot reach the outer catch; this
                                    // catch reports them with the same toast.
                                    deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                                }
                            }).Start();
                        }
                    }
                    catch (Exception)
                    {
                        // Catches synchronous failures, such as the null history that reaches
                        // FillAutoCompleteListPlantEntry when the hint is cleared before lookups
                        // have loaded.
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the fetched list only while there is a hint, so clearing the box hides all
        /// suggestions.
        /// </summary>
        private void FilterEntryAutoComplete()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHintPlantEntry))
                AutoCompleteSuggestionsPlantEntry = AutoCompleteListPlantEntry.ToList();
            else
                SetSuggestionsEmptyPlantEntry();

            RaisePropertyChanged(nameof(AutoCompleteSuggestionsPlantEntry));
        }

        protected void SetSuggestionsEmptyPlantEntry()
        {
            AutoCompleteSuggestionsPlantEntry = new List<PlantEntryHistoryModel>();
        }

        /// <summary>
        /// The getter swaps a null for an empty list, so bindings never receive null, even after a
        /// null assignment.
        /// </summary>
        public List<PlantEntryHistoryModel> AutoCompleteSuggestionsPlantEntry
        {
            get
            {
                if (_autoCompleteSuggestionsPlantEntry == null)
                    _autoCompleteSuggestionsPlantEntry = new List<PlantEntryHistoryModel>();

                return _autoCompleteSuggestionsPlantEntry;
            }
            set
            {
                _autoCompleteSuggestionsPlantEntry = value;
                RaisePropertyChanged(nameof(AutoCompleteSuggestionsPlantEntry));
            }
        }
        #endregion

        #region Partner

        /// <summary>
        /// Static and shared by every instance. ViewAppeared clears it and fills it from partner
        /// history, and the contractor hint filters it locally without calling the service.
        /// </summary>
        private static ObservableCollection<TextObject> ContractorAutoCompleteList;

        private object _SelectedObject;

        private string _currentTextHintContractor;

        public object SelectedObject
        {
            private set
            {
                _SelectedObject = value;
                // The contractor text is the selected object's ToString, so value must not be
                // null.
                PlantDetailContractor = value.ToString();
                RaisePropertyChanged("SelectedObjectEntry");
            }
            get
            {
                return _SelectedObject;
            }
        }
      

        public string CurrentTextHintContractor
        {
            get => _currentTextHintContractor;
            set
            {
                MvxLogExtensions.Warn(_log, "Partial Text Value Sent {0}", new object[]
                {
                    value
                });

                if (HistoryIsInitialized && _currentTextHintContractor != value)
                {
                    _currentTextHintContractor = value;

                    if (!string.IsNullOrEmpty(_currentTextHintContractor))
                    {
                        // Clears suggestions at once, so old matches disappear while new ones are
                        // pending.
                        SetSuggestionsEmpty();
                        // Case-insensitive prefix match with null texts treated as empty, e.g.
                        // hint "ca" matches "Cat Hire" but not "Bobcat". The query is deferred:
                        // Count() runs it once, and ToList inside the task runs it again against
                        // the list and hint as they are after the delay.
                        var list = from i in ContractorAutoCompleteList where (i.Text ?? "").ToUpper().StartsWith(_currentTextHintContractor.ToUpper()) select i;
                        if (list.Count() > 0)
                        {
                            new Task(async () =>
                            {
                                await Task.Delay(5);
                                AutoCompleteSuggestions = list.ToList();
                            }).Start();
                        }
                        else
                        {
                            new Task(async () =>
                            {
                                // With no match, suggestions are cleared again after 50 ms.
                                await Task.Delay(50);
                                SetSuggestionsEmpty();
                            }).Start();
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
                    _autoCompleteSuggestions = new List<TextObject>();

                return _autoCompleteSuggestions;
            }
            set
            {
                _autoCompleteSuggestions = value;
                RaisePropertyChanged(nameof(AutoCompleteSuggestions));
            }
        }
        #endregion

        #region Crew



        /// <summary>
        /// Static like the contractor list; it holds de-duplicated crew names from the lookups or
        /// from the last crew search.
        /// </summary>
        private static ObservableCollection<TextObject> AutoCompleteList2;

        private object _SelectedObject2;

        private string _currentTextHint2;

        private List<TextObject> _autoCompleteSuggestions2 = new List<TextObject>();

        public object SelectedObject2
        {
            private set
            {
                _SelectedObject2 = value;
                // The crew text is the selected object's ToString, so value must not be null.
                PlantDetailCrew = value.ToString();
                RaisePropertyChanged(nameof(SelectedObject2));
            }
            get
            {
                return _SelectedObject2;
            }
        }

        public string CurrentTextHint2
        {
            get => _currentTextHint2;
            set
            {
                _log.Debug("Partial Text Value Sent {0}", new object[] { value });

                if (HistoryIsInitialized && _currentTextHint2 != value)
                {
                    _currentTextHint2 = value;

                    try
                    {
                        if (string.IsNullOrWhiteSpace(_currentTextHint2))
                        {
                            // Reads Crews without a null check, so if lookups never loaded, the
                            // resulting exception is caught below and shown as the history error
                            // toast.
                            FillAutoCompleteListCrews(plantEntryLookupsModel.Crews);
                            FilterAutoComplete2();
                        }
                        else
                        {
                            // Same debounce as the name hint: results are used only if the hint is
                            // unchanged both before and after GetPlantEntryCrewsAsync.
                            new Task(async () =>
                            {
                                try
                                {
                                    string searchText = _currentTextHint2;
                                    await Task.Delay(GlobalSettings.HintDelayGlobal);
                                    if (searchText == _currentTextHint2)
                                    {
                                        var list = await plantService.GetPlantEntryCrewsAsync(Section, _currentTextHint2);
                                        if (searchText == _currentTextHint2)
                                        {
                                            FillAutoCompleteListCrews(list);
                                            FilterAutoComplete2();
                                        }
                                    }
                                }
                                catch
                                {
                                    deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                                }
                            }).Start();
                        }
                    }
                    catch (Exception)
                    {
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the crew list in place, skipping blank strings and exact duplicates, e.g. ["A",
        /// "A", " ", "B"] gives A and B. A null crews list throws after the clear.
        /// </summary>
        private void FillAutoCompleteListCrews(List<string> crews)
        {
            AutoCompleteList2.Clear();

            foreach (var history in crews)
            {
                var autoCompleteList2 = from i in AutoCompleteList2 where i.Text == history select i;
                if (autoCompleteList2.FirstOrDefault() == null && !string.IsNullOrWhiteSpace(history))
                    AutoCompleteList2.Add(new TextObject(history));

            }
        }


        /// <summary>
        /// The list already holds the service's matches for the hint, so a non-blank hint shows all
        /// of it and a blank hint shows none.
        /// </summary>
        private void FilterAutoComplete2()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHint2))
                AutoCompleteSuggestions2 = AutoCompleteList2.ToList();
            else
                SetSuggestionsEmpty2();

            RaisePropertyChanged(nameof(AutoCompleteSuggestions2));
        }

        private void SetSuggestionsEmpty2()
        {
            AutoCompleteSuggestions2 = new List<TextObject>();
        }

        public List<TextObject> AutoCompleteSuggestions2
        {
            get
            {
                if (_autoCompleteSuggestions2 == null)
                    _autoCompleteSuggestions2 = new List<TextObject>();

                return _autoCompleteSuggestions2;
            }
            set
            {
                _autoCompleteSuggestions2 = value;
                RaisePropertyChanged(nameof(AutoCompleteSuggestions2));
            }
        }

        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Runs before ViewAppeared. An existing entry is copied into the fields, with the name
        /// going through its capitalising setter, while a new entry keeps quantity 1 and takes the
        /// diary's daily hours.
        /// </summary>
        public override void ViewAppearing()
        {
            if (_Entry != null)
            {
                PlantDetailName = _Entry.Name;
                PlantDetailContractor = _Entry.Contractor;
                PlantDetailCrew = _Entry.Crew;
                
                PlantDetailQuantity = _Entry.Quantity;
                PlantDetailHours = _Entry.Hours;
            }
            else
            {
                PlantDetailHours = Section.Diary.HoursDaily;
            }
        }

        /// <summary>
        /// An async void override, so the caller does not wait for lookups. The lists are cleared
        /// first so suggestions from an earlier entry do not carry over, and lookups and partner
        /// history load only when the entry is editable.
        /// </summary>
        public async override void ViewAppeared()
        {
            AutoCompleteListPlantEntry.Clear();
            ContractorAutoCompleteList.Clear();
            AutoCompleteList2.Clear();

            if (!ReadOnly)
            {
                try
                {

                    plantEntryLookupsModel = await plantService.GetLookupsAsync(Section);

                    FillAutoCompleteListCrews(plantEntryLookupsModel.Crews);
                }
                catch (Exception e)
                {
                    // A failed lookup leaves plantEntryLookupsModel unchanged, and partner history
                    // is still loaded afterwards.
                    JalvaTroDebug.Toast(Resources.ResourceManager.GetString("sync_GetHistoryError"), e);
                }

                FillPartnerHistory(ContractorAutoCompleteList);
            }

            // Assigning the hints after loading pushes the current field values through the hint
            // setters, so suggestions match what is already in the fields; the setters do nothing
            // until HistoryIsInitialized is true. A null contractor is passed as an empty string.
            CurrentTextHintPlantEntry = PlantDetailName;
            CurrentTextHintContractor = PlantDetailContractor == null ? "" : PlantDetailContractor.ToString();
            CurrentTextHint2 = PlantDetailCrew;

            // Each field rule passes when its value is present, or when the section does not mark
            // that field Required; because of the short-circuit, Find runs only when the value is
            // empty.
            Validator.AddRule("PlantDetailName", () =>
            RuleResult.Assert(!string.IsNullOrEmpty(PlantDetailName) || Section.Fields.Find(r => r.Name == "Name").Mode != SectionFieldMode.Required, "Name"));
            Validator.AddRule("PlantDetailCrew", () =>
            RuleResult.Assert(!string.IsNullOrEmpty(PlantDetailCrew) || Section.Fields.Find(r => r.Name == "Crew").Mode != SectionFieldMode.Required, "Crew"));
            Validator.AddRule("PlantDetailContractor", () =>
            RuleResult.Assert(!string.IsNullOrEmpty(PlantDetailContractor) || Section.Fields.Find(r => r.Name == "Contractor").Mode != SectionFieldMode.Required, "Contractor"));
            Validator.AddRule("PlantDetailQuantity", () =>
            RuleResult.Assert(!PlantDetailQuantity.Equals(null) || Section.Fields.Find(r => r.Name == "Quantity").Mode != SectionFieldMode.Required, "Quantity"));

            Validator.AddRule("PlantDetailHours", () =>
            RuleResult.Assert(!PlantDetailHours.Equals(null) || Section.Fields.Find(r => r.Name == "Hours").Mode != SectionFieldMode.Required, "Hours"));

            // Cross-field rule: when name, crew and contractor are empty and quantity is null,
            // hours must be set; otherwise it passes. Example: blank texts, quantity cleared and
            // hours 8 passes, but with hours also null it fails with the at-least-one-field
            // message. Since quantity starts at 1, it can only fail once quantity has been
            // cleared.
            Validator.AddRule("All", () =>
            RuleResult.Assert(string.IsNullOrEmpty(PlantDetailName) && string.IsNullOrEmpty(PlantDetailCrew) && string.IsNullOrEmpty(PlantDetailContractor) && PlantDetailQuantity.Equals(null) ? !PlantDetailHours.Equals(null) : true, Resources.ResourceManager.GetString("dailyLog_LeastOneFieldIsRequired")));

            base.ViewAppeared();
        }
        

        /// <summary>
        /// Copies the backing fields rather than the properties, so no notifications fire. It needs
        /// ParentDailyLogViewModel.PlantHeader to be set, which SaveData ensures before any create
        /// or update.
        /// </summary>
        private void FieldsToEntry(PlantEntry entry)
        {
            entry.Name = plantDetailName;
            entry.Crew = plantDetailCrew;
            entry.Contractor = plantDetailContractor;
            entry.PlantHeaderId = ParentDailyLogViewModel.PlantHeader.Id;
            entry.Hours = plantDetailHours;
            entry.Quantity = plantDetailQuantity;
        }

        protected async override Task<bool> SaveData()
        {
            // hasHeader is read before any header is created, so it records whether the log
            // already had plant data and selects the refresh path at the end.
            var hasHeader = ParentDailyLogViewModel.PlantHeader != null;
            if (ParentDailyLogViewModel.PlantHeader == null)
            {
                CreatePlantHeader();
            }
            else if (ParentDailyLogViewModel.PlantHeader.PlantEntries==null)
            {
                ParentDailyLogViewModel.PlantHeader.PlantEntries = new ObservableCollection<PlantEntry>();
            }

            // Service failures are not caught here; they leave SaveData before the refresh and
            // history steps run.
            if (_Entry == null)
            {
                
                _Entry = await CreatePlantEntry();
                ParentDailyLogViewModel.PlantHeader.PlantEntries.Add(_Entry);

            }
            else
            {
                // Once the service has returned the entry, the old one is removed and the returned
                // one added, because the returned object may differ from the one in the collection.
                // The collection is then replaced so that bindings to PlantEntries see a new instance.
                var updatedEntry = await UpdatePlantEntry(_Entry);
                ParentDailyLogViewModel.PlantHeader.PlantEntries.Remove(_Entry);
                _Entry = updatedEntry;
                ParentDailyLogViewModel.PlantHeader.PlantEntries.Add(_Entry);
                ParentDailyLogViewModel.PlantHeader.PlantEntries = new ObservableCollection<PlantEntry>(ParentDailyLogViewModel.PlantHeader.PlantEntries);
            }
            // With a newly created header the parent runs a full data refresh; with an existing
            // one it only remaps its entry list.
            if (hasHeader)
            {
                ParentDailyLogViewModel.RefreshMappedEntryList();
            }
            else
            {
                await ParentDailyLogViewModel.RefreshDataRequestAsync(true);
            }

            // Adds the saved contractor to partner history through the base class.
            AddPartnerToHistory(_Entry.Contractor);

            return true;
        }

        /// <summary>
        /// The header id is computed from the section id and the log date by SectionDateToId.ToInt,
        /// not assigned by the service.
        /// </summary>
        private void CreatePlantHeader()
        {
            ParentDailyLogViewModel.PlantHeader = new PlantHeader()
            {
                Date = ParentDailyLogViewModel.JalvaTroState.Date,
                SectionId = Section.Id,
                Id = SectionDateToId.ToInt(Section.Id, ParentDailyLogViewModel.JalvaTroState.Date),
                PlantEntries = new ObservableCollection<PlantEntry>()
            };

        }

        /// <summary>
        /// Builds the entry locally, marks the current user as author, allows edits and stamps the
        /// UTC creation time. It then returns the object the service hands back, not the local one.
        /// </summary>
        private async Task<PlantEntry> CreatePlantEntry()
        {
            var entry = new PlantEntry();
            FieldsToEntry(entry);
            entry.Header = ParentDailyLogViewModel.PlantHeader;
            entry.PlantHeaderId = ParentDailyLogViewModel.PlantHeader.Id;
            entry.IsAuthor = true;
            entry.CanChange = true;
            entry.CreatedAt = DateTime.UtcNow;

            entry = await plantService.CreateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, entry);
            return entry;
        }

        /// <summary>
        /// Writes the edited fields into the passed entry before the call, so that object already
        /// holds the new values even if the service call fails.
        /// </summary>
        private async Task<PlantEntry> UpdatePlantEntry(PlantEntry entry)
        {
            FieldsToEntry(entry);
            entry = await plantService.UpdateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, entry);
            return entry;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Notifies all five error message properties, so the view reads each field's current
        /// validation text again.
        /// </summary>
        protected override void ProcessValidationError()
        {
            RaisePropertyChanged(nameof(PlantDetailNameErrorMsg));
            RaisePropertyChanged(nameof(PlantDetailCrewErrorMsg));
            RaisePropertyChanged(nameof(PlantDetailContractorErrorMsg));
            RaisePropertyChanged(nameof(PlantDetailQuantityErrorMsg));
            RaisePropertyChanged(nameof(PlantDetailHoursErrorMsg));
        }

        #endregion
    }
}

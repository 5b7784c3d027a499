/*
 * Backs the edit screen for one material entry in a daily log section. ViewAppearing copies an
 * existing entry (_Entry) into six bound fields. ViewAppeared then loads unit and owner lookups
 * and contractor history, seeds the text hints, and registers validation rules whose strictness
 * follows the section's field modes. Four autocomplete groups (name history, contractor, owner,
 * unit) react to their text-hint setters: contractor and owner filter local lists, while name and
 * unit query the material service after a debounce and discard stale answers. SaveData writes the
 * fields back into an entry, creating the parent header when there is none, and then refreshes the
 * parent view model.
 */
using GalroVan.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using System.Linq;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ApiService;
using Plugin.Settings.Abstractions;
using System.Collections.ObjectModel;
using JalvaTro.Data.Models.Day.Material;
using JalvaTro.Data.Models.Day;
using JalvaTro.Core.Properties;
using MvvmValidation;
using System.Linq.Expressions;
using System.Collections.Generic;
using JalvaTro.Data;
using JalvaTro.Core.Services;

namespace JalvaTro.Core.ViewModels
{
	public class MaterialDetailViewModel : DetailBaseViewModel<MaterialDailyLogViewModel, MaterialEntry>
	{
		#region Field Error Msg
		/// <summary>
		/// Each of these six getters passes an expression naming its bound field to
		/// PropertyIsValidText. ProcessValidationError raises change notifications for all six, so
		/// the view reads them again after validation.
		/// </summary>
		public string MaterialDetailNameErrorMsg
		{
			get
			{
				Expression<Func<object>> expression = () => MaterialDetailName;
				return this.PropertyIsValidText(expression);
			}
		}

		public string MaterialDetailOwnerErrorMsg
		{
			get
			{
				Expression<Func<object>> expression = () => MaterialDetailOwner;
				return this.PropertyIsValidText(expression);
			}
		}

		public string MaterialDetailContractorErrorMsg
		{
			get
			{
				Expression<Func<object>> expression = () => MaterialDetailContractor;
				return this.PropertyIsValidText(expression);
			}
		}

		public string MaterialDetailDeliveryNumberErrorMsg
		{
			get
			{
				Expression<Func<object>> expression = () => MaterialDetailDeliveryNumber;
				return this.PropertyIsValidText(expression);
			}
		}

        public string MaterialDetailQuantityErrorMsg
        {
            get
            {
                Expression<Func<object>> expression = () => MaterialDetailQuantity;
                return this.PropertyIsValidText(expression);
            }
        }

        public string MaterialDetailUnitErrorMsg
        {
            get
            {
                Expression<Func<object>> expression = () => MaterialDetailUnit;
                return this.PropertyIsValidText(expression);
            }
        }
		#endregion

		#region Visibility Controls
		/// <summary>
		/// This is a constant false, so any binding to it never shows its element.
		/// </summary>
		public bool NameVisible
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Used for the lookups, the name-history search, the unit search, and creating and
		/// updating entries.
		/// </summary>
		private IMaterialService materialService;
		/// <summary>
		/// Three of the four collections are static fields, so each new instance replaces the
		/// collection that every instance shares.
		/// </summary>
		public MaterialDetailViewModel(IMvxNavigationService navigationService, ConnectivityService connectivityService, IMaterialService materialService, IMvxLogProvider logProvider, StartAppState startAppState, IDeltaUserDialogService deltaUserDialogService, ISettings settings) : base(navigationService, connectivityService, logProvider, startAppState, deltaUserDialogService, settings)
		{
			this.materialService = materialService;
			AutoCompleteListMaterialEntry = new ObservableCollection<MaterialEntryHistoryModel>();
			ContractorAutoCompleteList = new ObservableCollection<TextObject>();
			AutoCompleteList2 = new ObservableCollection<TextObject>();
            AutoCompleteList3 = new ObservableCollection<TextObject>();
		}
		#endregion

		#region ViewModel Overrides
		/// <summary>
		/// Fields are filled only when editing an existing entry. For a new entry they keep their
		/// initial values: "" for the strings, and null for quantity and unit.
		/// </summary>
		public override void ViewAppearing()
		{
			_log.Warn("MaterialDetailViewModel.ViewAppearing");
			if (_Entry != null)
			{
				MaterialDetailName = _Entry.Name;
				MaterialDetailContractor = _Entry.Contractor;
				MaterialDetailOwner = _Entry.Owner;
				MaterialDetailQuantity = _Entry.Quantity;
                MaterialDetailUnit = _Entry.Unit;
                MaterialDetailDeliveryNumber = _Entry.DeliveryNumber;
			}
		}

        #region History
        /// <summary>
        /// Stays null until GetLookupsAsync succeeds in ViewAppeared. The blank-hint branches of
        /// CurrentTextHintMaterialEntry and CurrentTextHint3 read its History and Units.
        /// </summary>
        private MaterialEntryLookupsModel materialEntryLookupsModel;
        public ObservableCollection<MaterialEntryHistoryModel> AutoCompleteListMaterialEntry;
        private MaterialEntryHistoryModel _SelectedObjectMaterialEntry;
        private string _currentTextHintMaterialEntry;

        /// <summary>
        /// These static lists hold contractor choices, owner choices (AutoCompleteList2) and unit
        /// choices (AutoCompleteList3).
        /// </summary>
        private static ObservableCollection<TextObject> ContractorAutoCompleteList;

        private object _SelectedObject;
        private string _currentTextHintContractor;

        private static ObservableCollection<TextObject> AutoCompleteList2;
        private object _SelectedObject2;
        private string _currentTextHint2;

        private static ObservableCollection<TextObject> AutoCompleteList3;
        private object _SelectedObject3;
        private string _currentTextHint3;


        /// <summary>
        /// The method runs as async void, so callers do not wait for the lookups. It clears the
        /// lists first, so data from an earlier appearance does not linger. Read-only screens skip
        /// all loading. A lookup failure is shown as a toast, and contractor history is still
        /// filled afterwards.
        /// </summary>
        public override async void ViewAppeared()
        {
            AutoCompleteListMaterialEntry.Clear();
            ContractorAutoCompleteList.Clear();
            AutoCompleteList2.Clear();
            if (!ReadOnly)
            {
                try
                {
                    // Owners are deduplicated by exact text, and blank values are skipped. For
                    // example, ["North", "North", " "] adds a single "North".
                    materialEntryLookupsModel = await materialService.GetLookupsAsync(Section);
                    FillAutoCompleteListUnits(materialEntryLookupsModel.Units);
                    foreach (var item in materialEntryLookupsModel.Owners)
                    {
                        if (AutoCompleteList2.FirstOrDefault(i => i.Text == item) == null && !string.IsNullOrWhiteSpace(item))
                        {
                            AutoCompleteList2.Add(new TextObject(item));
                        }
                    }
                }
                catch (Exception ex)
                {
                    JalvaTroDebug.Toast(Resources.ResourceManager.GetString("sync_GetHistoryError"), ex);
                }
                //Contractor
                FillPartnerHistory(ContractorAutoCompleteList);
            }

            // The hint setters act only once HistoryIsInitialized is true. Seeding the hints here
            // makes them match the loaded field values.
            CurrentTextHintMaterialEntry = MaterialDetailName;
            // A null contractor becomes an empty hint rather than a null one.
            CurrentTextHintContractor = (MaterialDetailContractor == null) ? "" : MaterialDetailContractor.ToString();
            CurrentTextHint2 = MaterialDetailOwner;

            #region Validation Rules
            // Each field rule passes if the field has a value or if the section field of the same
            // name is not in Required mode. For example, an empty Owner fails with the message
            // "Owner" only when Owner's mode is Required.
            Validator.AddRule(nameof(MaterialDetailName),
                () => RuleResult.Assert(!string.IsNullOrEmpty(MaterialDetailName) || Section.Fields.Find(r => r.Name == "Name").Mode != SectionFieldMode.Required,
                    "Name"));

            Validator.AddRule(nameof(MaterialDetailOwner),
                () => RuleResult.Assert(!string.IsNullOrEmpty(MaterialDetailOwner) || Section.Fields.Find(r => r.Name == "Owner").Mode != SectionFieldMode.Required,
                    "Owner"));

            Validator.AddRule(nameof(MaterialDetailContractor),
                () => RuleResult.Assert(!string.IsNullOrEmpty(MaterialDetailContractor) || Section.Fields.Find(r => r.Name == "Contractor").Mode != SectionFieldMode.Required,
                    "Contractor"));

            Validator.AddRule(nameof(MaterialDetailDeliveryNumber),
                () => RuleResult.Assert(!string.IsNullOrEmpty(MaterialDetailDeliveryNumber) || Section.Fields.Find(r => r.Name == "DeliveryNumber").Mode != SectionFieldMode.Required,
                    "DeliveryNumber"));

            // Equals(null) on a double? is true when it holds no value, so this rule passes for
            // any entered number, including 0.
            Validator.AddRule(nameof(MaterialDetailQuantity),
                () => RuleResult.Assert(!MaterialDetailQuantity.Equals(null) || Section.Fields.Find(r => r.Name == "Quantity").Mode != SectionFieldMode.Required,
                    "Quantity"));

            Validator.AddRule(nameof(MaterialDetailUnit),
                () => RuleResult.Assert(!string.IsNullOrEmpty(MaterialDetailUnit) || Section.Fields.Find(r => r.Name == "Unit").Mode != SectionFieldMode.Required,
                    "Unit"));

            // This rule ignores field modes: it fails only when all six fields are empty or null.
            // Its message comes from the resource file.
            Validator.AddRule("All",
                () => RuleResult.Assert(
                        !string.IsNullOrEmpty(MaterialDetailName)
                        || !string.IsNullOrEmpty(MaterialDetailOwner)
                        || !string.IsNullOrEmpty(MaterialDetailDeliveryNumber)
                        || !string.IsNullOrEmpty(MaterialDetailContractor)
                        || !string.IsNullOrEmpty(MaterialDetailUnit)
                        || !MaterialDetailQuantity.Equals(null),
                    Resources.ResourceManager.GetString("dailyLog_LeastOneFieldIsRequired")));
            #endregion

            // Base processing runs only after every rule is registered.
            base.ViewAppeared();
        }

        /// <summary>
        /// Clears the list and then copies the entries, so the list mirrors the latest history
        /// exactly and in the given order.
        /// </summary>
        private void FillAutoCompleteListMaterialEntry(List<MaterialEntryHistoryModel> history)
        {
            AutoCompleteListMaterialEntry.Clear();

            foreach (var entry in history)
            {
                AutoCompleteListMaterialEntry.Add(entry);
            }
        }
        /// <summary>
        /// Adds diary partner names that are not already present and not blank. A null partner list
        /// leaves the collection unchanged.
        /// </summary>
        protected void FillOwnerHistory(ObservableCollection<TextObject> ownerAutoCompleteList)
        {
            if (Section.Diary.PartnersHistoryList != null)
            {
                foreach (var partner in Section.Diary.PartnersHistoryList)
                {
                    if (ownerAutoCompleteList.FirstOrDefault(i => i.Text == partner) == null && !string.IsNullOrWhiteSpace(partner))
                    {
                        ownerAutoCompleteList.Add(new TextObject(partner));
                    }
                }
            }
        }
        #endregion

        #region Fields
        #region Property MaterialDetailName
        private string materialDetailName = "";
		/// <summary>
		/// The first letter is uppercased only when the current value is empty and the new value
		/// has at least two characters. For example, "" then "steel" gives "Steel", while "s" stays
		/// "s". Later edits to a non-empty name are not altered, so the user can still change the
		/// case.
		/// </summary>
		public string MaterialDetailName
		{
			get { return materialDetailName; }
			set
			{
				if (string.IsNullOrEmpty(materialDetailName) && value != null && value.Length > 1)
				{
					value = char.ToUpper(value[0]) + value.Substring(1);
				}

				SetProperty(ref materialDetailName, value);
			}
		}
		#endregion

		#region Property MaterialDetailOwner
		private string _MaterialDetailOwner = "";
		public string MaterialDetailOwner
		{
			get { return _MaterialDetailOwner; }
			set { SetProperty(ref _MaterialDetailOwner, value); }
		}
		#endregion

		#region Property MaterialDetailContractor
		private string _MaterialDetailContractor = "";
		public string MaterialDetailContractor
		{
			get { return _MaterialDetailContractor; }
			set { SetProperty(ref _MaterialDetailContractor, value); }
		}
		#endregion

		#region Property MaterialDetailDeliveryNumber
		private string _MaterialDetailDeliveryNumber = "";
		public string MaterialDetailDeliveryNumber
		{
			get { return _MaterialDetailDeliveryNumber; }
			set { SetProperty(ref _MaterialDetailDeliveryNumber, value); }
		}
		#endregion

		#region Property MaterialDetailQuantity
		/// <summary>
		/// Nullable, so null means "not entered". The Quantity and "All" rules depend on that.
		/// </summary>
		private double? _MaterialDetailQuantity;
		public double? MaterialDetailQuantity
		{
			get { return _MaterialDetailQuantity; }
			set
			{
				SetProperty(ref _MaterialDetailQuantity, value);
			}
		}
		#endregion

		#region Property MaterialDetailUnit
		/// <summary>
		/// Unlike the other string fields, this one starts as null rather than "".
		/// </summary>
		private string _MaterialDetailUnit;
		public string MaterialDetailUnit
		{
			get { return _MaterialDetailUnit; }
			set { SetProperty(ref _MaterialDetailUnit, value); }
		}
		#endregion
		#endregion
		#endregion

		#region Save
		/// <summary>
		/// Reads the backing fields directly. It dereferences
		/// ParentDailyLogViewModel.MaterialHeader, so the header must exist first; SaveData ensures
		/// that before calling it.
		/// </summary>
		private void FieldsToEntry(MaterialEntry entry)
		{
			entry.Name = materialDetailName;
			entry.Owner = _MaterialDetailOwner;
			entry.Contractor = _MaterialDetailContractor;
			entry.MaterialHeaderId = ParentDailyLogViewModel.MaterialHeader.Id;
			entry.DeliveryNumber = _MaterialDetailDeliveryNumber;
            entry.Unit = _MaterialDetailUnit;
            entry.Quantity = _MaterialDetailQuantity;
		}

		/// <summary>
		/// hasHeader is captured before CreateMaterialHeader can run. A header that already existed
		/// only needs the local list remapped; a newly created header triggers a full
		/// RefreshDataRequestAsync(true, false). The method returns true after the contractor is
		/// added to partner history.
		/// </summary>
		protected override async Task<bool> SaveData()
		{
			bool hasHeader = ParentDailyLogViewModel.MaterialHeader != null;
			
            if (ParentDailyLogViewModel.MaterialHeader == null)
			{
				// The new header already has an empty MaterialEntries, so only an existing header
				// can need the null check below.
				CreateMaterialHeader();
			}
			else if (ParentDailyLogViewModel.MaterialHeader.MaterialEntries == null)
			{
				ParentDailyLogViewModel.MaterialHeader.MaterialEntries = new ObservableCollection<MaterialEntry>();
			}

			if (_Entry == null)
			{
				// The service's returned instance, not the local object, is stored and added to
				// the header.
				_Entry = await CreateMaterialEntry();
				ParentDailyLogViewModel.MaterialHeader.MaterialEntries.Add(_Entry);
			}
			else
			{
				// The old instance is removed once the update returns because UpdateEntryAsync may
				// return a different object. Without the removal the list would hold both the old
				// and the new entry.
				var updatedEntry = await this.UpdateMaterialEntry(_Entry);
				ParentDailyLogViewModel.MaterialHeader.MaterialEntries.Remove(_Entry);
				_Entry = updatedEntry;
				ParentDailyLogViewModel.MaterialHeader.MaterialEntries.Add(_Entry);
				// Replaces the header's collection with a new copy holding the same entries. The
				// updated entry ends up last in it.
				ParentDailyLogViewModel.MaterialHeader.MaterialEntries = new ObservableCollection<MaterialEntry>(ParentDailyLogViewModel.MaterialHeader.MaterialEntries);
			}

			if (hasHeader)
			{
				ParentDailyLogViewModel.RefreshMappedEntryList();
			}
			else
			{
				await ParentDailyLogViewModel.RefreshDataRequestAsync(true, false);
			}
			AddPartnerToHistory(_Entry.Contractor);
            return true;

		}

		/// <summary>
		/// The header id comes from the section id and the log date through SectionDateToId.ToInt,
		/// so one section on one date maps to one id.
		/// </summary>
		private void CreateMaterialHeader()
		{
			var header = new MaterialHeader
			{
				Date = ParentDailyLogViewModel.JalvaTroState.Date,
				SectionId = Section.Id
			};

			header.Id = SectionDateToId.ToInt(header.SectionId, header.Date);
			header.MaterialEntries = new ObservableCollection<MaterialEntry>();
			ParentDailyLogViewModel.MaterialHeader = header;
		}

		/// <summary>
		/// Marks the entry as authored and changeable by this user, stamps the creation time in
		/// UTC, and saves it to RequiredDataSource.Local. The caller receives whatever object the
		/// service returns.
		/// </summary>
		private async Task<MaterialEntry> CreateMaterialEntry()
		{
            MaterialEntry entry = new MaterialEntry();
			FieldsToEntry(entry);
			entry.Header = ParentDailyLogViewModel.MaterialHeader;
			entry.MaterialHeaderId = ParentDailyLogViewModel.MaterialHeader.Id;

			entry.IsAuthor = true;
			entry.CanChange = true;
			entry.CreatedAt = DateTime.UtcNow;

			entry = await materialService.CreateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, entry,
				RequiredDataSource.Local);

			return entry;
		}

		/// <summary>
		/// FieldsToEntry changes the passed instance before the service call, so the old _Entry
		/// already holds the new values even though SaveData removes it from the list afterwards.
		/// </summary>
		private async Task<MaterialEntry> UpdateMaterialEntry(MaterialEntry entry)
		{
			FieldsToEntry(entry);

			entry = await materialService.UpdateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, entry,
				RequiredDataSource.Local, false);

			return entry;
		}
        #endregion

        /// <summary>
        /// Copies the name, contractor, owner and unit from a history entry. Quantity and delivery
        /// number keep their current values.
        /// </summary>
        private void OnSelectEntry(MaterialEntryHistoryModel entry)
        {
            MaterialDetailName = entry.Name;
            MaterialDetailContractor = entry.Contractor;
            MaterialDetailOwner = entry.Owner;
            MaterialDetailUnit = entry.Unit;
        }

        #region Autocomplete Material Entry
        /// <summary>
        /// The setter raises its change notification first and then fills the fields from the
        /// chosen history entry through OnSelectEntry.
        /// </summary>
        public MaterialEntryHistoryModel SelectedObjectName
        {
            protected set
            {
                _SelectedObjectMaterialEntry = value;
                RaisePropertyChanged("SelectedObjectName");
                OnSelectEntry(_SelectedObjectMaterialEntry);
            }
            get
            {
                return _SelectedObjectMaterialEntry;
            }
        }

       /// <summary>
       /// Ignored until history is initialized, and ignored when the text is unchanged. A blank
       /// hint refills the list from the cached lookup history, but FilterEntryAutoComplete then
       /// clears the suggestions anyway. Non-blank text is debounced: the text is captured, the
       /// code waits GlobalSettings.HintDelayGlobal, and it compares the text both before and after
       /// the service call. For example, typing "st" and then "ste" within the delay makes the "st"
       /// task stop without touching the list.
       /// </summary>
       public string CurrentTextHintMaterialEntry
        {
            get { return _currentTextHintMaterialEntry; }
            set
            {
                if (HistoryIsInitialized == true && _currentTextHintMaterialEntry != value)
                {
                    _currentTextHintMaterialEntry = value;
                    try
                    {
                        if (string.IsNullOrWhiteSpace(_currentTextHintMaterialEntry))
                        {
                            FillAutoCompleteListMaterialEntry(materialEntryLookupsModel.History);
                            FilterEntryAutoComplete();
                        }
                        else
                        {
                            // Exceptions thrown after the await inside this task do not reach the
                            // outer catch, so the task has its own catch that shows the same
                            // toast.
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    var searchText = _currentTextHintMaterialEntry;
                                    await Task.Delay(GlobalSettings.HintDelayGlobal);

                                    if (searchText == _currentTextHintMaterialEntry)
                                    {
                                        var history = await materialService.GetEntryHistoryCacheAsync(Section, _currentTextHintMaterialEntry);

                                        if (searchText == _currentTextHintMaterialEntry)
                                        {
                                            FillAutoCompleteListMaterialEntry(history);
                                            FilterEntryAutoComplete();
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
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
        }

        /// <summary>
        /// No filtering happens here, because the service result is already filtered. A non-blank
        /// hint shows the whole list, and a blank hint shows none. A notification is raised both by
        /// the setter and explicitly.
        /// </summary>
        private void FilterEntryAutoComplete()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHintMaterialEntry))
            {
                AutoCompleteSuggestionsMaterialEntry = AutoCompleteListMaterialEntry.ToList();
            }
            else
            {
                SetSuggestionsEmptyMaterialEntry();
            }

            RaisePropertyChanged("AutoCompleteSuggestionsMaterialEntry");
        }
        protected void SetSuggestionsEmptyMaterialEntry()
        {
            AutoCompleteSuggestionsMaterialEntry = new List<MaterialEntryHistoryModel>();
        }

        /// <summary>
        /// The getter replaces a null list with an empty one, so bindings never receive null.
        /// </summary>
        protected List<MaterialEntryHistoryModel> _autoCompleteSuggestionsMaterialEntry = new List<MaterialEntryHistoryModel>();
        public List<MaterialEntryHistoryModel> AutoCompleteSuggestionsMaterialEntry
        {
            get
            {
                if (_autoCompleteSuggestionsMaterialEntry == null)
                {
                    _autoCompleteSuggestionsMaterialEntry = new List<MaterialEntryHistoryModel>();
                }
                return _autoCompleteSuggestionsMaterialEntry;
            }
            set { _autoCompleteSuggestionsMaterialEntry = value; RaisePropertyChanged("AutoCompleteSuggestionsMaterialEntry"); }
        }
        #endregion

        #region Autocomplete Contractor
        /// <summary>
        /// Sets the contractor field from the chosen object's ToString().
        /// </summary>
        public object SelectedObject
        {
            private set
            {
                _SelectedObject = value;
                MaterialDetailContractor = value.ToString();
                RaisePropertyChanged("SelectedObjectEntry");
            }
            get
            {
                return _SelectedObject;
            }
        }

        /// <summary>
        /// Filters ContractorAutoCompleteList locally by a case-insensitive prefix (both sides are
        /// passed through ToUpper). For example, the hint "ab" matches "Abc Works" but not "Cab".
        /// Suggestions are cleared at once, then set after 5 ms when there are matches, or cleared
        /// again after 50 ms when there are none.
        /// </summary>
        public string CurrentTextHintContractor
        {
            get { return _currentTextHintContractor; }
            set
            {
                _log.Warn("Partial Text Value Sent {0}", value);
                if (HistoryIsInitialized == true && _currentTextHintContractor != value)
                {
                    _currentTextHintContractor = value;
                    if (!string.IsNullOrEmpty(_currentTextHintContractor))
                    {
                        SetSuggestionsEmpty();
                        // The query is deferred and captures the field, not the current value.
                        // ToList in the task therefore filters by whatever hint is current when it
                        // runs.
                        var list = ContractorAutoCompleteList.Where(i => (i.Text ?? "").ToUpper().StartsWith(_currentTextHintContractor.ToUpper()));

                        if (list.Count() > 0)
                        {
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
        /// <summary>
        /// A new list is assigned rather than the existing one cleared, so the setter raises its
        /// change notification.
        /// </summary>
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
            set { _autoCompleteSuggestions = value; RaisePropertyChanged("AutoCompleteSuggestions"); }
        }

        #endregion
        #region Autocomplete2
        /// <summary>
        /// Sets the owner field from the chosen object's ToString().
        /// </summary>
        public object SelectedObject2
        {
            private set
            {
                _SelectedObject2 = value;
                MaterialDetailOwner = value.ToString();
                RaisePropertyChanged("SelectedObject2");
            }
            get
            {
                return _SelectedObject2;
            }
        }

        /// <summary>
        /// Works like the contractor hint but over the owner list. The catch covers only the
        /// synchronous part, not the delayed tasks.
        /// </summary>
        public string CurrentTextHint2
        {
            get { return _currentTextHint2; }
            set
            {
                _log.Debug("Partial Text Value Sent {0}", value);
                if (HistoryIsInitialized == true && _currentTextHint2 != value)
                {
                    _currentTextHint2 = value;
                    try
                    {
                        if (!string.IsNullOrEmpty(_currentTextHint2))
                        {
                            SetSuggestionsEmpty2();
                            var list = AutoCompleteList2.Where(i => (i.Text ?? "").ToUpper().StartsWith(_currentTextHint2.ToUpper()));

                            if (list.Count() > 0)
                            {
                                Task.Factory.StartNew(async () =>
                                {
                                    await Task.Delay(5);
                                    AutoCompleteSuggestions2 = list.ToList();
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(async () =>
                                {
                                    await Task.Delay(50);
                                    SetSuggestionsEmpty2();
                                });
                            }
                        }
                        else
                        {
                            SetSuggestionsEmpty2();
                        }
                    }
                    catch (Exception)
                    {
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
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
            set { _autoCompleteSuggestions2 = value; RaisePropertyChanged("AutoCompleteSuggestions2"); }
        }
        #endregion
        #region Autocomplete3
        /// <summary>
        /// Sets the unit field from the chosen object's ToString().
        /// </summary>
        public object SelectedObject3
        {
            private set
            {
                _SelectedObject3 = value;
                MaterialDetailUnit = value.ToString();
                RaisePropertyChanged("SelectedObject3");
            }
            get
            {
                return _SelectedObject3;
            }
        }

        /// <summary>
        /// Clears the list and then adds distinct, non-blank units. For example, ["m3", "m3", "",
        /// "t"] gives m3 and t.
        /// </summary>
        private void FillAutoCompleteListUnits(List<string> units)
        {
            AutoCompleteList3.Clear();

            foreach (var item in units)
            {
                if (AutoCompleteList3.FirstOrDefault(i => i.Text == item) == null && !string.IsNullOrWhiteSpace(item))
                {
                    AutoCompleteList3.Add(new TextObject(item));
                }
            }
        }

        /// <summary>
        /// Follows the same debounce and stale-result checks as CurrentTextHintMaterialEntry, but
        /// queries units through GetMaterialEntryUnitsAsync. A blank hint reloads the units from
        /// the cached lookups.
        /// </summary>
        public string CurrentTextHint3
        {
            get { return _currentTextHint3; }
            set
            {
                _log.Debug("Partial Text Value Sent {0}", value);
                if (HistoryIsInitialized == true && _currentTextHint3 != value)
                {
                    _currentTextHint3 = value;
                    try
                    {
                        if (string.IsNullOrWhiteSpace(_currentTextHint3))
                        {
                            FillAutoCompleteListUnits(materialEntryLookupsModel.Units);
                            FilterAutoComplete3();
                        }
                        else
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    var searchText = _currentTextHint3;
                                    await Task.Delay(GlobalSettings.HintDelayGlobal);

                                    if (searchText == _currentTextHint3)
                                    {
                                        var history = await materialService.GetMaterialEntryUnitsAsync(Section,
                                            _currentTextHint3);

                                        if (searchText == _currentTextHint3)
                                        {
                                            FillAutoCompleteListUnits(history);
                                            FilterAutoComplete3();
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
                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FilterEntryAutoComplete for units: the service result is shown whole when the
        /// hint is non-blank, and emptied otherwise.
        /// </summary>
        private void FilterAutoComplete3()
        {
            if (!string.IsNullOrWhiteSpace(_currentTextHint3))
            {
                AutoCompleteSuggestions3 = AutoCompleteList3.ToList();
            }
            else
            {
                SetSuggestionsEmpty3();
            }

            RaisePropertyChanged("AutoCompleteSuggestions3");
        }

        private void SetSuggestionsEmpty3()
        {
            AutoCompleteSuggestions3 = new List<TextObject>();
        }
        private List<TextObject> _autoCompleteSuggestions3 = new List<TextObject>();
        public List<TextObject> AutoCompleteSuggestions3
        { get { if (_autoCompleteSuggestions3 == null) { _autoCompleteSuggestions3 = new List<TextObject>(); } return _autoCompleteSuggestions3; } set { _autoCompleteSuggestions3 = value; RaisePropertyChanged("AutoCompleteSuggestions3"); } }
        #endregion

        /// <summary>
        /// Notifies the view about all six error message properties, so each getter is evaluated
        /// again against the latest validation result.
        /// </summary>
        protected override void ProcessValidationError()
		{
			RaisePropertyChanged(() => MaterialDetailNameErrorMsg);
			RaisePropertyChanged(() => MaterialDetailOwnerErrorMsg);
            RaisePropertyChanged(() => MaterialDetailContractorErrorMsg);
            RaisePropertyChanged(() => MaterialDetailDeliveryNumberErrorMsg);
            RaisePropertyChanged(() => MaterialDetailQuantityErrorMsg);
            RaisePropertyChanged(() => MaterialDetailUnitErrorMsg);
		}
	}
}

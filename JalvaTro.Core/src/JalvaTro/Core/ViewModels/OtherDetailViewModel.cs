/*
 * Drives the editor for one "other" entry of a daily log: description, contractor, specification,
 * category, a GPS or manual map location, a structure node, and a drawing with marks and
 * attachments. Prepare makes the view read-only for locked entries. Initialize copies the entry
 * into backing fields, picks a map centre, loads structure nodes and starts GPS when a location is
 * required. ViewAppeared loads suggestion lookups, registers validation rules and loads previews.
 * SaveData copies the fields back through FieldsToEntry, creates or updates the entry, saves
 * attachments and refreshes the parent daily log. The text fields live in backing fields until
 * save, while drawing, structure node and marks are written straight onto _Entry.
 */
using GalroVan.Core;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using GalroVan.Data;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models.Day.Other;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using JalvaTro.Core.Services;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DeltaLocation = JalvaTro.Data.EntryLocation;
using JalvaTro.Core.Classes;
using Xamarin.Essentials;
using System.Drawing;
using Acr.UserDialogs;

namespace JalvaTro.Core.ViewModels
{
	public class OtherDetailViewModel : AttachmentsDetailBaseViewModel<OtherDailyLogViewModel, OtherEntry>, IMvxNotifyPropertyChanged
	{
		protected IOtherService otherService;
		IStructureNodeService structureNodeService;
		/// <summary>
		/// Copied from the parent in Initialize and written into the entry by FieldsToEntry; the
		/// parent's own value is cleared on both save and cancel.
		/// </summary>
		protected int? ReferencedOtherEntryId;
		private string _OtherDetailDescription = "";
		private string _OtherDetailContractor = "";
		private string _OtherDetailSpecification = "";
		private ObservableCollection<OtherEntryCategory> _OtherEntryCategoryList;
		/// <summary>
		/// Category id, where 0 selects the "---" placeholder; it stays null until Initialize
		/// assigns it.
		/// </summary>
		private int? _OtherEntryCategoryId;
		JalvaTroState jalvaTroState;
		OtherEntryLookupsModel otherEntryLookupsModel;
		IGPSService GPSService;
		private Location entryLocation;
		private LocationSource? locationSource;
		private DateTimeOffset? gpsTime;
		/// <summary>
		/// Map centre, taken from the entry's stored point, the project's coordinates or a fixed
		/// fallback, and later moved to each adopted GPS fix.
		/// </summary>
		private Location initialLocation;
		private bool mapVisibility;
		/// <summary>
		/// Raw alert flag; the GpsAlertVisibility getter also requires that no location is set.
		/// </summary>
		private bool gpsAlertVisibility;
		IDrawingService drawingService;
		private string structureNodeName;
		/// <summary>
		/// lista podpowiedzi strukturyNodeów w autocomplete
		/// </summary>
		ObservableCollection<StructureNode> AutoCompleteStructureNodesList;
		/// <summary>
		/// przechowanie wartości pobranej z listy rozwijalnej strukturyNodeów
		/// </summary>
		object _SelectedStructureNodeObject;
		/// <summary>
		/// wprowadzony(spodziewany) kolejny znak do wyszukania w liście structureNodeów
		/// </summary>
		string _currentStructureNodeTextHint;

		/// <summary>
		/// Listy podpowiedzi do autocomplete
		/// </summary>
		static ObservableCollection<TextObject> ContractorAutoCompleteList = null;

		object _SelectedObject;

		/// <summary>
		/// wprowadzony(spodziewany) kolejny znak do wyszukania w liście partnerów
		/// </summary>
		string _currentTextHintContractor;

		/// <summary>
		/// Specification candidates, static and so shared by every instance; the constructor
		/// recreates the list and FillAutoCompleteListSpecifications refills it.
		/// </summary>
		static ObservableCollection<TextObject> AutoCompleteList2 = null;

		object _SelectedObject2;

		/// <summary>
		/// wprowadzony(spodziewany) kolejny znak do wyszukania w liście specyfikacji
		/// </summary>
		string _currentTextHint2;
		public event EventHandler<int> HideSoftKeyboard;

		public OtherDetailViewModel(
			IMvxNavigationService navigationService,
			ConnectivityService connectivityService,
			IOtherService otherService,
            IEntryAttachmentService entryAttachmentService,
			IAttachmentService attachmentService,
			IDocumentViewer documentViewer,
            IDeltaUserDialogService deltaUserDialogService,
			IMvxLogProvider logProvider,
			StartAppState startAppState,
			JalvaTroState jalvaTroState,
			ISettings settings,
			IGPSService GPSService,
			IDrawingService drawingService,
			IStructureNodeService structureNodeService) :
			base(
				navigationService,
				connectivityService,
				entryAttachmentService,
				attachmentService,
				documentViewer,
                deltaUserDialogService,
				logProvider,
				startAppState,
				settings)
		{
			this.otherService = otherService;
			this.GPSService = GPSService;
			// Both static suggestion lists are replaced whenever an instance is constructed, so
			// all instances then share the newest lists.
			ContractorAutoCompleteList = new ObservableCollection<TextObject>();
			AutoCompleteList2 = new ObservableCollection<TextObject>();
			this.jalvaTroState = jalvaTroState;
			this.drawingService = drawingService;
			this.structureNodeService = structureNodeService;
			// SetGPSCommand is also executed directly from Initialize and TurnOnGpsAndGetLocation,
			// so it is assigned before either can run.
			SetGPSCommand = new MvxAsyncCommand(SetGPS);
			SetLocationCommand = new MvxAsyncCommand<Location>(SetLocation);
			TurnOnGpsCommand = new MvxAsyncCommand(TurnOnGpsAndGetLocation);
			GetNewGpsLocationCommand = new MvxAsyncCommand(GetNewGpsLocation);
			SelectStructureNodeCommand = new MvxAsyncCommand(SelectStructureNode);
			SelectStructureNodeQrCommand = new MvxAsyncCommand(SelectStructureNodeQr);
			ShowDrawingAtPositionCommand = new MvxAsyncCommand<PointF>(ShowDrawingAtPosition);
			AddDrawingCommand = new MvxAsyncCommand(AddDrawing);
			ShowDrawingMenuCommand = new MvxAsyncCommand(ShowDrawingMenu);
			// The drawing preview is bound to the project held in the state when the view model is
			// constructed.
			DrawingPreviewViewModel = new DrawingPreviewViewModel(jalvaTroState.Project, drawingService, deltaUserDialogService);
			if (jalvaTroState.Project.OtherEntryCategories != null)
			{
				// The copy constructor builds a separate collection, so adding the placeholder
				// below leaves the project's own category list unchanged.
				_OtherEntryCategoryList = new ObservableCollection<OtherEntryCategory>(jalvaTroState.Project.OtherEntryCategories);
			}
            else
            {
                _OtherEntryCategoryList = new ObservableCollection<OtherEntryCategory>();
            }
			// The "---" placeholder has Id 0, and 0 means "no category" everywhere else:
			// validation treats 0 as empty, and FieldsToEntry stores null for it.
			// SelectedCategory falls back to this entry when the current id is not in the list, so
			// this entry has to stay in the list.
			_OtherEntryCategoryList.Add(new OtherEntryCategory() { Id = 0, Name = "---" });
		}

		public override async Task Initialize()
		{
            // An existing entry is copied field by field through the setters; the description
            // setter can capitalise the loaded text because the backing field is still empty.
            if (_Entry != null)
            {
                OtherDetailDescription = _Entry.Description;
                OtherDetailContractor = _Entry.Contractor;
                OtherDetailSpecification = _Entry.Specification;
                // A null category on the entry maps to 0, the placeholder.
                OtherEntryCategoryId = _Entry.CategoryId ?? 0;
                ReferencedOtherEntryId = ParentDailyLogViewModel.ReferencedOtherEntryId;
                StructureNodeName = _Entry.StructureNodeFullName;
                if (_Entry.Location != null)
                {
                    // Only when the entry has a stored point: it becomes both the entry location
                    // and the map centre, and the view is told to mark and centre it.
                    entryLocation = new Location((double)_Entry.Location.Latitude, (double)_Entry.Location.Longitude) { Accuracy = _Entry.Location.Accuracy };
                    GPSTime = _Entry.Location.GPSTime;
                    LocationSource = _Entry.Location.Source;
                    initialLocation = entryLocation;
                    await RaisePropertyChanged("SetCoordinates");
                    await RaisePropertyChanged("SetMapCenter");
                    // Assumes Section.Fields has a field named "Location"; the map is shown at
                    // once only for entries that already have a point and whose field is not
                    // Hidden.
                    MapVisibility = Section.Fields.FirstOrDefault(p => p.Name == "Location").Mode != JalvaTro.Data.SectionFieldMode.Hidden;
                }
            }
            else
            {
                // A new entry starts with no category and gets an empty Marks collection, so later
                // calls that clear or read marks have a collection to work on.
                OtherEntryCategoryId = 0;
                ReferencedOtherEntryId = ParentDailyLogViewModel.ReferencedOtherEntryId;
                _Entry = new OtherEntry
                {
                    EditState = EditState.New,
                    IsAuthor = true,
                    CanChange = true,
                    Marks = new ObservableCollection<IDrawingMark>()
                };
            }
			// Map-centre fallback order: the entry's point, then the project's latitude and
			// longitude, then the fixed coordinates below.
			if(initialLocation == null)
			{
				if (jalvaTroState.Project.Latitude.HasValue)
				{
                    initialLocation = new Location((double)jalvaTroState.Project.Latitude, (double)jalvaTroState.Project.Longitude);
				}
				else
				{
					initialLocation = new Location(49.83000183105469, 18.260000228881836);
				}
			}
			// The attachments collection must exist before the preview view model binds to it;
			// SaveData later moves this same collection onto the saved entry.
			if (_Entry.Attachments == null)
			{
				_Entry.Attachments = new ObservableCollection<EntryAttachment>();
			}
			AttachmentsPreviewsViewModel = new EntryAttachmentsPreviewViewModel(_Entry.Attachments, entryAttachmentService, documentViewer, deltaUserDialogService, this.NavigationService);
			// Changes in the attachment previews are re-raised under the "AttachmentsPreview" name
			// for the view.
			AttachmentsPreviewsViewModel.AttachmentsPreviewChanged += (s, e) =>
			{
				RaisePropertyChanged("AttachmentsPreview");
			};

			await base.Initialize();
            // The structure-node list is fetched from the server once per initialisation, and
            // CurrentStructureNodeTextHint filters this list.
            var tmp = await structureNodeService.GetStructureNodesAsync(jalvaTroState.Project.Id, JalvaTro.Data.RequiredDataSource.Server);
			this.AutoCompleteStructureNodesList = new ObservableCollection<StructureNode>(tmp);

            // When Location is Required but no stored point showed the map, GPS starts at once and
            // SetGPS then shows the map.
            if (!MapVisibility && Section.Fields.FirstOrDefault(p => p.Name == "Location").Mode == JalvaTro.Data.SectionFieldMode.Required)
            {
                await SetGPSCommand.ExecuteAsync();
            }
		}

		public override void Prepare(OtherDailyLogViewModel parameter)
		{
			base.Prepare(parameter);
			if (_Entry != null)
			{
				// A lock can only turn read-only on; it never clears a read-only state set by the
				// base class.
				ReadOnly = ReadOnly || _Entry.Lock != Lock.None;
			}
		}


		public override async void ViewAppeared()
		{
			// Clears the shared static suggestion lists before they are refilled for this view.
			AutoCompleteList2.Clear();
			ContractorAutoCompleteList.Clear();

			if (!ReadOnly)
			{
				try
				{
					// Lookups are only loaded for editable entries, and a failure only shows a
					// toast and leaves the specification list empty.
					otherEntryLookupsModel = await otherService.GetLookupsAsync(Section);
					FillAutoCompleteListSpecifications(otherEntryLookupsModel.Specifications);
				}
				catch (Exception e)
				{
					JalvaTroDebug.Toast(Properties.Resources.ResourceManager.GetString("sync_GetHistoryError"), e);
				}
							
				try
				{
					FillPartnerHistory(ContractorAutoCompleteList);

					if (OtherDetailContractor == null) {
						CurrentTextHintContractor = "";
					}
					else {
						// Setting the hint to the current contractor makes the first suggestions
						// match the stored value.
						CurrentTextHintContractor = OtherDetailContractor.ToString();
					}
				}
				catch (Exception e)
				{
					JalvaTroDebug.Toast(Properties.Resources.ResourceManager.GetString("sync_GetHistoryError"), e);
				}
			}


			// Each field rule passes when the field is filled or its mode is not Required. The
			// rules assume Section.Fields contains entries with these names, because Find returns
			// null otherwise.
			Validator.AddRule(nameof(OtherDetailDescription),
				 () => MvvmValidation.RuleResult.Assert(
					     !string.IsNullOrEmpty(OtherDetailDescription) ||
					      Section.Fields.Find(r => r.Name == "Description").Mode != JalvaTro.Data.SectionFieldMode.Required,
					 "Description"));

			Validator.AddRule(nameof(OtherDetailContractor),
				 () => MvvmValidation.RuleResult.Assert(
						!string.IsNullOrEmpty(OtherDetailContractor) ||
						  Section.Fields.Find(r => r.Name == "Contractor").Mode != JalvaTro.Data.SectionFieldMode.Required,
						 "Contractor"));

			Validator.AddRule(nameof(OtherDetailSpecification),
				 () => MvvmValidation.RuleResult.Assert(
						!string.IsNullOrEmpty(OtherDetailSpecification) ||
						 Section.Fields.Find(r => r.Name == "Specification").Mode != JalvaTro.Data.SectionFieldMode.Required,
						 "Specification"));

            // Category 0 is the placeholder and counts as empty here.
            Validator.AddRule(nameof(SelectedCategory),
                 () => MvvmValidation.RuleResult.Assert(
                     !(OtherEntryCategoryId == 0) ||
                      Section.Fields.Find(r => r.Name == "Category").Mode != JalvaTro.Data.SectionFieldMode.Required,
                     "Category"));

			Validator.AddRule(nameof(Location),
				 () => MvvmValidation.RuleResult.Assert(
						 Location != null ||
						 Section.Fields.Find(r => r.Name == "Location").Mode != JalvaTro.Data.SectionFieldMode.Required,
						 GetResourceString("dailyLog_LocationIsRequired")));

			// nameof yields the key "DrawingId", the same key that ProcessValidationError later
			// validates and reads.
			Validator.AddRule(nameof(_Entry.DrawingId),
				 () => MvvmValidation.RuleResult.Assert(
						 _Entry.DrawingId != null ||
						 Section.Fields.Find(r => r.Name == "Drawing").Mode != JalvaTro.Data.SectionFieldMode.Required,
						 GetResourceString("dailyLog_DrawingIsRequired")));

            // Fails only when all four are empty. For example, an entry with only category 3 set
            // passes, while location and drawing alone do not satisfy this rule.
            Validator.AddRule("All", 
                    () => MvvmValidation.RuleResult.Assert(
                        ((String.IsNullOrEmpty(OtherDetailDescription) &&
                            String.IsNullOrEmpty(OtherDetailContractor) &&
                            String.IsNullOrEmpty(OtherDetailSpecification) &&
                            OtherEntryCategoryId == 0))==false, 
                    GetResourceString("dailyLog_LeastOneFieldIsRequired")));

            // Previews are fetched once per preview view model; the Loaded flag keeps later
            // appearances from loading them again.
            if (_Entry != null && _Entry.Attachments != null && _Entry.Attachments.Count > 0 && !AttachmentsPreviewsViewModel.Loaded)
			{
				AttachmentsPreviewLoading = true;
				await RaisePropertyChanged("AttachmentsPreviewLoading");
                await AttachmentsPreviewsViewModel.GetAttachmentsPreview();
				AttachmentsPreviewLoading = false;
				await RaisePropertyChanged("AttachmentsPreviewLoading");
				NeedRefreshPreviewsView = true;
				await RaisePropertyChanged("AttachmentsPreview");
			}

			// The drawing is read from the local store only when the entry has one and no preview
			// is loaded yet.
			if (_Entry.DrawingId != null && DrawingPreviewViewModel.Preview == null)
			{
				_Entry.Drawing = await drawingService.GetDrawingAsync(jalvaTroState.Project.Id, (int)_Entry.DrawingId, JalvaTro.Data.RequiredDataSource.Local);
				await GetDrawingPreview();
			}

			base.ViewAppeared();
		}
        public bool HasAttachments
        {
            get
            {
                return _Entry.Attachments != null && _Entry.Attachments.Count > 0;
            }
        }
		public bool HasDrawing
		{
			get
			{
				return _Entry.DrawingId != null;
			}
		}

        /// <summary>
        /// A section without a "Drawing" field counts as not hidden, so only HasDrawing decides.
        /// </summary>
        public Boolean DrawingVisibility
        {
            get
            {
                var fields = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");
                return (fields == null || fields.Mode != JalvaTro.Data.SectionFieldMode.Hidden) && HasDrawing;
            }
        }
        /// <summary>
        /// Follows the mode of the "Drawing" field, not a separate field, and is visible when that
        /// field is missing.
        /// </summary>
        public Boolean StructureNodeVisibility
        {
            get
            {
                var fields = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");
                if (fields == null)
                {
                    return true;
                }
                return fields.Mode != JalvaTro.Data.SectionFieldMode.Hidden;
            }
        }
        /// <summary>
        /// Same as StructureNodeVisibility, but also requires CanEditFields.
        /// </summary>
        public Boolean StructureNodeControlsVisibility
        {
            get
            {
                var fields = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");
                return (fields == null || fields.Mode != JalvaTro.Data.SectionFieldMode.Hidden) && CanEditFields;
            }
        }

        public bool DescriptionVisible
        {
            get
            {
                // Always false, whatever mode the section gives the description.
                return false;
            }
        }

		public string OtherDetailDescription
		{
			get { return _OtherDetailDescription; }
			set 
			{
				// Only the first input into an empty field is capitalised, and only when it is
				// longer than one character. A single typed character therefore stays lowercase,
				// and later edits are left as typed.
				if (string.IsNullOrEmpty(_OtherDetailDescription) && value?.Length > 1)
				{
					// For example, "pump" typed or loaded into an empty field becomes "Pump".
					value = char.ToUpper(value[0]).ToString() + value.Substring(1);
				}
				SetProperty(ref _OtherDetailDescription, value); 
			}
		}

		public string OtherDetailContractor
		{
            get { return _OtherDetailContractor; }
			set 
			{ 
                SetProperty(ref _OtherDetailContractor, value);
			}
		}

		public string OtherDetailSpecification
		{
			get { return _OtherDetailSpecification; }
			set { SetProperty(ref _OtherDetailSpecification, value); }
		}

		public ObservableCollection<OtherEntryCategory> OtherEntryCategoryList
		{
			get { return _OtherEntryCategoryList; }
		}

		public OtherEntryCategory SelectedCategory
		{
			// When the current id is not in the list, for example a category id saved on an entry
			// that is no longer among the project categories, the "---" placeholder is returned.
			get { return OtherEntryCategoryList.FirstOrDefault(l => l.Id == _OtherEntryCategoryId) ?? OtherEntryCategoryList.First(l => l.Id == 0); }
			set { 
                // The value must be non-null, and its Id must be in OtherEntryCategoryList,
                // otherwise First on the next line throws.
                OtherEntryCategoryId = value.Id;
                // The category name goes onto _Entry at once, unlike the category id, which waits
                // for FieldsToEntry.
                _Entry.CategoryName = OtherEntryCategoryList.Where(l => l.Id == _OtherEntryCategoryId).First().Name;
			}
		}

		public int? OtherEntryCategoryId
		{
			get { return _OtherEntryCategoryId; }
			set
			{
                SetProperty(ref _OtherEntryCategoryId, value);
                // Raised so that a picker bound to SelectedCategory follows id changes made in
                // Initialize.
                RaisePropertyChanged("SelectedCategory");
			}
		}

		public Location Location
		{
			// Several methods write entryLocation directly and then notify the view through the
			// names "SetCoordinates" or "ClearCoordinates" instead of this property.
			get { return entryLocation; }
			set {
				SetProperty(ref entryLocation, value);
			}
		}

		public Location InitialLocation
		{
			get { return initialLocation; }
			set
			{
				SetProperty(ref initialLocation, value);
			}
		}

		/// <summary>
		/// Raised by name when a location was set, so the view marks it on the map.
		/// </summary>
		public Location SetCoordinates
		{
			get { return Location; }
		}

		/// <summary>
		/// Raised by name when the map is to be centred on InitialLocation.
		/// </summary>
		public Location SetMapCenter
		{
			get { return InitialLocation; }
		}

		/// <summary>
		/// Raised by name when the location was removed, so the view clears the map.
		/// </summary>
		public bool ClearCoordinates
		{
			get { return Location == null; }
		}

		public LocationSource? LocationSource
		{
			get { return locationSource; }
			set
			{
				SetProperty(ref locationSource, value);
			}
		}

		public DateTimeOffset? GPSTime
		{
			get { return gpsTime; }
			set
			{
				SetProperty(ref gpsTime, value);
			}
		}

		public bool MapVisibility
		{
			get { return mapVisibility; }
			set
			{
				SetProperty(ref mapVisibility, value);
				RaisePropertyChanged(() => MapButtonVisibility);
			}
		}

		public bool GpsAlertVisibility
		{
			get
			{
                // Once any location exists the alert is hidden, even while the stored flag is
                // still true.
                return gpsAlertVisibility && Location == null;
			}
			set
			{
				SetProperty(ref gpsAlertVisibility, value);
			}
		}

		public string StructureNodeName
		{
			get { return structureNodeName; }
			set {
                // Assigning the same name neither marks the entry edited nor raises a
                // notification.
                if (structureNodeName != value)
                {
                    SetEdited();
                    structureNodeName = value;
                    RaisePropertyChanged("StructureNodeName");
                }
			}
		}

        public bool MapButtonVisibility
		{
			get
			{
				// The map button only offers itself while the map is hidden on an editable entry
				// whose Location field is not Hidden; the MapVisibility setter refreshes it.
				return !MapVisibility && !ReadOnly && Section.Fields.FirstOrDefault(p => p.Name == "Location").Mode != JalvaTro.Data.SectionFieldMode.Hidden;
			}

		}

		public bool AddDrawingVisibility
		{
			get
			{
				var fields = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");
				// Offered only for editable entries with no drawing yet, and only when the Drawing
				// field is not hidden or is missing.
				return !HasDrawing && !ReadOnly && (fields == null || fields.Mode != JalvaTro.Data.SectionFieldMode.Hidden);
			}

		}

		public IMvxAsyncCommand SetGPSCommand
		{
			get;
			private set;
		}

		private async Task SetGPS()
		{
			// The map is shown first, so the user sees it even when GPS turns out to be
			// unavailable.
			MapVisibility = true;
			// GPS counts as available only when location services are on and permission is
			// Granted; otherwise the alert is shown.
			var gpsAvailable = GPSService.IsGpsAvailable();
			if (gpsAvailable)
			{
				gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
			}
			GpsAlertVisibility = !gpsAvailable;
			// A fix is only requested when no location is set, so a stored or manually placed
			// point is kept.
			if (!GpsAlertVisibility && entryLocation == null)
			{
				TakeGpsLocation(Xamarin.Essentials.GeolocationAccuracy.Low);
			}
		}

		public IMvxAsyncCommand TurnOnGpsCommand
		{
			get;
			private set;
		}

		private async Task TurnOnGpsAndGetLocation()
		{
			// Tries to switch location on and to obtain permission, then checks again and only
			// continues to SetGPS when both succeeded.
			await TurnOnGps();
			var gpsAvailable = GPSService.IsGpsAvailable();
			if (gpsAvailable)
			{
				gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
			}
			GpsAlertVisibility = !gpsAvailable;
			if (!GpsAlertVisibility)
			{
				await SetGPSCommand.ExecuteAsync();
			}
		}

		private async Task TurnOnGps()
		{
			try
			{
				if (!GPSService.IsGpsAvailable())
				{
					// Opens the system settings and waits on an alert, so the availability check
					// below runs after the user dismisses it.
					GPSService.OpenSettings();
                    await deltaUserDialogService.AlertAsync(GetResourceString("gps_SetLocationService"));
				}

				// Permission is requested only once location services are on and permission is not
				// yet granted.
				if (GPSService.IsGpsAvailable() && (await GPSService.GPSPermitssionStatus()) != PermissionStatus.Granted)
				{
					await GPSService.GetGPSPermitssions();
				}
			}
			catch (Exception)
			{
				// Any failure while switching GPS on or requesting permission ends in the "denied"
				// toast.
				deltaUserDialogService.Toast(GetResourceString("gps_Denied"));
			}
		}

		public IMvxAsyncCommand GetNewGpsLocationCommand
		{
			get;
			private set;
		}

		private async Task GetNewGpsLocation()
		{
			// Clearing goes through the field, so Location raises nothing; the view clears the map
			// from the "ClearCoordinates" notification instead.
			entryLocation = null;
            LocationSource = null;
			GPSTime = null;
			await RaisePropertyChanged("ClearCoordinates");
			var gpsAvailable = GPSService.IsGpsAvailable();
			if (gpsAvailable)
			{
				gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
			}
			GpsAlertVisibility = !gpsAvailable;
			// entryLocation was just cleared, so this starts a fresh fix whenever GPS is usable.
			if (!GpsAlertVisibility && entryLocation == null)
			{
				TakeGpsLocation(Xamarin.Essentials.GeolocationAccuracy.Low);
			}
		}
		public IMvxAsyncCommand<Location> SetLocationCommand
		{
			get;
			private set;
		}

		private async Task SetLocation(Location location)
		{
            if (!ReadOnly)
			{
				if (Location == null)
				{
					// Going through the property here raises a Location change when the first
					// point is created.
					Location = new Location();
				}
				// The existing object is edited in place; when it is the same object held as
				// initialLocation, the map centre value changes with it.
				Location.Latitude = location.Latitude;
				Location.Longitude = location.Longitude;
				// A manual point has no accuracy. Because TakeGpsLocation compares accuracies with
				// ">", and a comparison with null is false, a running GPS refinement will not
				// overwrite this point.
				Location.Accuracy = null;
				GPSTime = null;
				LocationSource = JalvaTro.Data.LocationSource.Manual;
				await RaisePropertyChanged("SetCoordinates");
				GpsAlertVisibility = false;
			}
		}

		void SetEdited()
		{
            // New entries stay New so that SaveData still creates them, and Changed stays Changed;
            // only Unchanged and Deleted move to Changed.
            if (_Entry.EditState == EditState.Unchanged || _Entry.EditState == EditState.Deleted)
            {
                _Entry.EditState = EditState.Changed;
            }
		}

		protected override async Task<bool> SaveData()
		{
            
            try
            {
                bool SaveAttachmentError = false;

                // Remembers whether the header existed before this save, which decides below how
                // the parent is refreshed.
                bool hasHeader = ParentDailyLogViewModel.OtherHeader != null;

                if (ParentDailyLogViewModel.OtherHeader == null)
                {
                    // A missing header is only built locally here; the service call in
                    // CreateOtherEntry receives it through Header and OtherHeaderId.
                    CreateOtherHeader(ParentDailyLogViewModel.JalvaTroState.Date);

                }
                else
                {
                    if (ParentDailyLogViewModel.OtherHeader.OtherEntries == null)
                    {
                        ParentDailyLogViewModel.OtherHeader.OtherEntries = new ObservableCollection<OtherEntry>();
                    }
                }

                // Create path: an unsaved new entry still has Id 0. Every other entry goes through
                // the update path.
                if (_Entry == null || (_Entry.EditState == EditState.New && _Entry.Id == 0))
                {
                    // CreateOtherEntry reads drawing, structure node and marks from the current
                    // _Entry, so it must run before _Entry is replaced.
                    var newEntry = await CreateOtherEntry();
                    newEntry.Attachments = _Entry.Attachments;
                    _Entry = newEntry;
                    _Entry.Header = ParentDailyLogViewModel.OtherHeader;
                    if (_Entry.Attachments != null)
                    {
                        // After a create, only attachments in the New state are saved, and they
                        // are saved against the id the service returned.
                        var newAttachments = _Entry.Attachments.Where(x => x.EditState == EditState.New);
                        if (newAttachments.Count() > 0)
                        {
                            await SaveAttachments(_Entry.Attachments, SaveAttachmentError, _Entry.Id);
                        }
                    }
                    try
                    {
                        // Copies the author's picture from the diary's authorised persons; any
                        // failure is swallowed and the entry is still added.
                        var authorPerson = jalvaTroState.Diary.AuthorizedPersons?.FirstOrDefault(p => p.Id == _Entry.AuthorId);
                        if (authorPerson != null)
                        {
                            _Entry.AuthorPicture = authorPerson.PictureData;
                        }
                    }
                    // połykam cichaczem, chodzi jedynie o ustawienie AuthorPiture
                    catch { }
                    ParentDailyLogViewModel.OtherHeader.OtherEntries.Add(_Entry);

                }
                else
                {
                    var updateEntry = await UpdateOtherEntry(_Entry);
                    // The old object is removed before _Entry is replaced, otherwise the
                    // pre-update instance would stay in the header's list.
                    ParentDailyLogViewModel.OtherHeader.OtherEntries.Remove(_Entry);
                    updateEntry.Attachments = _Entry.Attachments;
                    _Entry = updateEntry;
                    if (_Entry.Attachments != null)
                    {
                        // On update, every attachment that is not Unchanged is passed on,
                        // including changed and deleted ones.
                        var newAttachments = _Entry.Attachments.Where(x => x.EditState != EditState.Unchanged);
                        if (newAttachments.Count() > 0)
                        {
                            await SaveAttachments(_Entry.Attachments, SaveAttachmentError, _Entry.Id);
                        }
                    }
                    ParentDailyLogViewModel.OtherHeader.OtherEntries.Add(_Entry);
                    // The header's list is replaced by a fresh collection holding the same
                    // entries.
                    ParentDailyLogViewModel.OtherHeader.OtherEntries = new ObservableCollection<OtherEntry>(ParentDailyLogViewModel.OtherHeader.OtherEntries);
                }
                ParentDailyLogViewModel.ReferencedOtherEntryId = null;
                // An existing header only remaps its list, while a header created by this save
                // makes the parent reload its data.
                if (hasHeader)
                {
                    ParentDailyLogViewModel.RefreshMappedEntryList();
                }
                else
                {
					// Forced, as the day is loaded already: a first entry of the day reloads the section.
					await ParentDailyLogViewModel.RefreshDataRequestAsync(true);
                }
                AddPartnerToHistory(_Entry.Contractor);

            }
            catch(RequireClientTimeForOfflineException e)
            {
                throw e;
            }
			return true;
		}

		protected override bool CancelData()
		{
            _log.Info("CancelData : " + GetType().ToString());
            // Cancelling drops the parent's reference, just as a successful save does.
            ParentDailyLogViewModel.ReferencedOtherEntryId = null;
			return true;
		}

        private void TakeGpsLocation(Xamarin.Essentials.GeolocationAccuracy accuracy)
        {
            // Runs on the thread pool and is not awaited, so callers return before any fix
            // arrives, and properties are raised from that background thread.
            Task.Run(async () =>
            {
                // Each request waits at most 120 seconds for a fix at the given accuracy.
                var location = await GPSService.GetLocationAsync(new GeolocationRequest(accuracy, TimeSpan.FromSeconds(120)));
                if (location != null)
                {
                    // The GPS time is updated for every fix received, even for one that is not
                    // adopted below.
                    GPSTime = location.Timestamp.UtcDateTime;
                }
                // A fix is adopted when no location exists or when its accuracy radius is smaller;
                // a null accuracy on either side makes the comparison false.
                if (location != null &&
                   (entryLocation == null || entryLocation.Accuracy > location.Accuracy))
                {
                    entryLocation = location;
                    LocationSource = JalvaTro.Data.LocationSource.Satellites;
                    initialLocation = location;
                    await RaisePropertyChanged("SetCoordinates");
                    await RaisePropertyChanged("SetMapCenter");
                    // Steps up the accuracy enum, so a start at Low goes Medium, High, then Best.
                    // The chain stops at Best, or earlier when a request brings no fix or no
                    // better one.
                    if (accuracy != GeolocationAccuracy.Best)
                    {
                        TakeGpsLocation(accuracy + 1);
                    }
                }
            });
        }

		protected virtual async Task<OtherEntry> CreateOtherEntry()
		{
			OtherEntry result = new OtherEntry();

			// The new entry takes every editable field from the view model, including drawing and
			// marks held on _Entry.
			FieldsToEntry(result);

			result.Header = ParentDailyLogViewModel.OtherHeader;
			result.OtherHeaderId = ParentDailyLogViewModel.OtherHeader.Id;
			result.IsAuthor = true;
			result.CanChange = true;
			result.CreatedAt = DateTime.UtcNow;
			// The entry returned by the service replaces the local one; the project's
			// RequireClientTime setting is passed along.
			result = await otherService.CreateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, result, JalvaTro.Data.RequiredDataSource.Server, jalvaTroState.Project.RequireClientTime);

			return result;
		}

		private async Task<OtherEntry> UpdateOtherEntry(OtherEntry entry)
		{
			// Writes the fields into the passed object itself, which in SaveData is _Entry, and
			// then the service's returned entry is used instead.
			FieldsToEntry(entry);
			entry = await otherService.UpdateEntryAsync(Section, ParentDailyLogViewModel.JalvaTroState.Date, entry);

			return entry;
		}

		protected void FieldsToEntry(OtherEntry entry)
		{
			entry.Description = _OtherDetailDescription;
			entry.Contractor = _OtherDetailContractor;
			entry.Specification = _OtherDetailSpecification;
			entry.OtherHeaderId = ParentDailyLogViewModel.OtherHeader.Id;
			entry.CategoryId = _OtherEntryCategoryId == 0 ? null : _OtherEntryCategoryId;
			entry.ReferencedOtherEntryId = ReferencedOtherEntryId;
			// Drawing, structure node and marks come from _Entry because the selection methods
			// write them there directly; when entry is _Entry these assignments change nothing.
			entry.DrawingId = _Entry.DrawingId;
			entry.Drawing = _Entry.Drawing;
			entry.StructureNodeId = _Entry.StructureNodeId;
			entry.StructureNodeName = _Entry.StructureNodeName;
			entry.StructureNodeFullName = _Entry.StructureNodeFullName;
			entry.Marks = _Entry.Marks;
			if (Location == null)
			{
                entry.Location = null;
			}
			else
			{
				// The map point is converted to the stored location type together with its source
				// and GPS time; with no point the stored location is cleared.
				entry.Location = new DeltaLocation()
				{
					Latitude = Location.Latitude,
					Longitude = Location.Longitude,
					Accuracy = Location.Accuracy,
					Source = LocationSource,
					GPSTime = gpsTime
				};
			}
		}

		protected void CreateOtherHeader(DateTime date)
		{
			OtherHeader result = new OtherHeader();
			result.Date = date;
			result.SectionId = Section.Id;
			result.Description = "";
			// The header id is computed from the section id and the date rather than taken from a
			// service.
			result.Id = SectionDateToId.ToInt(result.SectionId, result.Date);
			result.OtherEntries = new ObservableCollection<OtherEntry>();
			ParentDailyLogViewModel.OtherHeader = result;
		}

		public object SelectedStructureNodeObject
		{
			get { return _SelectedStructureNodeObject; }
			private set
			{
                _SelectedStructureNodeObject = value;
				// The cast needs a StructureNode. The update runs on an unawaited task with no
				// StructureNodeName notification, so the change raised on the next line can come
				// before _Entry is updated.
				new Task(async () => { await SetSelectedStructureNode((StructureNode)value, false); }).Start();
				RaisePropertyChanged("SelectedStructureNodeObject");
			}
		}

		public string CurrentStructureNodeTextHint
		{
			get { return _currentStructureNodeTextHint; }
			set
			{
				this._log.Warn("Partial Text Value Sent value=", value);
				_currentStructureNodeTextHint = value;

				if (_currentStructureNodeTextHint != null)
				{
                    // Case-insensitive substring match on the full name. For example, "floor"
                    // matches "Building A / Floor 2", and an empty hint matches every node. The
                    // list must have been loaded by Initialize first.
                    var list = AutoCompleteStructureNodesList
                             .Where(i =>
                                 (i.FullName ?? "").ToUpper().Contains(_currentStructureNodeTextHint.ToUpper())
                             );

					if (list.Count() > 0)
						this.AutoCompleteStructureNodesSuggestions = list.ToList();
					else
						SetSuggestionsStructureNodesEmpty();
				}
				else
                {
                    SetSuggestionsStructureNodesEmpty();
				}
			}
		}

		/// <summary>
		/// stan normalny
		/// </summary>
		void SetSuggestionsStructureNodesEmpty()
		{
			// A new list instance is assigned so that the setter raises a change for the view.
			AutoCompleteStructureNodesSuggestions = new List<StructureNode>();
		}


		/// <summary>
		/// podpowiedzi do autocomplete
		/// </summary>
		public List<StructureNode> AutoCompleteStructureNodesSuggestions
		{
			get
			{
				// The getter never returns null, so views can bind to it before any search has
				// run.
				if (_autoCompleteStructureNodesSuggestions == null)
					_autoCompleteStructureNodesSuggestions = new List<StructureNode>();
				return _autoCompleteStructureNodesSuggestions;
			}
			set
			{
				_autoCompleteStructureNodesSuggestions = value;
				RaisePropertyChanged("AutoCompleteStructureNodesSuggestions");
			}

		}
		private List<StructureNode> _autoCompleteStructureNodesSuggestions = new List<StructureNode>();








		public object SelectedObject
		{
			get { return _SelectedObject; }
			private set
			{
				_SelectedObject = value;
                // The picked item's text becomes the contractor through its setter.
                OtherDetailContractor = value.ToString();
				RaisePropertyChanged("SelectedObjectEntry");
			}
		}

		public string CurrentTextHintContractor
		{
			get { return _currentTextHintContractor; }
			set
			{
				this._log.Warn("Partial Text Value Sent {0}", value);

				// Input is ignored until the history is initialised, and repeating the same text
				// does nothing.
				if (HistoryIsInitialized && _currentTextHintContractor != value)
				{
					_currentTextHintContractor = value;


					if (!String.IsNullOrEmpty(_currentTextHintContractor))
					{
						SetSuggestionsEmpty();
						// Case-insensitive prefix match. For example, "ab" matches "ABC Ltd" but
						// not "Cab Co". The query is lazy and runs inside the task below, so it
						// uses the hint as it stands when the task runs.
						var list = ContractorAutoCompleteList
									.Where(i =>
											(i.Text ?? "").ToUpper().StartsWith(_currentTextHintContractor.ToUpper())
									);

						if (list.Count() > 0)
							new Task(async () => { await Task.Delay(5);  AutoCompleteSuggestions = list.ToList(); }).Start();
						else
							new Task(async () => { await Task.Delay(50); SetSuggestionsEmpty(); }).Start();
					}
					else
                    {
                        SetSuggestionsEmpty();
					}
				}
			}
		}

		/// <summary>
		/// stan normalny
		/// </summary>
		void SetSuggestionsEmpty()
		{
			AutoCompleteSuggestions = new List<TextObject>();
		}


		/// <summary>
		/// podpowiedzi do autocomplete
		/// </summary>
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
				RaisePropertyChanged("AutoCompleteSuggestions");
			}

		}
		private List<TextObject> _autoCompleteSuggestions = new List<TextObject>();

		private void FillAutoCompleteListSpecifications(List<string> specifications)
		{
			AutoCompleteList2.Clear();
			// Keeps the first occurrence and drops blank strings and exact, case-sensitive
			// duplicates. For example, ["A", "", "A", "a"] gives A and a.
			foreach (var item in specifications)
			{
				if(AutoCompleteList2.FirstOrDefault(i => i.Text == item) == null && !String.IsNullOrWhiteSpace(item))
					AutoCompleteList2.Add(new TextObject(item));
			}
		}


		public object SelectedObject2
		{
			get { return _SelectedObject2; }
			private set
			{
				_SelectedObject2 = value;
				// The picked item's text becomes the specification through its setter.
				OtherDetailSpecification = value.ToString();
				RaisePropertyChanged("SelectedObject2");
			}
		}

		public string CurrentTextHint2
		{
			get { return _currentTextHint2; }
			set
			{
				this._log.Warn("Partial Text Value Sent {0}", value);

				if (HistoryIsInitialized)
				{
					if (_currentTextHint2 != value)
					{
						_currentTextHint2 = value;
						// A blank hint clears the suggestions without querying the service.
						if (string.IsNullOrWhiteSpace(_currentTextHint2))
						{
							SetSuggestionsEmpty2();
							FilterAutoComplete2();
						}
						else
						{
							// Each non-blank change starts a service query on an unawaited task;
							// its result replaces the shared list and is shown unfiltered, and
							// failures only show a toast.
							new Task(async () =>
							{
								try
								{
									// The field is read when the task runs, so a later keystroke
									// can already have changed the hint being sent.
									var specifications = await otherService.GetOtherEntrySpecificationsAsync(Section, _currentTextHint2);

									FillAutoCompleteListSpecifications(specifications);
									FilterAutoComplete2();
								}
								catch
								{
									deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
								}
							}).Start();
						}
					}
				}
			}
		}

		private void FilterAutoComplete2()
		{
			// Checked when called, so a hint that became blank while a query ran clears the
			// suggestions instead of showing them.
			if (!string.IsNullOrWhiteSpace(_currentTextHint2))
			{
				AutoCompleteSuggestions2 = AutoCompleteList2.ToList();
            }
			else
			{
				SetSuggestionsEmpty2();
			}
			RaisePropertyChanged("AutoCompleteSuggestions2");
		}

		/// <summary>
		/// stan normalny
		/// </summary>
		private void SetSuggestionsEmpty2()
		{
			// The list is replaced only when it holds items, so repeated clears do not raise
			// notifications.
			if (AutoCompleteSuggestions2 == null || AutoCompleteSuggestions2.Count > 0)
				AutoCompleteSuggestions2 = new List<TextObject>();
		}


		/// <summary>
		/// podpowiedzi do autocomplete
		/// </summary>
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
				RaisePropertyChanged("AutoCompleteSuggestions2");
			}
		}
		private List<TextObject> _autoCompleteSuggestions2 = new List<TextObject>();


		public IMvxAsyncCommand SelectStructureNodeCommand
		{
			get;
			private set;
		}

		private async Task SelectStructureNode()
		{
            StructureNode result = null;

            try
            {
                // When navigation throws, result stays null and SetSelectedStructureNode ignores
                // it.
                result = await NavigationService.Navigate<JalvaTro.Core.ViewModels.StructureNodesTreeViewModel, Project, StructureNode>(jalvaTroState.Project);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await deltaUserDialogService.ToastAsync(GetResourceString("structureNode_SelectNodeError"));
            }

            await SetSelectedStructureNode(result);
            await RaisePropertyChanged(nameof(SelectStructureNode));
		}

		public IMvxAsyncCommand SelectStructureNodeQrCommand
		{
			get;
			private set;
		}

		private async Task SelectStructureNodeQr()
		{
            
		}

		private async Task SetSelectedStructureNode(StructureNode node, bool raiseStructureNodePropertyChanged = true)
		{
			if (node != null)
			{
                _Entry.StructureNodeId = node.Id;
                // The backing field is written directly, so the name is only raised when
                // raiseStructureNodePropertyChanged is set.
                this.structureNodeName = node.FullName;
                _Entry.StructureNodeFullName = StructureNodeName;

				//szukamy najbliższego widoku, które jest w danym StructureNodzie lub w najbliższym wyżej
				Drawing defaultDrawing = null;
				
				var currentNode = node;
				// Walks from the node toward the root until a node with drawings is found, or
				// until a node without a ParentId ends the search with no drawing.
				while (defaultDrawing == null)
				{
					if (currentNode.Drawings.Count > 0)
					{
						// The default drawing wins and ties go to the lowest id, because the
						// stable second sort keeps the id order. For example, ids 7, 3 and 9 with
						// 9 as default give 9; with no default they give 3.
						defaultDrawing = currentNode.Drawings.OrderBy(o => o.Id).OrderByDescending(o => o.IsDefault).First();
					}
					else
					{
						if (currentNode.ParentId == null)
							break;

						// Parent nodes are read from the local store.
						currentNode = await structureNodeService.GetStructureNodeAsync(jalvaTroState.Project.Id, (int)currentNode.ParentId, JalvaTro.Data.RequiredDataSource.Local);
					}
				}
				
				if (defaultDrawing != null)
                {
                    // The drawing is replaced only when it differs, so marks on the current
                    // drawing survive a node change that keeps the same drawing.
                    if (defaultDrawing?.Id != _Entry.DrawingId)
                    {
                        _Entry.DrawingId = defaultDrawing.Id;
                        _Entry.Drawing = defaultDrawing;
                        // Marks are cleared because they were placed on the previous drawing.
                        _Entry.Marks.Clear();
                        await GetDrawingPreview();
						await RefreshDrawingControlsVisibility();
					}
				}
                
				SetEdited();
                if (raiseStructureNodePropertyChanged)
                {
                    await RaisePropertyChanged("StructureNodeName");
                }
				await RaisePropertyChanged("_Entry");
			}
		}

		private async Task RefreshDrawingControlsVisibility()
		{
			await RaisePropertyChanged("HasDrawing");
			await RaisePropertyChanged("DrawingVisibility");
			await RaisePropertyChanged("AddDrawingVisibility");
		}

		protected override void ProcessValidationError()
		{
			RaisePropertyChanged("OtherDetailDescriptionErrorMsg");
			RaisePropertyChanged("OtherDetailContractorErrorMsg");
			RaisePropertyChanged("OtherDetailSpecificationErrorMsg");
            RaisePropertyChanged("OtherDetailCategoryErrorMsg");
			RaisePropertyChanged("OtherDetailLocationErrorMsg");
            // At most one alert is shown, and a location error takes precedence over a drawing
            // error; the alert is not awaited.
            if (!Validator.Validate(nameof(Location)).IsValid)
            {
                deltaUserDialogService.AlertAsync(Validator.GetResult(nameof(Location)).ErrorList.First().ErrorText);
            }
			else if (!Validator.Validate(nameof(_Entry.DrawingId)).IsValid)
			{
                deltaUserDialogService.AlertAsync(Validator.GetResult(nameof(_Entry.DrawingId)).ErrorList.First().ErrorText);
			}
		}

		public string OtherDetailDescriptionErrorMsg
		{
			get
			{
				return PropertyIsValidText(() => OtherDetailDescription);
			}
		}

		public string OtherDetailContractorErrorMsg
		{
			get
			{
				return PropertyIsValidText(() => OtherDetailContractor);
			}
		}

		public string OtherDetailSpecificationErrorMsg
		{
			get
			{
				return PropertyIsValidText(() => OtherDetailSpecification);
			}
		}

        public string OtherDetailCategoryErrorMsg
        {
            get
            {
                // Keyed by SelectedCategory, the same name under which the category rule is
                // registered.
                return PropertyIsValidText(() => SelectedCategory);
            }
        }

		public string OtherDetailLocationErrorMsg
		{
			get
			{
				return PropertyIsValidText(() => Location);
			}
		}


		public DrawingPreviewViewModel DrawingPreviewViewModel 
		{
			get;
			set;
		}

		/// <summary>
		/// A plain auto-property, so GetDrawingPreview raises its change by name.
		/// </summary>
		public bool PreviewLoading
		{
			get;
			set;
		}

		/// <summary>
		/// The drawing preview with the entry's marks; raised by name once it is loaded.
		/// </summary>
		public byte[] Preview
		{
			// Null-safe, so it yields null when there is no preview view model.
			get { return DrawingPreviewViewModel?.Preview; }
		}

		private async Task GetDrawingPreview()
		{
			PreviewLoading = true;
			await RaisePropertyChanged("PreviewLoading");
			// The preview is drawn with the entry's marks, so it has to be rebuilt after marks or
			// the drawing change.
			await DrawingPreviewViewModel.GetDrawingPreviewWithMarks(_Entry);
			PreviewLoading = false;
			await RaisePropertyChanged("PreviewLoading");
			await RaisePropertyChanged("Preview");
		}

		public IMvxAsyncCommand AddDrawingCommand
		{
			get;
			private set;
		}

		private async Task AddDrawing()
		{
			try
			{
                var result = await NavigationService.Navigate<JalvaTro.Core.ViewModels.DrawingsListViewModel, Drawing, Drawing>(new Drawing() { Project = jalvaTroState.Project });
				// A null result from the list keeps the current drawing and marks.
				if (result != null)
                {
					_Entry.DrawingId = result.Id;
					_Entry.Drawing = result;
					if (_Entry.Marks != null)
					{
						_Entry.Marks.Clear();
					}
					SetEdited();
					await GetDrawingPreview();
				}
				// Raised even when nothing was picked, which keeps the drawing controls in step.
				await RaisePropertyChanged("HasDrawing");
				await RaisePropertyChanged("DrawingVisibility");
			}
			finally
			{
				// Hides any loading indicator, even when navigation throws.
				deltaUserDialogService.HideLoading();
			}
		}

		public IMvxAsyncCommand ShowDrawingMenuCommand
		{
			get;
			private set;
		}

		private async Task ShowDrawingMenu()
		{
            String[] actions;
            String deleteButton = null;

            // Only the author is offered Change and Delete; other users can only view the drawing.
            if (_Entry.IsAuthor)
            {                
                actions = new String[] { GetResourceString("common_Show"), GetResourceString("button_change") };
                deleteButton = GetResourceString("common_Delete");
            }
            else
            {
                actions = new String[] { GetResourceString("common_Show") };
            }
            // The delete button text is null for non-authors, so the sheet shows no destructive
            // option to them.
            var menu = await UserDialogs.Instance.ActionSheetAsync(GetResourceString("ticket_Drawing"), GetResourceString("common_Cancel"), deleteButton, null, actions);

			// The chosen action is matched by its localised text.
			if (menu == GetResourceString("common_Show"))
			{
				if (_Entry.Marks.Count == 0)
				{
					// With no marks the drawing opens centred, at relative point (0.5, 0.5).
					await ShowDrawingAtPosition(new PointF(0.5f, 0.5f));
				}
				else
				{
					if(_Entry.Drawing == null)
						_Entry.Drawing = await drawingService.GetDrawingAsync(jalvaTroState.Project.Id, (int)_Entry.DrawingId, JalvaTro.Data.RequiredDataSource.Local);
					// The first mark's pixel position is turned into a relative point. For
					// example, Left 300 and Top 200 on a 1200×800 drawing give (0.25, 0.25).
					await ShowDrawingAtPosition(new PointF((float)_Entry.Marks[0].Left / _Entry.Drawing.Width, (float)_Entry.Marks[0].Top / _Entry.Drawing.Height));
				}
			}
			else if (menu == GetResourceString("button_change"))
			{
				// Change reuses AddDrawing, and the entry is marked edited even when no new
				// drawing was picked.
				await AddDrawingCommand.ExecuteAsync();
                SetEdited();
			}
			else if (menu == GetResourceString("common_Delete"))
			{
				// Deleting clears the drawing id, the drawing and its marks together.
				_Entry.DrawingId = null;
				_Entry.Drawing = null;
				_Entry.Marks.Clear();
				await RaisePropertyChanged("HasDrawing");
				await RaisePropertyChanged("DrawingVisibility");
                // Deleting the drawing marks the entry edited through SetEdited, so a New entry
                // stays New.
                SetEdited();
			}
		}


		public IMvxAsyncCommand<PointF> ShowDrawingAtPositionCommand
		{
			get;
			private set;
		}

		private async Task ShowDrawingAtPosition(PointF point)
		{
            // The viewer gets the entry's marks, its edit state and whether editing is allowed.
            var result = await NavigationService.Navigate<GalroVan.Core.ViewModels.DrawingViewModel, GalroVan.Core.ViewModels.EntryWithDrawingPosition, JalvaTro.Core.ViewModels.Drawings.DrawingViewModelResult>(
				new EntryWithDrawingPosition()
				{
					Project = jalvaTroState.Project,
					Drawing = _Entry.Drawing,
					Marks = _Entry.Marks,
					Point = point,
					CanEdit = !ReadOnly,
					EditState = _Entry.EditState
				});
			if (result.Edited)
			{
				SetEdited();
			}
			// Marks are always taken from the viewer's result, but the entry is only marked edited
			// when the viewer reports an edit.
			_Entry.Marks = result.Marks;
			await RaisePropertyChanged("AttachmentsPreview");
			// The preview is rebuilt only when a drawing is loaded.
			if(_Entry.Drawing != null)
				await GetDrawingPreview();
		}
	}
}

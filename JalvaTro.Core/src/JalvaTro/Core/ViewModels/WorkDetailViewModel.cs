/*
 * Drives the screen for one work entry of a daily log. Initialize copies the entry into editable
 * bound properties; ViewAppeared registers validation rules and loads lookups, attachment previews
 * and the drawing preview; SaveData writes the properties back through the work service. The
 * location comes either from a GPS fix, refined in background steps of rising accuracy, or from a
 * manual map pick. Picking a structure node can attach a drawing found by walking up the node's
 * parents. Contractor, unit, cost item and structure node fields each offer autocomplete, and the
 * entry held in _Entry is the state every part reads and marks edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using GalroVan.Core;
using GalroVan.Core.Classes;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Services;
using JalvaTro.Core.Services.Implementations;
using JalvaTro.Data.Models.Day.Work;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Core.ViewModels.Drawings;
using GalroVan.Core.Services;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Edits one WorkEntry inside a parent WorkDailyLogViewModel, reached through
    /// ParentDailyLogViewModel, which owns the work header the entry is saved into.
    /// </summary>
    public class WorkDetailViewModel : AttachmentsDetailBaseViewModel<WorkDailyLogViewModel, Data.WorkEntry>
    {
        /// <summary>
        /// Creates and updates entries on the server, loads the unit lookups and searches units as
        /// the user types.
        /// </summary>
        IWorkService workService;
        /// <summary>
        /// Searches cost estimate items of the current diary for the cost item autocomplete.
        /// </summary>
        ICostEstimateService costEstimateService;

        /// <summary>
        /// Loads the project's structure nodes for autocomplete and fetches parent nodes while
        /// looking for a drawing.
        /// </summary>
        IStructureNodeService structureNodeService;

        /// <summary>
        /// Loads an entry's drawing from local storage when the view appears or when the drawing
        /// menu needs its size.
        /// </summary>
        IDrawingService drawingService;

        /// <summary>
        /// Editable copies of the entry's fields. FieldsToEntry copies them back during SaveData,
        /// so the entry's own text fields stay unchanged until saving.
        /// </summary>
        private double? _WorkDetailQuantity;
        private string _WorkDetailUnit;
        private string _WorkDetailDescription = "";
        private string _WorkDetailContractor = "";
        private string costEstimateItemName;
        /// <summary>
        /// Lookups fetched in ViewAppeared. When the unit hint is cleared, CurrentTextHint2 refills
        /// the unit list from its Units, so this must have been loaded first.
        /// </summary>
        WorkEntryLookupsModel workEntryLookupsModel;

        /// <summary>
        /// Shared app state giving the current project (id, coordinates, RequireClientTime) and the
        /// diary used for cost item searches.
        /// </summary>
        JalvaTroState jalvaTroState;

        /// <summary>
        /// Passes the shared services to the base class and keeps the work-specific ones. All lists
        /// and commands are built here, so they exist before Initialize or any binding runs.
        /// </summary>
        public WorkDetailViewModel(IMvxNavigationService navigationService,
                                   ConnectivityService connectivityService,
                                   IWorkService workService,
                                   IEntryAttachmentService entryAttachmentService,
                                   IAttachmentService attachmentService,
                                   IDocumentViewer documentViewer,
                                   IDeltaUserDialogService deltaUserDialogService,
                                   IMvxLogProvider logProvider,
                                   StartAppState startAppState,
                                   ISettings settings,
                                   JalvaTroState jalvaTroState,
                                   IGPSService GPSService,
                                   IDrawingService drawingService,
                                   ICostEstimateService costEstimateService,
                                   IStructureNodeService structureNodeService)
            : base(navigationService,
                   connectivityService,
                   entryAttachmentService,
                   attachmentService,
                   documentViewer,
                   deltaUserDialogService,
                   logProvider,
                   startAppState,
                   settings)
        {
            this.workService = workService;
            this.jalvaTroState = jalvaTroState;
            this.GPSService = GPSService;
            this.drawingService = drawingService;
            this.costEstimateService = costEstimateService;
            this.structureNodeService = structureNodeService;

            // The contractor and unit lists are static fields shared by every instance of this
            // view model, and each construction replaces them with new empty collections.
            ContractorAutoCompleteList = new ObservableCollection<TextObject>();
            AutoCompleteList2 = new ObservableCollection<TextObject>();
            AutoCompleteListCostEstimateItem = new ObservableCollection<CostEstimateItem>();

            // Each command wraps a private method below; the views bind to the commands rather
            // than to the methods.
            SetGPSCommand = new MvxAsyncCommand(SetGPS);
            TurnOnGpsCommand = new MvxAsyncCommand(TurnOnGpsAndGetLocation);
            SetLocationCommand = new MvxAsyncCommand<Location>(SetLocation);
            GetNewGpsLocationCommand = new MvxAsyncCommand(GetNewGpsLocation);
            SelectStructureNodeCommand = new MvxAsyncCommand(SelectStructureNode);
            SelectStructureNodeQrCommand = new MvxAsyncCommand(SelectStructureNodeQr);
            ShowDrawingAtPositionCommand = new MvxAsyncCommand<PointF>(ShowDrawingAtPosition);
            AddDrawingCommand = new MvxAsyncCommand(AddDrawing);
            ShowDrawingMenuCommand = new MvxAsyncCommand(ShowDrawingMenu);

            // The drawing preview is tied to the project that is current in the shared state at
            // construction time.
            DrawingPreviewViewModel = new DrawingPreviewViewModel(jalvaTroState.Project, drawingService, deltaUserDialogService);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can show map.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can show map; otherwise, <c>false</c>.
        /// </value>
        public bool MapButtonVisibility
        {
            // The map button shows only while the map is still hidden, the entry is editable and
            // the Location section field is not Hidden. MapVisibility's setter raises this
            // property, so the button disappears once the map opens.
            get
            {
                if (!mapVisibility && !ReadOnly)
                {
                    var field = Section.Fields.FirstOrDefault(p => p.Name == "Location");
                    return field.Mode != SectionFieldMode.Hidden;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can show AddDrawing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can show AddDrawing; otherwise, <c>false</c>.
        /// </value>
        public bool AddDrawingVisibility
        {
            // Adding a drawing is offered only when none is attached and the entry is editable. A
            // section without a Drawing field counts as not hidden, because a null field makes the
            // comparison true.
            get
            {
                if (!HasDrawing && !ReadOnly)
                {
                    var field = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");
                    
                    return field?.Mode != SectionFieldMode.Hidden;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can show Drawing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can show Drawing; otherwise, <c>false</c>.
        /// </value>
        public bool DrawingVisibility
        {
            // The drawing area shows when a drawing is attached and the Drawing field is not
            // hidden; a missing field is again treated as visible.
            get
            {
                var field = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");

                return (field?.Mode != SectionFieldMode.Hidden) && HasDrawing;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can show StructureNode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can show StructureNode; otherwise, <c>false</c>.
        /// </value>
        public bool StructureNodeVisibility
        {
            // This checks the Drawing section field rather than a field of its own, so the
            // structure node area follows the Drawing field's mode.
            get
            {
                var field = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");

                return field?.Mode != SectionFieldMode.Hidden;
            }
        }

        public bool StructureNodeControlsVisibility
        {
            // Same test as StructureNodeVisibility, plus CanEditFields from the base class, so the
            // picking controls hide on entries that cannot be edited.
            get
            {
                var field = Section.Fields.FirstOrDefault(p => p.Name == "Drawing");

                return (field?.Mode != SectionFieldMode.Hidden) && CanEditFields;
            }
        }

        public bool HasDrawing
        {
            // A drawing counts as attached by its id alone. _Entry.Drawing may still be unloaded,
            // which is why ViewAppeared and ShowDrawingMenu fetch it.
            get
            {
                return _Entry.DrawingId != null;
            }
        }

        public bool HasAttachments
        {
            get
            {
                // Reads the live attachment collection, which Initialize creates when it is
                // missing.
                return _Entry.Attachments.Count > 0;
            }
        }

        public string WorkDetailDescriptionErrorMsg
        {
            get
            {
                // The error text comes from the base class for the rule registered under the same
                // name in ViewAppeared. ProcessValidationError raises these five properties so the
                // view rereads them.
                return PropertyIsValidText(() => WorkDetailDescription);
            }
        }

        public string WorkDetailContractorErrorMsg
        {
            get
            {
                return PropertyIsValidText(() => WorkDetailContractor);
            }
        }

        public string WorkDetailQuantityErrorMsg
        {
            get
            {
                return PropertyIsValidText(() => WorkDetailQuantity);
            }
        }

        public string WorkDetailUnitErrorMsg
        {
            get
            {
                return PropertyIsValidText(() => WorkDetailUnit);
            }
        }

        public string CostEstimateItemNameErrorMsg
        {
            get
            {
                return PropertyIsValidText(() => WorkDetailCostEstimateItemName);
            }
        }

        public string WorkDetailDescription
        {
            get { return _WorkDetailDescription; }
            set
            {
                // Capitalizes only when the field is empty and a value of two or more characters
                // arrives at once, as when Initialize loads it or text is pasted. Example: an
                // empty field receiving "concrete" stores "Concrete". Typing "c" stores "c"
                // unchanged; after that the field is no longer empty, so "co" is not touched.
                if (string.IsNullOrEmpty(_WorkDetailDescription) && (value?.Length > 1))
                {
                    value = char.ToUpper(value[0]) + value.Substring(1);
                }

                SetProperty(ref _WorkDetailDescription, value);
            }
        }

        public string WorkDetailContractor
        {
            get { return _WorkDetailContractor; }
            set
            {
                SetProperty(ref _WorkDetailContractor, value);
            }
        }


        public double? WorkDetailQuantity
        {
            get { return _WorkDetailQuantity; }
            set { SetProperty(ref _WorkDetailQuantity, value); }
        }

        public string WorkDetailUnit
        {
            get => _WorkDetailUnit;
            set
            {
                SetProperty(ref _WorkDetailUnit, value);
            }
        }

        public string WorkDetailCostEstimateItemName {
            get => costEstimateItemName;
            set {
                SetProperty(ref costEstimateItemName, value);
            }
        }

        /// <summary>
        /// Backing field for Location. Several methods write this field directly, which skips the
        /// change notification, and raise "SetCoordinates" for the map instead.
        /// </summary>
        private Location entryLocation;

        public Location Location
        {
            get
            {
                return entryLocation;
            }
            set
            {
                SetProperty(ref entryLocation, value);
            }
        }

        /// <summary>
        /// The point the map centers on. Initialize falls back to the project's coordinates, or to
        /// fixed coordinates, when the entry has no location.
        /// </summary>
        private Location initialLocation;

        public Location InitialLocation
        {
            get { return initialLocation; }
            set { SetProperty(ref initialLocation, value); }
        }

        /// <summary>
        /// Saved with the location: Satellites for a GPS fix, Manual for a map pick, or whatever
        /// source the loaded entry carried.
        /// </summary>
        private LocationSource? locationSource;

        public LocationSource? LocationSource
        {
            get => locationSource;
            set
            {
                SetProperty(ref locationSource, value);
            }
        }

        /// <summary>
        /// Time of the last GPS fix. FieldsToEntry saves it with the location, and a manual pick
        /// clears it.
        /// </summary>
        private DateTimeOffset? gpsTime;

        public DateTimeOffset? GPSTime
        {
            get => gpsTime;
            set => SetProperty(ref gpsTime, value);
        }

        private bool mapVisibility = false;

        public bool MapVisibility
        {
            get { return mapVisibility; }
            set { 
                SetProperty(ref mapVisibility, value);
                RaisePropertyChanged(() => MapButtonVisibility);
            }
        }

        private bool gpsAlertVisibility = false;

        public bool GpsAlertVisibility
        {
            // The alert shows only while no location is set, so any location, even a manual one,
            // hides it whatever the stored flag says.
            get => gpsAlertVisibility && Location == null;
            set => SetProperty(ref gpsAlertVisibility, value);
        }

        private IGPSService GPSService;

        public IMvxAsyncCommand SetGPSCommand { get; private set; }

        private async Task SetGPS()
        {
            // The map opens first, so it appears even when GPS turns out to be unusable and the
            // alert shows instead.
            MapVisibility = true;

            // GPS counts as usable only when the location service is on and permission is granted.
            // Permission is queried only when the service is on.
            var gpsAvailable = GPSService.IsGpsAvailable();
            if (gpsAvailable)
                gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
            GpsAlertVisibility = !gpsAvailable;

            if (!GpsAlertVisibility && Location == null)
            {
                // Starts at low accuracy without awaiting, and TakeGpsLocation keeps refining in
                // the background. An existing location, including one loaded with the entry, is
                // left alone.
                TakeGpsLocation(GeolocationAccuracy.Low);
            }
        }

        public IMvxAsyncCommand TurnOnGpsCommand { get; private set; }

        private async Task TurnOnGpsAndGetLocation()
        {
            // Availability is checked again after the settings and permission prompts, because the
            // user may have declined either one.
            await TurnOnGps();

            var gpsAvailable = GPSService.IsGpsAvailable();
            if (gpsAvailable)
                gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
            GpsAlertVisibility = !gpsAvailable;

            if (!GpsAlertVisibility)
            {
                // Goes through the same command as the map button, which also opens the map.
                await SetGPSCommand.ExecuteAsync();
            }
        }

        private async Task TurnOnGps()
        {
            try
            {
                // If the location service is off, the system settings open and the alert waits for
                // the user before the permission check below.
                if (!GPSService.IsGpsAvailable())
                {
                    GPSService.OpenSettings();
                    await deltaUserDialogService.AlertAsync(GetResourceString("gps_SetLocationService"));
                }

                // Permission is requested only when the service is now on and permission is not
                // yet granted.
                var requestPermission = GPSService.IsGpsAvailable();
                if(requestPermission)
                    requestPermission = (await GPSService.GPSPermitssionStatus()) != PermissionStatus.Granted;
                if (requestPermission)
                {
                    await GPSService.GetGPSPermitssions();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the prompts is reported as denied GPS; the caller then rechecks
                // availability itself.
                deltaUserDialogService.Toast(GetResourceString("gps_Denied"));
            }
        }

        public IMvxAsyncCommand GetNewGpsLocationCommand { get; private set; }
        private async Task GetNewGpsLocation()
        {
            // Clears the backing field rather than the property, so the location is null for the
            // check below without a Location change; "ClearCoordinates" tells the view to remove
            // the marker.
            entryLocation = null;
            LocationSource = null;
            GPSTime = null;
            
            await RaisePropertyChanged("ClearCoordinates");

            var gpsAvailable = GPSService.IsGpsAvailable();
            if (gpsAvailable)
                gpsAvailable = (await GPSService.GPSPermitssionStatus()) == PermissionStatus.Granted;
            GpsAlertVisibility = !gpsAvailable;

            // With the location just cleared, a fresh low-accuracy fix starts whenever GPS is
            // usable.
            if (!GpsAlertVisibility && Location == null)
            {
                TakeGpsLocation(GeolocationAccuracy.Low);
            }
        }

        public IMvxAsyncCommand<Location> SetLocationCommand { get; private set; }
        private async Task SetLocation(Location location)
        {
            // Map picks are ignored on read-only entries.
            if (!ReadOnly)
            {
                // An existing Location object is changed in place, so its setter does not run and
                // "SetCoordinates" is raised by hand below.
                if (Location == null)
                    Location = new Location();

                Location.Latitude = location.Latitude;
                Location.Longitude = location.Longitude;
                // A manual point has no accuracy. A null accuracy makes the comparison in
                // TakeGpsLocation false, so a background GPS fix still running will not overwrite
                // the pick.
                Location.Accuracy = null;
                GPSTime = null;
                LocationSource = JalvaTro.Data.LocationSource.Manual;

                await RaisePropertyChanged("SetCoordinates");

                // The getter already hides the alert once any location is set; the flag is cleared
                // as well.
                GpsAlertVisibility = false;
            }
        }

        private void SetEdited()
        {
            // Only an Unchanged entry becomes Changed. A New entry keeps its state, so SaveData
            // still takes the create path for it.
            if (_Entry.EditState == GalroVan.Data.Classes.EditState.Unchanged
                    || _Entry.EditState == GalroVan.Data.Classes.EditState.Unchanged)
            {
                _Entry.EditState = GalroVan.Data.Classes.EditState.Changed;
            }
        }

        private void TakeGpsLocation(GeolocationAccuracy accuracy)
        {
            // Runs on a pool thread and is not awaited, so callers return at once and the property
            // changes are raised from that thread.
            Task.Run(async () =>
            {
                // Each attempt waits up to 120 seconds for a fix at the given accuracy.
                var newLocation = await GPSService.GetLocationAsync(new GeolocationRequest(accuracy, TimeSpan.FromSeconds(120)));

                if (newLocation != null)
                    GPSTime = newLocation.Timestamp.UtcDateTime;
                // A fix replaces the location when none is set or when it is more precise (a
                // smaller accuracy value); a null accuracy on either side fails the comparison.
                // The GPS time above is updated for every fix, including one that is not kept.
                if (newLocation != null && (Location == null || Location.Accuracy > newLocation.Accuracy))
                {
                    entryLocation = newLocation;
                    LocationSource = JalvaTro.Data.LocationSource.Satellites;
                    initialLocation = newLocation;

                    await RaisePropertyChanged("SetCoordinates");
                    await RaisePropertyChanged("SetMapCenter");

                    // Steps up through GeolocationAccuracy (Low, Medium, High, Best) only after an
                    // improving fix. Example: Low gives 50 m and is kept, Medium gives 20 m and is
                    // kept, High gives 30 m, is dropped, and the chain stops. A null fix also ends
                    // the chain.
                    if (accuracy != GeolocationAccuracy.Best)
                        TakeGpsLocation(accuracy + 1);
                }
            });
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override async Task Initialize()
        {
            // When an entry was supplied, its fields are copied into the editable properties.
            // Otherwise a blank New entry is created, authored and changeable by this user, with
            // an empty mark list.
            if (_Entry != null)
            {
                WorkDetailDescription = _Entry.Description;
                WorkDetailContractor = _Entry.Contractor;
                WorkDetailQuantity = _Entry.Quantity;
                WorkDetailUnit = _Entry.Unit;
                StructureNodeName = _Entry.StructureNodeFullName;
                WorkDetailCostEstimateItemName = _Entry.CostEstimateItemName;

                if (_Entry.Location != null)
                {
                    // Latitude and Longitude are read with .Value, so a stored location must carry
                    // both. The stored location also becomes the map center.
                    entryLocation = new Location(_Entry.Location.Latitude.Value, _Entry.Location.Longitude.Value);
                    entryLocation.Accuracy = _Entry.Location.Accuracy;
                    GPSTime = _Entry.Location.GPSTime;
                    LocationSource = _Entry.Location.Source;
                    initialLocation = entryLocation;
                   

                    await this.RaisePropertyChanged("SetCoordinates");
                    await this.RaisePropertyChanged("SetMapCenter");

                    // The map opens at once for a stored location, unless the Location field is
                    // hidden.
                    var field = Section.Fields.FirstOrDefault(p => p.Name == "Location");

                    MapVisibility = (field.Mode != SectionFieldMode.Hidden);
                }
            }
            else
            {
                _Entry = new Data.WorkEntry
                {
                    EditState = GalroVan.Data.Classes.EditState.New,
                    IsAuthor = true,
                    CanChange = true,
                    Marks = new ObservableCollection<IDrawingMark>()
                };
            }
                   
            // Raised by name for views that bind to the entry itself.
            await this.RaisePropertyChanged(nameof(_Entry));

            // Without a stored location, the map centers on the project's coordinates, or on fixed
            // coordinates when the project has no latitude. Longitude is then read with .Value, so
            // a project with a latitude needs a longitude too.
            if (initialLocation == null)
            {
                if (jalvaTroState.Project.Latitude != null)
                    initialLocation = new Location(jalvaTroState.Project.Latitude.Value, jalvaTroState.Project.Longitude.Value);
                else
                    initialLocation = new Location(49.83000183105469, 18.260000228881836);

            }

            // Attachments must exist before the preview view model is built, because it receives
            // this same collection.
            if (_Entry.Attachments == null)
            {
                _Entry.Attachments = new ObservableCollection<Data.EntryAttachment>();
            }

            AttachmentsPreviewsViewModel = new EntryAttachmentsPreviewViewModel(_Entry.Attachments, 
                                                                                entryAttachmentService,
                                                                                documentViewer,
                                                                                deltaUserDialogService,                                                                                
                                                                                this.NavigationService);

            // Any change in the previews flags the view for a refresh and raises
            // AttachmentsPreview.
            AttachmentsPreviewsViewModel.AttachmentsPreviewChanged += (s, e) =>
            {
                NeedRefreshPreviewsView = true;
                this.RaisePropertyChanged(() => AttachmentsPreview);
            };

            // The base initialization runs only after the entry and the attachment previews are
            // set up.
            await base.Initialize();

            // Structure nodes for autocomplete come from the server. CurrentStructureNodeTextHint
            // filters this list, so it has nothing to filter until this call returns.
            var nodes = await structureNodeService.GetStructureNodesAsync(jalvaTroState.Project.Id,
                                                                          RequiredDataSource.Server);
            AutoCompleteStructureNodesList = new ObservableCollection<StructureNode>(nodes);

            // If the map did not open for a stored location and Location is Required, GPS starts
            // straight away so the required value can be filled.
            if (!MapVisibility)
            {
                var field = Section.Fields.FirstOrDefault(p => p.Name == "Location");

                if (field.Mode == SectionFieldMode.Required)
                {
                    await SetGPSCommand.ExecuteAsync();
                }
            }
        }

        public override async void ViewAppeared()
        {
            // The lists are static and shared, so they are recreated when missing and emptied
            // before this view fills them.
            if (ContractorAutoCompleteList == null)
                ContractorAutoCompleteList = new ObservableCollection<TextObject>();

            if (AutoCompleteList2 == null)
                AutoCompleteList2 = new ObservableCollection<TextObject>();

            ContractorAutoCompleteList.Clear();
            AutoCompleteList2.Clear();

            Log.Trace("WorkDetailViewModel ViewAppeared() 1");

            // Lookups and contractor history load only for editable entries. Each step catches its
            // own failure and shows a toast, so one failure stops neither the other step nor the
            // rest of this method.
            if (!ReadOnly)
            {
                try
                {
                    workEntryLookupsModel = await workService.GetLookupsAsync(Section);
                    // Units from the lookups seed the unit autocomplete list.
                    FillAutoCompleteListUnits(workEntryLookupsModel.Units);
                }
                catch (Exception ex)
                {
                    JalvaTroDebug.Toast(Properties.Resources.sync_GetHistoryError, ex);
                }

                try
                {
                    // Contractor history from the base class fills the static list. The current
                    // contractor text then becomes the hint, which filters suggestions once
                    // history is initialized.
                    FillPartnerHistory(ContractorAutoCompleteList);
                    CurrentTextHintContractor = WorkDetailContractor == null ? "" : WorkDetailContractor.ToString();
                }
                catch (Exception ex)
                {
                    JalvaTroDebug.Toast(Properties.Resources.sync_GetHistoryError, ex);
                }
            }

            Log.Trace("WorkDetailViewModel ViewAppeared() 2");

            // Each rule fails only when its value is empty and the matching section field is
            // Required. The rule key matches the property whose error text the view reads.
            // Section.Fields.Find must locate each named field for the mode check.
            Validator.AddRule("WorkDetailDescription",
                              () => MvvmValidation.RuleResult.Assert(!(String.IsNullOrEmpty(WorkDetailDescription)
                              && (Section.Fields.Find(r => r.Name == "Description").Mode == SectionFieldMode.Required)), "Description"));

            Validator.AddRule("WorkDetailContractor",
                              () => MvvmValidation.RuleResult.Assert(!(String.IsNullOrEmpty(WorkDetailContractor)
                              && (Section.Fields.Find(r => r.Name == "Contractor").Mode == SectionFieldMode.Required)), "Contractor"));

            // Quantity counts as empty only when it is null, so zero passes.
            Validator.AddRule("WorkDetailQuantity",
                              () => MvvmValidation.RuleResult.Assert(!(WorkDetailQuantity.Equals(null)
                              && (Section.Fields.Find(r => r.Name == "Quantity").Mode == SectionFieldMode.Required)), "Quantity"));

            Validator.AddRule("WorkDetailUnit",
                              () => MvvmValidation.RuleResult.Assert(!(String.IsNullOrEmpty(WorkDetailUnit)
                              && (Section.Fields.Find(r => r.Name == "Unit").Mode == SectionFieldMode.Required)), "Unit"));

            Validator.AddRule("WorkDetailCostEstimateItemName",
                              () => MvvmValidation.RuleResult.Assert(!(String.IsNullOrEmpty(WorkDetailCostEstimateItemName)
                              && (Section.Fields.Find(r => r.Name == "CostEstimateItemName").Mode == SectionFieldMode.Required)), "CostEstimateItemName"));

            // The Location and Drawing rules use localized messages, because
            // ProcessValidationError shows them in an alert.
            Validator.AddRule("Location",
                              () =>
            {
                return MvvmValidation.RuleResult.Assert(!(Location == null
                    && (Section.Fields.Find(r => r.Name == "Location").Mode == SectionFieldMode.Required)), GetResourceString("dailyLog_LocationIsRequired"));
            });

            Validator.AddRule("DrawingId",
                              () =>
            {
                return MvvmValidation.RuleResult.Assert(!(_Entry.DrawingId == null
                    && (Section.Fields.Find(r => r.Name == "Drawing").Mode == SectionFieldMode.Required)), GetResourceString("dailyLog_DrawingIsRequired"));
            });

            // Whatever the field modes, at least one of description, cost item, contractor,
            // quantity or unit must be set. Example: all fields empty except a quantity of 0
            // passes, because 0 is not null.
            Validator.AddRule("All", () => MvvmValidation.RuleResult.Assert(
                !(String.IsNullOrEmpty(WorkDetailDescription) &&
                    String.IsNullOrEmpty(WorkDetailCostEstimateItemName) &&
                    String.IsNullOrEmpty(WorkDetailContractor) &&
                    WorkDetailQuantity.Equals(null) &&
                    String.IsNullOrEmpty(WorkDetailUnit)
                ), Properties.Resources.dailyLog_LeastOneFieldIsRequired));

            // Base ViewAppeared runs after the rules are registered, and only then is the loading
            // indicator hidden.
            base.ViewAppeared();

            deltaUserDialogService.HideLoading();

            Log.Trace("WorkDetailViewModel ViewAppeared() 3");

            // Attachment previews load once per preview view model; its Loaded flag skips them on
            // later appearances.
            if ((_Entry != null) && (_Entry.Attachments != null) && (_Entry.Attachments.Count > 0) && (!AttachmentsPreviewsViewModel.Loaded))
            {
                AttachmentsPreviewLoading = true;
                await this.RaisePropertyChanged(() => AttachmentsPreviewLoading);
                await AttachmentsPreviewsViewModel.GetAttachmentsPreview();
                AttachmentsPreviewLoading = false;
                await this.RaisePropertyChanged(() => AttachmentsPreviewLoading);

                NeedRefreshPreviewsView = true;

                await this.RaisePropertyChanged(() => AttachmentsPreview);
            }

            // The drawing is fetched from local storage, and its preview built, only when an id is
            // set and no preview exists yet.
            if (_Entry.DrawingId != null && DrawingPreviewViewModel.Preview == null)
            {
                _Entry.Drawing = await drawingService.GetDrawingAsync(jalvaTroState.Project.Id,
                                                                      _Entry.DrawingId.Value,
                                                                      RequiredDataSource.Local);
                await GetDrawingPreview();
            }
        }

        protected override async Task<bool> SaveData()
        {
            try
            {
                bool saveAttachmentError = false;
                // Whether a header already existed is recorded before one may be created, and it
                // decides the refresh at the end.
                bool hasHeader = ParentDailyLogViewModel.WorkHeader != null;

                // A missing header is built locally, and an existing one gets an entry collection
                // if it has none, so the Add calls below always have a target.
                if (ParentDailyLogViewModel.WorkHeader == null)
                {
                    CreateWorkHeader();
                }
                else if (ParentDailyLogViewModel.WorkHeader.WorkEntries == null)
                {
                    ParentDailyLogViewModel.WorkHeader.WorkEntries = new ObservableCollection<Data.WorkEntry>();
                }

                // An entry counts as new while its state is New and it has no id yet. The service
                // returns a new object, which takes over the attachments collected so far.
                if (_Entry == null || (_Entry.EditState == GalroVan.Data.Classes.EditState.New && _Entry.Id == 0))
                {
                    var createdEntry = await CreateWorkEntry();
                    createdEntry.Attachments = _Entry.Attachments;
                    _Entry = createdEntry;

                    // Only attachments marked New are saved, using the id the server just
                    // assigned.
                    if (_Entry.Attachments != null
                        && _Entry.Attachments.Count(x => x.EditState == GalroVan.Data.Classes.EditState.New) > 0)
                    {
                        await SaveAttachments(_Entry.Attachments, saveAttachmentError, _Entry.Id);
                    }

                    // The created entry joins the header only after its attachments are saved.
                    ParentDailyLogViewModel.WorkHeader.WorkEntries.Add(_Entry);
                }
                else
                {
                    // The old instance is removed once the update returns, because the service
                    // returns a new object. The result is then added back, so the header never holds both.
                    var updatedEntry = await UpdateWorkEntry(_Entry);
                    ParentDailyLogViewModel.WorkHeader.WorkEntries.Remove(_Entry);
                    updatedEntry.Attachments = _Entry.Attachments;
                    _Entry = updatedEntry;

                    // On update, any attachment whose state is not Unchanged is saved.
                    if (_Entry.Attachments != null
                        && _Entry.Attachments.Count(x => x.EditState != GalroVan.Data.Classes.EditState.Unchanged) > 0)
                    {
                        await SaveAttachments(_Entry.Attachments, saveAttachmentError, _Entry.Id);
                    }

                    ParentDailyLogViewModel.WorkHeader.WorkEntries.Add(_Entry);
                    // The header then gets a new collection instance holding the same entries.
                    ParentDailyLogViewModel.WorkHeader.WorkEntries = new ObservableCollection<Data.WorkEntry>(ParentDailyLogViewModel.WorkHeader.WorkEntries);
                }

                // An existing header only needs its mapped list refreshed; a newly created header
                // needs the parent's data reloaded.
                if (hasHeader)
                    ParentDailyLogViewModel.RefreshMappedEntryList();
                else
                    await ParentDailyLogViewModel.RefreshDataRequestAsync(true, false);

                // The saved contractor is added to the history that feeds the contractor
                // autocomplete.
                AddPartnerToHistory(_Entry.Contractor);
            }
            catch (RequireClientTimeForOfflineException)
            {
                throw;
            }

            return true;
        }

        private async Task<Data.WorkEntry> CreateWorkEntry()
        {
            // A fresh entry gets the edited fields, the header link, author and change rights, and
            // a UTC creation time before the server call.
            var entry = new Data.WorkEntry();

            FieldsToEntry(entry);

            entry.Header = ParentDailyLogViewModel.WorkHeader;
            entry.WorkHeaderId = ParentDailyLogViewModel.WorkHeader.Id;
            entry.IsAuthor = true;
            entry.CanChange = true;
            entry.CreatedAt = DateTime.UtcNow;

            // Creation passes the project's RequireClientTime setting, while UpdateWorkEntry
            // passes false.
            entry = await workService.CreateEntryAsync(Section,
                                                       ParentDailyLogViewModel.JalvaTroState.Date,
                                                       entry,
                                                       RequiredDataSource.Server,
                                                       jalvaTroState.Project.RequireClientTime);

            return entry;
        }

        private async Task<Data.WorkEntry> UpdateWorkEntry(Data.WorkEntry entry)
        {
            FieldsToEntry(entry);

            // Writes the edited fields onto the given entry, then returns the service's object
            // rather than the argument.
            entry = await workService.UpdateEntryAsync(Section,
                                                       ParentDailyLogViewModel.JalvaTroState.Date,
                                                       entry,
                                                       RequiredDataSource.Server,
                                                       false);

            return entry;
        }

        private void FieldsToEntry(Data.WorkEntry entry)
        {
            // Text fields and quantity come from the backing fields, while drawing, marks,
            // structure node and cost item id come from _Entry, where the pickers store them. When
            // entry is _Entry, as in an update, those copies write each value onto itself.
            entry.Description = _WorkDetailDescription;
            entry.Contractor = _WorkDetailContractor;
            entry.WorkHeaderId = ParentDailyLogViewModel.WorkHeader.Id;
            entry.Unit = _WorkDetailUnit;
            entry.Quantity = _WorkDetailQuantity;
            entry.DrawingId = _Entry.DrawingId;
            entry.Drawing = _Entry.Drawing;
            entry.StructureNodeId = _Entry.StructureNodeId;
            entry.StructureNodeName = _Entry.StructureNodeName;
            entry.StructureNodeFullName = _Entry.StructureNodeFullName;
            entry.Marks = _Entry.Marks;
            entry.CostEstimateItemName = WorkDetailCostEstimateItemName;
            entry.CostEstimateItemId = _Entry.CostEstimateItemId;

            // A missing location clears the entry's location. Otherwise a new EntryLocation is
            // built from the current coordinates, accuracy, source and GPS time.
            if (Location == null)
            {
                entry.Location = null;
                return;
            }

            entry.Location = new Data.EntryLocation
            {
                Latitude = Location.Latitude,
                Longitude = Location.Longitude,
                Accuracy = Location.Accuracy,
                Source = LocationSource,
                GPSTime = gpsTime
            };
        }

        private void CreateWorkHeader()
        {
            // Builds a header locally for the parent's date and this section. Its id is computed
            // from the section id and the date, not assigned by a server.
            var header = new Data.WorkHeader();
            header.Date = ParentDailyLogViewModel.JalvaTroState.Date;
            header.SectionId = Section.Id;
            header.Id = Data.SectionDateToId.ToInt(header.SectionId, header.Date);
            header.WorkEntries = new ObservableCollection<Data.WorkEntry>();

            ParentDailyLogViewModel.WorkHeader = header;
        }

        #region StructureNode

        /// <summary>
        /// Display text for the chosen node. SetSelectedStructureNode writes this field directly
        /// and raises the change itself.
        /// </summary>
        private string structureNodeName;
        public string StructureNodeName
        {
            get => structureNodeName;
            set
            {
                // Only a real change marks the entry edited and raises the property.
                if (structureNodeName != value)
                {
                    SetEdited();
                    structureNodeName = value;
                    RaisePropertyChanged(nameof(StructureNodeName));
                }
            }
        }
        public IMvxAsyncCommand SelectStructureNodeCommand { get; private set; }
        private async Task SelectStructureNode()
        {
            // A failed navigation leaves node null, which SetSelectedStructureNode ignores, so the
            // entry stays as it was.
            StructureNode node = null;
            try
            {
                node = await NavigationService.Navigate<StructureNodesTreeViewModel, Project, StructureNode>(jalvaTroState.Project);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await deltaUserDialogService.ToastAsync(GetResourceString("structureNode_SelectNodeError"));
            }

            await SetSelectedStructureNode(node, true);
            await this.RaisePropertyChanged(nameof(SelectStructureNode));
        }

        public IMvxAsyncCommand SelectStructureNodeQrCommand { get; private set; }
        
        private async Task SelectStructureNodeQr()
        {
        }
        
        private async Task SetSelectedStructureNode(StructureNode node, bool raiseStructureNodePropertyChanged = true)
        {
            // Stores the node on the entry, then walks from the node up through its parents until
            // one has drawings. A root without drawings ends the search with no drawing.
            if (node != null)
            {
                _Entry.StructureNodeId = node.Id;
                structureNodeName = node.FullName;
                _Entry.StructureNodeFullName = StructureNodeName;
                
                Drawing defaultDrawing = null;
                do
                {
                    if (node.Drawings.Count > 0)
                    {
                        // The second orderby becomes the main sort, and LINQ ordering is stable,
                        // so default drawings come first and ties keep ascending id. Example: ids
                        // 7 (not default), 5 and 3 (both default) yield 3.
                        defaultDrawing = (from o in node.Drawings
                                          orderby o.Id
                                          orderby o.IsDefault descending
                                         select o).First();
                    }
                    else if(node.ParentId != null)
                    {
                        // Each parent is read from local storage by its id, and the loop repeats
                        // with that parent.
                        node = await this.structureNodeService.GetStructureNodeAsync(jalvaTroState.Project.Id,
                                                                                 (int)node.ParentId,
                                                                                 RequiredDataSource.Local);
                    }
                    else
                        break;
                }
                while (defaultDrawing == null);

                if (defaultDrawing != null)
                {
                    // Only a different drawing replaces the current one. Marks are placed on a
                    // drawing, so they are cleared, and the preview and drawing controls are
                    // refreshed.
                    if(defaultDrawing?.Id != _Entry.DrawingId)
                    {
                        _Entry.DrawingId = defaultDrawing.Id;
                        _Entry.Drawing = defaultDrawing;

                        _Entry.Marks.Clear();

                        await GetDrawingPreview();
                        await RefreshDrawingControlsVisibility();
                    }
                }

                // The entry is marked edited for any non-null node, whether or not the drawing
                // changed.
                SetEdited();

                // SelectedStructureNodeObject passes false, so on that path only the entry change
                // is raised.
                if (raiseStructureNodePropertyChanged)
                    await this.RaisePropertyChanged(() => StructureNodeName);
                await this.RaisePropertyChanged(nameof(_Entry));
            }
        }

        /// <summary>
        /// Raises the three drawing flags, which all depend on _Entry.DrawingId.
        /// </summary>
        private async Task RefreshDrawingControlsVisibility()
        {
            await this.RaisePropertyChanged(() => HasDrawing);
            await this.RaisePropertyChanged(() => DrawingVisibility);
            await this.RaisePropertyChanged(() => AddDrawingVisibility);
        }

        #endregion

        public object SelectedObject
        {
            // Selecting a contractor suggestion writes its text into WorkDetailContractor.
            get { return _SelectedObject; }
            private set
            {
                _SelectedObject = value;
                WorkDetailContractor = value.ToString();
                this.RaisePropertyChanged(() => SelectedObject);
            }
        }

        /// <summary>
        /// Static, so all instances share one contractor list; ViewAppeared clears and refills it.
        /// </summary>
        private static ObservableCollection<TextObject> ContractorAutoCompleteList;

        private object _SelectedObject = null;
        private string _currentTextHintContractor = null;

        /// <summary>
        /// Gets or sets the current text hint.
        /// </summary>
        /// <value>The current text hint.</value>
        public string CurrentTextHintContractor
        {
            get
            {
                return _currentTextHintContractor;
            }
            set
            {
                _log.Warn("Partial Text Value Sent {0}", value);

                // Suggestions update only after the base history is initialized, and only when the
                // text actually changed.
                if (HistoryIsInitialized)
                {
                    if (_currentTextHintContractor != value)
                    {
                        _currentTextHintContractor = value;
                        if (!string.IsNullOrEmpty(_currentTextHintContractor))
                        {
                            //must clear out old suggestions (minimal delay is good)
                            SetSuggestionsEmpty();

                            // Case-insensitive prefix match. Example: the hint "al" over "Alpha
                            // Build", "alpine" and "Beta" keeps the first two. The query is lazy
                            // and reads the field when it is listed, so a hint changed during the
                            // delay filters with the newer text.
                            var resultSet = ContractorAutoCompleteList.Where(i => (i.Text ?? "").ToUpper().StartsWith(_currentTextHintContractor.ToUpper()));

                            if (resultSet.Count() > 0)
                            {
                                // The list is set on a new task after a short delay, following the
                                // emptying above. When nothing matches, the list is emptied again
                                // after 50 ms.
                                new Task(async () =>
                                {
                                    await Task.Delay(5);
                                    AutoCompleteSuggestions = resultSet.ToList();
                                }).Start();
                            }
                            else
                            {
                                new Task(async () =>
                                {
                                    await Task.Delay(50);
                                    SetSuggestionsEmpty();
                                }).Start();
                            }
                        }
                        else
                        {
                            //must clear out old suggestions (no reason to suggest ANYTHING when nothing has been entered)
                            SetSuggestionsEmpty();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the suggestions empty.
        /// </summary>
        void SetSuggestionsEmpty()
        {
            // Always a new list instance, so the setter raises a change.
            AutoCompleteSuggestions = new List<TextObject>();
        }

        private List<TextObject> _autoCompleteSuggestions = new List<TextObject>();

        /// <summary>
        /// Gets or sets the auto complete suggestions.
        /// </summary>
        /// <value>The auto complete suggestions.</value>
        public List<TextObject> AutoCompleteSuggestions
        {
            get
            {
                // Never returns null: a null set through the setter is replaced on the next read.
                if (_autoCompleteSuggestions == null)
                    _autoCompleteSuggestions = new List<TextObject>();
                return _autoCompleteSuggestions;
            }
            set
            {
                _autoCompleteSuggestions = value;
                this.RaisePropertyChanged(() => AutoCompleteSuggestions);
            }
        }

        private void FillAutoCompleteListUnits(List<string> units)
        {
            // Rebuilds the unit list, skipping blank and duplicate texts. Example: ["m", "m", " ",
            // "kg"] gives m and kg.
            AutoCompleteList2.Clear();

            foreach (var hist in units)
            {
                if (AutoCompleteList2.FirstOrDefault(i => i.Text == hist) == null)
                {
                    if (!String.IsNullOrWhiteSpace(hist))
                        AutoCompleteList2.Add(new TextObject(hist));
                }
            }
        }

        /// <summary>
        /// Gets or sets the autocomplete 2 object that has been selected
        /// </summary>
        /// <value>The selected object2.</value>
        public object SelectedObject2
        {
            get { return _SelectedObject2; }
            private set
            {
                _SelectedObject2 = value;
                // Choosing a unit suggestion writes its text into WorkDetailUnit.
                WorkDetailUnit = value.ToString();
                this.RaisePropertyChanged(() => SelectedObject2);
            }
        }

        /// <summary>
        /// Static like the contractor list, so the units are shared across instances.
        /// </summary>
        private static ObservableCollection<TextObject> AutoCompleteList2;

        private object _SelectedObject2 = null;
        private string _currentTextHint2 = null;

        /// <summary>
        /// Gets or sets the current text hint.
        /// </summary>
        /// <value>The current text hint.</value>
        public string CurrentTextHint2
        {
            get
            {
                return _currentTextHint2;
            }
            set
            {
                _log.Debug("Partial Text Value Sent {0}", value);

                if (HistoryIsInitialized)
                {
                    if (_currentTextHint2 != value)
                    {
                        _currentTextHint2 = value;
                        try
                        {
                            // A blank hint restores the units from the lookups loaded in
                            // ViewAppeared. FilterAutoComplete2 then clears the suggestions,
                            // because the hint is blank.
                            if (string.IsNullOrWhiteSpace(_currentTextHint2))
                            {
                                FillAutoCompleteListUnits(workEntryLookupsModel.Units);                               

                                FilterAutoComplete2();
                            }
                            else
                            {
                                // Non-blank hints are debounced: the text is captured, the task
                                // waits HintDelayGlobal, and it searches only if the hint has not
                                // changed. Example: typing "m" then "m2" within the delay makes
                                // the first task stop before searching.
                                new Task(async () =>
                                {
                                    try
                                    {
                                        var searchText = _currentTextHint2;

                                        await Task.Delay(GlobalSettings.HintDelayGlobal);

                                        if (searchText == _currentTextHint2)
                                        {
                                            var units = await workService.GetWorkEntryUnitsAsync(Section, _currentTextHint2, false);

                                            // Checked again after the server call, so a slower,
                                            // older response cannot overwrite the results for
                                            // newer text.
                                            if (searchText == _currentTextHint2)
                                            {
                                                FillAutoCompleteListUnits(units);

                                                FilterAutoComplete2();
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // Errors inside the task are caught here; the outer catch
                                        // covers only creating and starting the task.
                                        deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                                    }
                                }).Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the auto complete
        /// </summary>
        void FilterAutoComplete2()
        {
            // Non-blank hints show the whole filled list as suggestions, since the server already
            // filtered it; blank hints show nothing.
            if (!string.IsNullOrWhiteSpace(_currentTextHint2))
                AutoCompleteSuggestions2 = AutoCompleteList2.ToList();
            else
            {
                SetSuggestionsEmpty2();
            }

            this.RaisePropertyChanged(() => AutoCompleteSuggestions2);
        }

        void SetSuggestionsEmpty2()
        {
            AutoCompleteSuggestions2 = new List<TextObject>();
        }

        private List<TextObject> _autoCompleteSuggestions2 = new List<TextObject>();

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
                this.RaisePropertyChanged(() => AutoCompleteSuggestions2);
            }
        }

        
        /// <summary>
        /// Filled in Initialize with the project's nodes from the server.
        /// </summary>
        private ObservableCollection<StructureNode> AutoCompleteStructureNodesList;

        private object _SelectedStructureNodeObject = null;
        private string _currentStructureNodeTextHint = null;

        /// <summary>
        /// Gets or sets the autocomplete Structure Node object that has been selected
        /// </summary>
        /// <value>The selected object.</value>
        public object SelectedStructureNodeObject
        {
            get { return _SelectedStructureNodeObject; }
            private set
            {
                // The node is applied on a separate task that is not awaited, so the property
                // change below is raised before the entry is updated. A value that is not a
                // StructureNode becomes null and changes nothing.
                _SelectedStructureNodeObject = value;
                new Task(async () =>
                {
                    await SetSelectedStructureNode(value as StructureNode, false);
                }).Start();
                this.RaisePropertyChanged(() => SelectedStructureNodeObject);
            }
        }

        /// <summary>
        /// Gets or sets the current text hint.
        /// </summary>
        /// <value>The current text hint.</value>
        public string CurrentStructureNodeTextHint
        {
            get
            {
                return _currentStructureNodeTextHint;
            }
            set
            {
                _log.Warn("Partial Text Value Sent value=", value);

                // Unlike the other hints, this one is stored on every set, does not wait for
                // history, and filters locally without a delay.
                _currentStructureNodeTextHint = value;

                if (_currentStructureNodeTextHint != null)
                {
                    // Case-insensitive substring match on the full name. Example: "floor" matches
                    // "Building A / Floor 2". An empty hint matches every node, while a null hint
                    // empties the list.
                    var resultSet = AutoCompleteStructureNodesList.Where(i => (i.FullName ?? "").ToUpper().Contains(_currentStructureNodeTextHint.ToUpper()));
                    if (resultSet.Count() > 0)
                    {
                        AutoCompleteStructureNodesSuggestions = resultSet.ToList();
                    }
                    else
                    {
                        SetSuggestionsStructureNodesEmpty();
                    }
                }
                else
                {
                    SetSuggestionsStructureNodesEmpty();
                }
            }
        }

        /// <summary>
        /// Sets the suggestions empty.
        /// </summary>
        void SetSuggestionsStructureNodesEmpty()
        {
            AutoCompleteStructureNodesSuggestions = new List<StructureNode>();
        }

        private List<StructureNode> _autoCompleteStructureNodesSuggestions = new List<StructureNode>();

        /// <summary>
        /// Gets or sets the auto complete suggestions.
        /// </summary>
        /// <value>The auto complete suggestions.</value>
        public List<StructureNode> AutoCompleteStructureNodesSuggestions
        {
            get
            {
                if (_autoCompleteStructureNodesSuggestions == null)
                {
                    _autoCompleteStructureNodesSuggestions = new List<StructureNode>();
                }
                return _autoCompleteStructureNodesSuggestions;
            }
            set
            {
                _autoCompleteStructureNodesSuggestions = value;
                this.RaisePropertyChanged(() => AutoCompleteStructureNodesSuggestions);
            }
        }

        private void OnSelectCostEstimateItem(CostEstimateItem item)
        {
            // Copies the chosen cost item's id and name onto the entry, shows its name, and
            // replaces the unit with the item's unit.
            _Entry.CostEstimateItemId = item.Id;
            _Entry.CostEstimateItemName = item.Name;
            WorkDetailCostEstimateItemName = item.Name;
            WorkDetailUnit = item.Unit;
        }

        public ObservableCollection<CostEstimateItem> AutoCompleteListCostEstimateItem { get; set; }

        private CostEstimateItem _SelectedObjectCostEstimateItem = null;
        public CostEstimateItem SelectedObjectCostEstimateItem
        {
            get
            {
                return _SelectedObjectCostEstimateItem;
            }
            protected set
            {
                // Choosing a suggestion applies it at once through OnSelectCostEstimateItem.
                _SelectedObjectCostEstimateItem = value;
                this.RaisePropertyChanged("SelectedCostEstimateItem");
                OnSelectCostEstimateItem(_SelectedObjectCostEstimateItem);
            }
        }

        private string _currentTextHintCostEstimateItem = null;

        /// <summary>
        /// Gets or sets the current text hint.
        /// </summary>
        /// <value>The current text hint.</value>
        public string CurrentTextHintCostEstimateItem
        {
            get
            {
                return _currentTextHintCostEstimateItem;
            }
            set
            {                
                // Same debounce and double check as the unit hint, but searching the cost items of
                // the current diary. A blank hint clears both the list and the suggestions.
                if (HistoryIsInitialized)
                {
                    if (_currentTextHintCostEstimateItem != value)
                    {
                        _currentTextHintCostEstimateItem = value;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(_currentTextHintCostEstimateItem))
                            {
                                AutoCompleteListCostEstimateItem.Clear();
                                FilterEntryAutoComplete();
                            }
                            else
                            {
                                new Task(async () =>
                                {
                                    try
                                    {
                                        var searchText = _currentTextHintCostEstimateItem;

                                        await Task.Delay(GlobalSettings.HintDelayGlobal);

                                        if (searchText == _currentTextHintCostEstimateItem)
                                        {
                                            // The server search uses the current diary from the
                                            // shared state and the latest hint text.
                                            var costs = await costEstimateService.GetCostEstimateLookupItemsAsync(jalvaTroState.Diary,
                                                                                                                   _currentTextHintCostEstimateItem);

                                            if (searchText == _currentTextHintCostEstimateItem)
                                            {
                                                FillAutoCompleteListCostEstimateItems(costs);

                                                FilterEntryAutoComplete();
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
                        catch (Exception ex)
                        {
                            deltaUserDialogService.Toast(GetResourceString("sync_GetHistoryError"));
                        }
                    }
                }
            }
        }

        private void FillAutoCompleteListCostEstimateItems(List<CostEstimateItem> items)
        {
            // Replaces the list contents with the search results in their given order, without
            // further filtering.
            AutoCompleteListCostEstimateItem.Clear();
            foreach (CostEstimateItem cost in items)
            {               
                    AutoCompleteListCostEstimateItem.Add(cost);
            }
        }

        /// <summary>
        /// Filters the auto complete
        /// </summary>
        void FilterEntryAutoComplete()
        {
            // Non-blank hints show the searched list as suggestions; the suggestion setter raises
            // its own change.
            if (!string.IsNullOrWhiteSpace(_currentTextHintCostEstimateItem))
                AutoCompleteSuggestionsCostEstimateItem = AutoCompleteListCostEstimateItem.ToList();
            else
            {
                SetSuggestionsEmptyLabourEntry();
            }

            this.RaisePropertyChanged(() => AutoCompleteListCostEstimateItem);
        }

        protected void SetSuggestionsEmptyLabourEntry()
        {
            AutoCompleteSuggestionsCostEstimateItem = new List<CostEstimateItem>();
        }

        protected List<CostEstimateItem> _autoCompleteSuggestionsCostEstimateItem = new List<CostEstimateItem>();
        public List<CostEstimateItem> AutoCompleteSuggestionsCostEstimateItem
        {
            get
            {
                if (_autoCompleteSuggestionsCostEstimateItem == null)
                    _autoCompleteSuggestionsCostEstimateItem = new List<CostEstimateItem>();
                return _autoCompleteSuggestionsCostEstimateItem;
            }
            set
            {
                _autoCompleteSuggestionsCostEstimateItem = value;
                this.RaisePropertyChanged(() => AutoCompleteSuggestionsCostEstimateItem);
            }
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        protected override void ProcessValidationError()
        {
            // The five field error texts are raised first. Then only the first failing rule of
            // Location and Drawing is shown in an alert, so a drawing error appears only once the
            // location passes. The alert is not awaited.
            this.RaisePropertyChanged(() => WorkDetailDescriptionErrorMsg);
            this.RaisePropertyChanged(() => WorkDetailContractorErrorMsg);
            this.RaisePropertyChanged(() => WorkDetailQuantityErrorMsg);
            this.RaisePropertyChanged(() => WorkDetailUnitErrorMsg);
            this.RaisePropertyChanged(() => CostEstimateItemNameErrorMsg);

            var validationResultLatitude = Validator.Validate("Location");
            if (!validationResultLatitude.IsValid)
            {
                deltaUserDialogService.AlertAsync(Validator.GetResult("Location").ErrorList.First().ErrorText);
                return;
            }

            var validationResultDrawing = Validator.Validate("DrawingId");
            if (!validationResultDrawing.IsValid)
            {
                deltaUserDialogService.AlertAsync(Validator.GetResult("DrawingId").ErrorList.First().ErrorText);
                return;
            }
        }

        #region Location

        public string OtherDetailLocationErrorMsg
        {
            get
            {
                // Error text for the Location rule registered in ViewAppeared.
                return PropertyIsValidText(() => Location);
            }
        }
        
        #endregion

        #region Drawing   

        /// <summary>
        /// Gets or sets the preview.
        /// </summary>
        /// <value>The preview.</value>
        public DrawingPreviewViewModel DrawingPreviewViewModel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the drawing preview is loading.
        /// </summary>
        /// <value><c>true</c> if preview loading; otherwise, <c>false</c>.</value>
        public bool PreviewLoading { get; set; }

        /// <summary>
        /// Gets the drawing preview.
        /// </summary>
        /// <returns>The drawing preview.</returns>
        async Task GetDrawingPreview()
        {
            // Flags loading around the preview build so the view can show progress. "Preview" is
            // raised by name at the end for the refreshed image.
            PreviewLoading = true;

            await RaisePropertyChanged(() => PreviewLoading);

            await DrawingPreviewViewModel.GetDrawingPreviewWithMarks(_Entry);

            PreviewLoading = false;

            await RaisePropertyChanged(() => PreviewLoading);
            await RaisePropertyChanged("Preview");
        }

        public IMvxAsyncCommand AddDrawingCommand { get; private set; }

        private async Task AddDrawing()
        {
            try
            {
                // The drawing list receives a Drawing that carries only the project, and returns
                // the chosen drawing or null; null leaves the entry unchanged.
                var drawing = await NavigationService.Navigate<DrawingsListViewModel, Drawing, Drawing>(new Drawing
                {
                    Project = jalvaTroState.Project
                });
                if (drawing != null)
                {
                    _Entry.DrawingId = drawing.Id;
                    _Entry.Drawing = drawing;

                    // Marks are cleared for a new drawing, as in SetSelectedStructureNode; a null
                    // mark list is skipped here.
                    if(_Entry.Marks != null)
                        _Entry.Marks.Clear();

                    SetEdited();
            
                    await GetDrawingPreview();
                }
                await RaisePropertyChanged(() => HasDrawing);
                await RaisePropertyChanged(() => DrawingVisibility);
            }
            finally
            {
                // HideLoading runs even when the navigation throws.
                deltaUserDialogService.HideLoading();
            }
        }

        public IMvxAsyncCommand ShowDrawingMenuCommand { get; private set; }
        private async Task ShowDrawingMenu()
        {
            string[] actionsOption;
            string destructButton = null;

            // Authors may show, change or delete the drawing; others may only show it.
            if (_Entry.IsAuthor)
            {
                actionsOption = new[] { GetResourceString("common_Show"), GetResourceString("button_change") };
                destructButton = GetResourceString("common_Delete");
            }
            else
                actionsOption = new[] { GetResourceString("common_Show") };

            var option = await UserDialogs.Instance.ActionSheetAsync(GetResourceString("ticket_Drawing"),
                                                                     GetResourceString("common_Cancel"),
                                                                     destructButton,
                                                                     null,
                                                                     actionsOption);

            // Options are matched by their localized text, so each branch relies on the same
            // resource strings used to build the sheet.
            if (option == GetResourceString("common_Show"))
            {
                // Without marks, the drawing opens centered at (0.5, 0.5). Otherwise it opens at
                // the first mark, whose Left and Top are divided by the drawing's width and
                // height; the drawing is loaded first when only its id is known.
                if (_Entry.Marks.Count == 0)
                    await ShowDrawingAtPosition(new PointF(0.5f, 0.5f));
                else
                {
                    if(_Entry.Drawing == null)
                        _Entry.Drawing = await drawingService.GetDrawingAsync(jalvaTroState.Project.Id,
                                                                              _Entry.DrawingId.Value,
                                                                              RequiredDataSource.Local);

                    await ShowDrawingAtPosition(new PointF(_Entry.Marks[0].Left / _Entry.Drawing.Width,
                                                           _Entry.Marks[0].Top / _Entry.Drawing.Height));
                }
            }
            else if (option == GetResourceString("button_change"))
            {
                // The change option reuses the add command, which navigates to the list and
                // replaces the drawing.
                await AddDrawingCommand.ExecuteAsync();

                SetEdited();
            }
            else if (option == GetResourceString("common_Delete"))
            {
                // Deleting drops the drawing and its marks, then refreshes the two drawing flags.
                _Entry.DrawingId = null;
                _Entry.Drawing = null;

                _Entry.Marks.Clear();

                await RaisePropertyChanged(() => HasDrawing);
                await RaisePropertyChanged(() => DrawingVisibility);

                // Marked edited through SetEdited, so a New entry stays New.
                SetEdited();
            }
        }

        public IMvxAsyncCommand<PointF> ShowDrawingAtPositionCommand { get; private set; }

        private async Task ShowDrawingAtPosition(PointF point)
        {
            // The drawing screen gets the current marks, the point to center on and whether
            // editing is allowed, and it returns the marks afterwards.
            DrawingViewModelResult result = await NavigationService.Navigate<DrawingViewModel, EntryWithDrawingPosition, DrawingViewModelResult>(new EntryWithDrawingPosition
                                                                                                                                                 {
                                                                                                                                                    Project = jalvaTroState.Project,
                                                                                                                                                    Drawing = _Entry.Drawing,
                                                                                                                                                    Marks = _Entry.Marks,
                                                                                                                                                    Point = point,
                                                                                                                                                    CanEdit = !ReadOnly,
                                                                                                                                                    EditState = _Entry.EditState
                                                                                                                                                });
            // The entry is marked edited only when the drawing screen reports an edit, but the
            // returned marks replace the entry's marks either way.
            if(result.Edited)
                SetEdited();
            _Entry.Marks = result.Marks;

            await this.RaisePropertyChanged(() => AttachmentsPreview);


            // When a drawing is present, the preview is rebuilt to show the returned marks.
            if (_Entry.Drawing != null)
                await GetDrawingPreview();
        }

        #endregion
    }
}

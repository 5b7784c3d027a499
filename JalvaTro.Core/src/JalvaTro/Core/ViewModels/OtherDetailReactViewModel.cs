/*
 * Backs a detail screen that creates a new "other" entry reacting to an existing one, reusing the
 * base detail view model's fields and services. Initialize keeps the category, contractor and
 * specification of the loaded entry, then drops that entry and reinitializes the base. It then
 * restores those values and picks a save date and a minimum date from the diary's lock state.
 * SelectDateCommand lets the user move that date between the minimum and now. SaveData builds the
 * entry from the form fields with that date, stores it locally, saves new attachments and
 * refreshes the parent daily log.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;
using JalvaTro.Core.ViewModels.DailyLog;
using JalvaTro.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;

namespace JalvaTro.Core.ViewModels
{
    public class OtherDetailReactViewModel : OtherDetailViewModel
    {
        #region service


        /// <summary>
        /// Only used by Initialize, to read the lock state of diary days when choosing the save
        /// date.
        /// </summary>
        private readonly IDiaryService diaryService;

        #endregion
        #region fields

        private DateTime _DateToSave;
        /// <summary>
        /// Earliest date the picker allows; only Initialize sets it, and only when it finds an
        /// unlocked day.
        /// </summary>
        private DateTime _MinDateToSave;
        /// <summary>
        /// Seeded from the state date and overwritten with the chosen date at the end of
        /// Initialize.
        /// </summary>
        private DateTime _InitDateToSave;

        private IMvxAsyncCommand _selectDateCommand;

        #endregion
        #region properties

        /// <summary>
        /// Date under which the new entry and its header are created; setting it raises change
        /// notification for the bound date display.
        /// </summary>
        public DateTime DateToSave {
            get => _DateToSave;
            set => SetProperty(ref _DateToSave, value);
        }

        #endregion

        #region constructors

        public OtherDetailReactViewModel(
            IMvxNavigationService navigationService,
            ConnectivityService connectivityService,
            IOtherService otherService,
            IDiaryService diaryService,
            IEntryAttachmentService entryAttachmentService,
            IAttachmentService attachmentService,
            Classes.IDocumentViewer documentViewer,
            IDeltaUserDialogService deltaUserDialogService,
            IMvxLogProvider logProvider,
            StartAppState startAppState,
            JalvaTroState jalvaTroState,
            ISettings settings,
            IGPSService GPSService,
            IDrawingService drawingService,
            IStructureNodeService structureNodeService
            )
            : base(navigationService, connectivityService, otherService, entryAttachmentService, attachmentService, documentViewer, deltaUserDialogService, logProvider, startAppState, jalvaTroState, settings, GPSService, drawingService, structureNodeService)
        {
            this.diaryService = diaryService;
            // Start values only; Initialize replaces both with the date picked by the lock rules.
            DateToSave = jalvaTroState.Date;
            _InitDateToSave = jalvaTroState.Date;
        }

        #endregion

        public override void Prepare(OtherDailyLogViewModel parameter)
        {
            base.Prepare(parameter);
            // Set after base.Prepare so that it overrides whatever the base decided and the form
            // stays editable.
            ReadOnly = false;
        }


        protected override async Task<bool> SaveData()
        {
            var SaveAttachmentError = false;

            // Always creates a new entry rather than updating the loaded one, so the attachments
            // gathered on the old _Entry are carried over before it is replaced.
            OtherEntry entry = await CreateOtherEntry();
            entry.Attachments = _Entry.Attachments;

            _Entry = entry;

            if (_Entry.Attachments != null)
            {
                // Only attachments marked New are saved, keyed to the Id of the entry returned by
                // the service; an entry with only existing attachments skips the call.
                if (_Entry.Attachments.Where(x => x.EditState == EditState.New).Count() > 0)
                {
                    await SaveAttachments(_Entry.Attachments, SaveAttachmentError, _Entry.Id);
                }
            }

            // Cleared before the refresh so the parent no longer holds the reacted-to entry once
            // this one is saved.
            ParentDailyLogViewModel.ReferencedOtherEntryId = null;
            await ParentDailyLogViewModel.RefreshDataRequestAsync();
            AddPartnerToHistory(_Entry.Contractor);
            return true;
        }

        protected override async Task<OtherEntry> CreateOtherEntry()
        {
            OtherEntry entry = new OtherEntry();
            FieldsToEntry(entry);
            // The header is built only when missing, with the same id FieldsToEntry computed from
            // section and date, so entry and header agree.
            if (entry.Header == null) entry.Header = new OtherHeader { Id = entry.OtherHeaderId, Section = Section, SectionId = Section.Id, Date = _DateToSave };
            entry.IsAuthor = true;
            entry.CreatedAt = DateTime.UtcNow;

            // The entry returned by the service replaces the local object, and SaveData uses its
            // Id for the attachments.
            entry = await otherService.CreateEntryAsync(Section, _DateToSave, entry, RequiredDataSource.Local);
            return entry;
        }






        protected void FieldsToEntry(OtherEntry entry)
        {
            entry.Description = OtherDetailDescription;
            entry.Contractor = OtherDetailContractor;
            entry.Specification = OtherDetailSpecification;
            entry.OtherHeaderId = SectionDateToId.ToInt(Section.Id, _DateToSave);
            // A category id of 0 means none selected and is stored as null.
            entry.CategoryId = OtherEntryCategoryId == 0 ? null : OtherEntryCategoryId;
            entry.ReferencedOtherEntryId = ReferencedOtherEntryId;
            if (Location == null)
            {
                entry.Location = null;
            }
            else
            {
                // A new EntryLocation is built from the view model's location values rather than
                // assigning that object itself.
                entry.Location = new EntryLocation { Latitude = Location.Latitude, Longitude = Location.Longitude, Accuracy = Location.Accuracy };
            }
        }

        public override async Task Initialize()
        {
            // Captured before _Entry is cleared, so the form starts as a new entry but keeps these
            // three values from the entry being reacted to.
            var _saveCategoryId = _Entry.CategoryId;
            var _saveContractor = _Entry.Contractor;
            var _saveSpecification = _Entry.Specification;
            _Entry = null;

            base.Initialize();

            OtherEntryCategoryId = _saveCategoryId;
            OtherDetailSpecification = _saveSpecification;
            OtherDetailContractor = _saveContractor;

            // Links the new entry to the entry chosen in the parent daily log; SaveData clears
            // this reference on the parent again.
            ReferencedOtherEntryId = ParentDailyLogViewModel.ReferencedOtherEntryId;

            // Fallback when the loop in case 3 finds no unlocked day: tomorrow, with
            // _MinDateToSave left as it was.
            var dateToSave = DateTime.Now.AddDays(1);

            // DateToSave
            // Caso X) Toca reaccionar la entrada de hoy, LogDate puede ser hoy
            // Caso Y) Toca reaccionar la entrada de otra fecha, LogDate puede ser hoy o una fecha anterior
            // Caso Z) Tenemos una fecha seleccionada en el díario

            // 1) Si LogDate es hoy y no está bloqueado, fecha = LogDate (caso X)
            if (ParentDailyLogViewModel.JalvaTroState.Date.Date == DateTime.Now.Date && ParentDailyLogViewModel.JalvaTroState.Day.LockInfo.Lock == Lock.None)
            {
                dateToSave = ParentDailyLogViewModel.JalvaTroState.Date;
                _MinDateToSave = dateToSave;
            }
            // 2) Si hoy no está bloqueado, fecha = hoy; mínimo = LogDate (caso Y)
            else if ((await diaryService.GetDiaryDayAsync(ParentDailyLogViewModel.JalvaTroState.Diary, DateTime.Now)).LockInfo.Lock == Lock.None)
            {
                dateToSave = DateTime.Now.Date;
                _MinDateToSave = ParentDailyLogViewModel.JalvaTroState.Date.Date;
            }
            // 3) Si hoy está bloqueado y tenemos una fecha en el diario, fecha = 1er día libre; mínimo = 1er día libre (caso Z)
            else
            {
                // Takes the first unlocked day from the log date up to now, in the order the
                // service returns them. Example: log date Monday locked, Tuesday unlocked, today
                // Thursday locked gives Tuesday as both date and minimum.
                foreach (Day day in (await diaryService.GetDiaryDaysAsync(ParentDailyLogViewModel.JalvaTroState.Diary, ParentDailyLogViewModel.JalvaTroState.Date, DateTime.Now)))
                {
                    if (day.LockInfo.Lock == Lock.None)
                    {
                        dateToSave = day.Date;
                        _MinDateToSave = dateToSave;
                        break;
                    }
                }
            }

            if (_InitDateToSave < dateToSave) _InitDateToSave = dateToSave;

            // Both the shown date and _InitDateToSave end as the chosen date.
            DateToSave = dateToSave;
            _InitDateToSave = dateToSave;

            // Previews are built over _Entry's attachments as they stand after base
            // initialization, and any change to them re-raises AttachmentsPreview.
            AttachmentsPreviewsViewModel = new GalroVan.Core.ViewModels.EntryAttachmentsPreviewViewModel(_Entry.Attachments, entryAttachmentService, documentViewer, deltaUserDialogService, this.NavigationService);

            AttachmentsPreviewsViewModel.AttachmentsPreviewChanged += new GalroVan.Core.ViewModels.EntryAttachmentsPreviewViewModel.AttachmentsPreviewChangedHandler((s, e) =>
            {
                this.RaisePropertyChanged(() => this.AttachmentsPreview);
            });
        }

        /// <summary>
        /// Created once and cached in _selectDateCommand.
        /// </summary>
        public IMvxAsyncCommand SelectDateCommand =>
            _selectDateCommand = _selectDateCommand ?? new MvxAsyncCommand(async x =>
            {
                // The picker opens only when the minimum lies in the past, ranging from the
                // minimum up to now. Example: minimum Tuesday and now Thursday lets the user
                // choose Tuesday to Thursday.
                if (_MinDateToSave < DateTime.Now)
                {
                    var datedialog = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig()
                    {
                        MinimumDate = _MinDateToSave,
                        MaximumDate = DateTime.Now,
                        SelectedDate = DateToSave,
                        IsCancellable = true,
                        iOSPickerStyle = iOSPickerStyle.Compact,
                    });
                    // Whatever date the dialog returns is assigned to DateToSave.
                    DateToSave = datedialog.SelectedDate;
                }
                else
                {
                    // When the minimum is not in the past, the date stays fixed and a localized
                    // alert says it can't be changed.
                    await Helpers.DeltaUserDialogs.AlertAsync(GetResourceString("other_ReactToEntryCantChangeDate"));
                }
            });

    }
}

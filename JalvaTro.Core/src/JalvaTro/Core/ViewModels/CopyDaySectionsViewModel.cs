/*
 * Lets the user choose which sections of a diary day to copy from a chosen source date onto the
 * current date. Navigation data arrives in Prepare, Initialize turns the copyable sections into
 * checkable rows, and ViewAppearing builds the from/to messages, so the MvvmCross order Prepare,
 * Initialize, ViewAppearing is required. The OK path checks connectivity, calls the diary service
 * copy, publishes refresh messages and closes with the copied section IDs. Cancel, offline and
 * unexpected failures close with null, while no-response and server errors leave the dialog open
 * after an alert.
 */
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Takes DatePickerParams in and returns a List&lt;int&gt; of copied section IDs, or null when
    /// nothing was copied.
    /// </summary>
    public class CopyDaySectionsViewModel : BaseViewModel<DatePickerParams, List<int>>
    {
        #region Members

        /// <summary>
        /// Three localized labels for the author filter, built once in the constructor from
        /// resource keys for all, own and own-company records.
        /// </summary>
        public List<string> ByAuthorSringList;
        private MvxObservableCollection<SelectableSection> _selectableSections;
        /// <summary>
        /// Every section of the source day as passed in through Prepare; only those with
        /// CanMakeData become selectable rows.
        /// </summary>
        private List<Section> _Sections;
        private DatePickerParams datePickerParams;
        private JalvaTroState JalvaTroState;
        private IDiaryService diaryService;
        private ConnectivityService ConnectivityService;
        private JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService;
        private string _CopyFromDayMessage;
        private string copyFromToDayMessage;
        private string _CopyToDayMessage;

        #endregion Members

        #region Properties

        public List<Section> Sections
        {
            get { return _Sections; }
            set { SetProperty(ref _Sections, value); }
        }

        public MvxObservableCollection<SelectableSection> SelectableSections
        {
            get { return _selectableSections; }
            set
            {
                SetProperty(ref _selectableSections, value);
            }
        }

        public string CopyFromDayMessage
        {
            get { return _CopyFromDayMessage; }
            set
            {
                SetProperty(ref _CopyFromDayMessage, value);
            }
        }

        public string CopyFromToDayMessage
        {
            get { return copyFromToDayMessage; }
            set
            {
                SetProperty(ref copyFromToDayMessage, value);
            }
        }

        public string CopyToDayMessage
        {
            get { return _CopyToDayMessage; }
            set
            {
                SetProperty(ref _CopyToDayMessage, value);
            }
        }

        /// <summary>
        /// Passed unchanged to CopySectionDay; the constructor starts it at All.
        /// </summary>
        public CopyEntriesAuthorOption AuthorFilter { get; set; }
        #endregion Properties

        #region Constructors

        public CopyDaySectionsViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService, IDiaryService diaryService, JalvaTroState jalvaTroState, ConnectivityService connectivityService)
            : base(navigationService, logProvider)
        {
            this.diaryService = diaryService;
            this.JalvaTroState = jalvaTroState;
            this.ConnectivityService = connectivityService;
            this.deltaUserDialogService = deltaUserDialogService;
            AuthorFilter = CopyEntriesAuthorOption.All;
            ByAuthorSringList = new List<string>() { GetResourceString("dailyLog_CopyDayAllRecords"), GetResourceString("dailyLog_CopyDayMyRecords"), GetResourceString("dailyLog_CopyDayMyCompanyRecords") };
        }

        #endregion Constructors

        #region Methods

        public override void Prepare(DatePickerParams parameter)
        {
            // Sections must be non-null here, because Initialize enumerates it without a check.
            this.Sections = parameter.Sections;
            this.datePickerParams = parameter;
            base.Prepare();
        }

        public override async Task Initialize()
        {
            // Rebuilt from scratch on each Initialize. Example: sections Weather (CanMakeData
            // true), Notes (true) and Photos (false) give two rows, Weather unchecked and Notes
            // checked, so by default only Notes is copied.
            SelectableSections = new MvxObservableCollection<SelectableSection>();
            foreach (Section section in Sections)
                if (section.CanMakeData == true)
                {
                    SelectableSections.Add(new SelectableSection()
                    {
                        Section = section,
                        IsSelected = section.Type != SectionType.Weather
                    });
                }

            await base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Dates use the current culture's short date pattern "d"; SelectedDate is the source
            // day and JalvaTroState.Date is the day being copied onto.
            CopyFromDayMessage = String.Format(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CopyDaySectionsFromDay"), datePickerParams.SelectedDate.ToString("d"));
            CopyToDayMessage = String.Format(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CopyDaySectionsToDay"), JalvaTroState.Date.ToString("d"));
            CopyFromToDayMessage = String.Format(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CopyDaySectionsFromToDay"), datePickerParams.SelectedDate.ToString("d"), JalvaTroState.Date.ToString("d"));
        }

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public System.Windows.Input.ICommand ButtonOKClick
        {
            get
            {
                return new MvvmCross.Commands.MvxAsyncCommand(async () =>
                {
                    await DoButtonOKClick();
                });
            }
        }

        public async Task DoButtonOKClick()
        {
            #region ServerException StackTrace
            object exceptionState = null;
            #endregion ServerException StackTrace

            // Offline: alert and close with a null result, so the caller sees nothing copied and
            // no loading indicator was ever shown.
            if (!ConnectivityService.IsConnected(false))
            {
                await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                await NavigationService.Close(this, null);
            }
            else
            {
                DeltaUserDialogs.ShowLoading();
                // IDs follow the order of SelectableSections and are also written into
                // datePickerParams, the object received in Prepare.
                var selectedSections = SelectableSections.Where(x => x.IsSelected).ToList();
                var selectedSectionIDs = (from x in selectedSections
                                          select x.Section.Id).ToList<int>();
                datePickerParams.SelectedSectionIds = selectedSectionIDs;

                // 0 means success; only 1 and 2 trigger alerts in finally, while 3 (any other
                // exception) closes the dialog with a null result.
                int exceptionCaseNumber = 0;

                #region ExceptionCases

                // The specific catches must come before the general Exception catch, which the
                // compiler enforces; each one only records the exception and a case number for the
                // finally block.
                try
                {
                    // Copies from SelectedDate to JalvaTroState.Date within the current diary; the
                    // literal true and AuthorFilter are passed straight through to the service.
                    await diaryService.CopySectionDay(JalvaTroState.Diary, datePickerParams.SelectedSectionIds, datePickerParams.SelectedDate, JalvaTroState.Date, true, AuthorFilter);

                    // These three messages are published only after a successful copy, before the
                    // loading indicator is hidden and the dialog closes with the selected IDs.
                    MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "InvalidateDayData"));
                    MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DataChanged"));
                    MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "RefreshVisibleDataForced"));

                    DeltaUserDialogs.HideLoading();
                    await NavigationService.Close(this, selectedSectionIDs);
                }
                catch (NotResponseException notResponseException)
                {
                    exceptionState = notResponseException;
                    exceptionCaseNumber = 1;
                }
                catch (ServerException serverException)
                {
                    exceptionState = serverException;
                    exceptionCaseNumber = 2;
                }
                catch (Exception exception)
                {
                    exceptionState = exception;
                    exceptionCaseNumber = 3;
                }
                finally
                {
                    // exceptionCaseNumber stays 0 on success, so nothing runs here then; each
                    // failure case hides the loading indicator itself, because an exception skips
                    // the HideLoading in the try block.
                    switch (exceptionCaseNumber)
                    {
                        case 1:
                            DeltaUserDialogs.HideLoading();
                            // The dialog stays open after this alert, so the user can press OK
                            // again.
                            await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
                            break;

                        #region ServerException

                        case 2:
                            ServerException exceptionMessage = (ServerException)exceptionState;

                            // Logs the class name and message under the SelectedDateCopyAll tag
                            // before the alert; the dialog stays open afterwards.
                            _log.Error(string.Format("{0} : SelectedDateCopyAll : {1}", this.GetType().ToString(), exceptionMessage.Message));

                            DeltaUserDialogs.HideLoading();
                            // The helper gets the dialog service and the BaseException crash-log
                            // level, then shows the server exception with an empty second
                            // argument.
                            ExceptionAlertHelper alertHelper = new ExceptionAlertHelper(this.deltaUserDialogService, SendCrashLogLevel.BaseException);
                            await alertHelper.ShowAlertAsync(exceptionMessage, "");
                            break;

                            #endregion ServerException

                        case 3:
                            // Any other exception is only logged, and the dialog closes with null
                            // without showing the user an alert.
                            _log.Error(string.Format("{0} : SelectedDateCopyAll : {1}", this.GetType().ToString(), ((Exception)exceptionState).Message));

                            DeltaUserDialogs.HideLoading();
                            await NavigationService.Close(this, null);
                            break;
                    }
                }

                #endregion ExceptionCases
            }
        }

        public System.Windows.Input.ICommand ButtonCancelClick
        {
            get
            {
                return new MvvmCross.Commands.MvxAsyncCommand(async () =>
                {
                    await DoButtonCancelClickAsync();
                });
            }
        }

        public async Task DoButtonCancelClickAsync()
        {
            // Closes with a null result, the same value the offline and unexpected-error paths
            // return.
            await NavigationService.Close(this, null);
        }

        #endregion Methods
    }
}

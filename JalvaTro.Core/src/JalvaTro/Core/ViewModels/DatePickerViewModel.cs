/*
 * Drives a calendar dialog that either moves the app's shared current day or starts copying
 * entries between days, and supplies the calendar with day records, status texts and colours.
 * Prepare stores the DatePickerParams, whose Mode decides in ProcessDateSelection what happens
 * next: setting JalvaTroState.Date, publishing a copy message, or opening
 * CopyDaySectionsViewModel. The OK and Today commands close the dialog only when that processing
 * returns true. Closing or destroying the view publishes "SelectionDateClosing" with the same
 * parameters. Also holds a titled list type and a converter that writes a date as weekday plus
 * short date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using GalroVan.Core;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Converters;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.ResxLocalization;
using Plugin.Connectivity.Abstractions;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// A List&lt;T&gt; copied from the given items, with a Title so the group can be shown as a
    /// section.
    /// </summary>
    public class DailyLogSection<T> : List<T> where T : new()
    {
        public string Title { get; set; }

        public DailyLogSection(IEnumerable<T> collection) : base(collection)
        {
        }

    }

    public class SelectedDayToString : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // Uses the current culture's full weekday name and short date pattern; the cultureInfo
            // argument is not passed to ToString.
            return string.Format("{0} {1}",
                     value.ToString("dddd"), value.ToString("d"));
        }
    }

    public class DatePickerViewModel : BaseViewModel<DatePickerParams>
    {
        DateTime _date;
        DatePickerParams _datePickerParams;
        private JalvaTroState JalvaTroState { get; set; }
        private IDiaryService diaryService;

        public DatePickerParams DatePickerParams
        {
            get => _datePickerParams;
            set
            {
                SetProperty(ref _datePickerParams, value);
            }
        }

        /// <summary>
        /// Only the date part is stored, so a time of day never affects the comparisons with
        /// JalvaTroState.Date.
        /// </summary>
        public DateTime Date
        {
            get => _date.Date;
            set
            {
                SetProperty(ref _date, value.Date);
            }
        }

        /// <summary>
        /// Month of Date; raised by name when the view should colour the month's days again.
        /// </summary>
        public int Month
        {
            get { return Date.Month; }
        }
        private ConnectivityService ConnectivityService { get; set; }

        public DatePickerViewModel(IMvxNavigationService navigationService,
            JalvaTroState jalvaTroState,
            IMvxLogProvider logProvider,
            IDiaryService diaryService,
            ConnectivityService connectivityService)
            : base(navigationService, logProvider)
        {
            JalvaTroState = jalvaTroState;
            // The picker opens on the app's shared current day.
            Date = JalvaTroState.Date;
            this.diaryService = diaryService;
            ConnectivityService = connectivityService;
        }

        public override void Prepare(DatePickerParams parameter)
        {
            this.DatePickerParams = parameter;
        }

        public override Task Initialize()
        {
            return base.Initialize();
        }


        public override void ViewAppeared()
        {
            // Raising Month when the view appears makes the view colour that month's days again.
            RaisePropertyChanged("Month");
        }
        public override void ViewDisappeared()
        {
            // ViewDisappeared and ViewDestroy both publish this message, so a listener can receive
            // it twice for one dialog.
            var deltaMessage = new DeltaDataUpdatedMessage(this, "SelectionDateClosing", DatePickerParams);
            MvxMessenger.Publish(deltaMessage);
            base.ViewDisappeared();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            var deltaMessage = new DeltaDataUpdatedMessage(this, "SelectionDateClosing", DatePickerParams);
            MvxMessenger.Publish(deltaMessage);
            base.ViewDestroy(viewFinishing);
        }


        /// <summary>
        /// Each read of these command properties creates a new command instance.
        /// </summary>
        public ICommand ButtonOKClick => new MvxAsyncCommand(() =>
        {
            return DoButtonOKClick();
        });

        public ICommand ButtonCancelClick => new MvxCommand(async () =>
        {
            await DoButtonCancelClickAsync();
        });

        public ICommand ButtonTodayClick => new MvxAsyncCommand(() =>
        {
            return DoButtonTodayClick();
        });

        public async Task DoButtonOKClick()
        {

            // The date-only Date is copied into the parameters so ProcessDateSelection and message
            // listeners see the choice. The dialog stays open when processing returns false.
            this.DatePickerParams.SelectedDate = Date;
            if (await ProcessDateSelection())
                await this.NavigationService.Close(this);

        }
        public async Task DoButtonCancelClickAsync()
        {
            await this.NavigationService.Close(this);

        }

        public async Task DoButtonTodayClick()
        {

            // Today ignores the date currently shown in the picker.
            this.DatePickerParams.SelectedDate = DateTime.Today;
            if (await ProcessDateSelection())
                await this.NavigationService.Close(this);
        }
        private async Task<bool> ProcessDateSelection()
        {
            DeltaDataUpdatedMessage deltaMessage = null;
            bool canProcess = true;
            _log.Warn("ProcessDateSelection 1");
            // Select only writes the shared date. Copy refuses the same day or an offline device,
            // and otherwise publishes "SelectedDateCopy". CopyAll returns true in both branches,
            // so the dialog also closes after the same-day alert; in the other branch the new
            // screen is awaited first. A mode that matches no case leaves canProcess true.
            switch (this.DatePickerParams.Mode)
            {
                case DatePickerParamsMode.Select:
                    _log.Warn("ProcessDateSelection 2");
                    JalvaTroState.Date = this.DatePickerParams.SelectedDate;
                    _log.Warn("ProcessDateSelection 3");
                    break;
                case DatePickerParamsMode.Copy:
                    if (JalvaTroState.Date == this.DatePickerParams.SelectedDate)
                    {
                        await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("dailyLog_CanNotCopyFromTheSameDay"));
                        canProcess = false;
                    }
                    else if (!ConnectivityService.IsConnected(false))
                    {
                        await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_CanNotInOffline"));
                        canProcess = false;
                    }
                    else
                    {
                        deltaMessage = new DeltaDataUpdatedMessage(this, "SelectedDateCopy", DatePickerParams);

                        MvxMessenger.Publish(deltaMessage);
                    }
                    break;
                case DatePickerParamsMode.CopyAll:
                    if (JalvaTroState.Date == this.DatePickerParams.SelectedDate)
                    {
                        await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("dailyLog_CanNotCopyFromTheSameDay"));
                        canProcess = true;
                    }
                    else
                    {
                        canProcess = true;
                        await NavigationService.Navigate<CopyDaySectionsViewModel, DatePickerParams, List<int>>(this.DatePickerParams);
                    }

                    break;
            }
            return canProcess;
        }
        public async Task<List<Day>> GetDays(DateTime fromDate, DateTime toDate)
        {
            // Reads the shared diary's days between the two dates, with ServerFirst as the data
            // source.
            var result = await diaryService.GetDiaryDaysAsync(JalvaTroState.Diary, fromDate, toDate, RequiredDataSource.ServerFirst);
            return result;
        }

        /// <summary>
        /// Loads the days used for colouring. The range starts on the first of the navigated month
        /// moved back 62 days (31 * 2), raised to MinDiaryDate if that is earlier. It ends at the
        /// current time, lowered to MaxDiaryDate if that is later. Any failure while loading is
        /// swallowed, and an empty list is returned.
        /// </summary>
        public async Task<List<Day>> ColorMonthDays(DateTime navigateMonth)
        {
            _log.Trace("ColorMonthDays");
            var startDate = new DateTime(navigateMonth.Year, navigateMonth.Month, 1);
            var substractFrom = DateTime.Now;
            //the backed store get 2 months from main date
            startDate = startDate.AddDays(-(31 * 2));

            if (substractFrom > DateTime.Now)
                substractFrom = DateTime.Now;
            if (startDate < DatePickerParams.MinDiaryDate)
                startDate = DatePickerParams.MinDiaryDate;

            if (substractFrom > DatePickerParams.MaxDiaryDate)
                substractFrom = DatePickerParams.MaxDiaryDate;
            List<Day> days = new List<Day>();
            try
            {
                days = await GetDays(startDate, substractFrom);

            }
            catch (Exception)
            {
            }
            return days;
        }
        public string DayText(Day value)
        {
            // A null day, or one without LockInfo, gets empty text. Otherwise the first match wins
            // in this order: non-working day, then temporary, permanent and user lock, then has
            // data, then no data. A non-working day that is also temporarily locked therefore
            // shows the non-working text.
            if (value == null || value.LockInfo == null)
            {
                return "";
            }
            if (value.NonWorkingDay)
                return GetResourceString("dailyLog_Day_NonWorkinDay");
            else if (value.LockInfo.Lock == Lock.TemporaryLock)
                return GetResourceString("dailyLog_Day_TemponaryLock");
            else if (value.LockInfo.Lock == Lock.PernamentLock)
                return GetResourceString("dailyLog_Day_PermanentLock");
            else if (value.LockInfo.Lock == Lock.UserLock)
                return GetResourceString("dailyLog_Day_UserLock");
            else if (value.HasAnyData)
                return GetResourceString("dailyLog_Day_HasAnyData");
            else
                return GetResourceString("dailyLog_Day_NoData");
        }
        public System.Drawing.Color DayColor(Day day)
        {
            // A new SingleBackgroundValueConverter is created for every day that is coloured.
            return new SingleBackgroundValueConverter().Convert(day);
        }
    }
}

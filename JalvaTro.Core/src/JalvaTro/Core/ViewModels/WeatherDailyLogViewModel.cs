/*
 * Shows one section's weather for the selected day in the daily log and lets the user download,
 * describe or delete it. RefreshDataAsync loads the day's WeatherHeader from IWeatherService or
 * builds a placeholder from the section's WeatherHours setting. FillEntryList then wraps each
 * entry in a WeatherEntryViewItem for EntryList. The base action fetches weather for the project's
 * coordinates, SaveDescription creates or updates the header, and the toolbar delete command
 * removes the whole header. The current WeatherHeader is the shared state that ReadOnly,
 * Description, FAB visibility and the toolbar all read, so it must be set before they are used.
 */
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Modules.Weather;
using JalvaTro.Core.Services;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels.DailyLog.Weather;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using MvvmCross;
using JalvaTro.Data.Models.Sync;

namespace JalvaTro.Core.ViewModels
{
    public class WeatherDailyLogViewModel : DailyLogBaseViewModelWithDescription
    {
        private IWeatherService weatherService;

        #region Properties

        /// <summary>
        /// Rebuilt by FillEntryList, with one view item for each entry of the current header.
        /// </summary>
        public MvxObservableCollection<WeatherEntryViewItem> EntryList { get; set; }
        #endregion

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        public  WeatherDailyLogViewModel(
                IMvxNavigationService navigationService, 
                IMvxLogProvider logProvider,
                JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService,
                JalvaTroState jalvaTroState,
                ISettings settings,
                IWeatherService weatherService) : base(navigationService, logProvider,deltaUserDialogService,jalvaTroState,settings)
        {
            this.weatherService = weatherService;
            _weatherTypeList = new WeatherTypeList();
            CanSearch = false;
        }

        public override void RefreshToolBar()
        {
            base.RefreshToolBar();
            // The delete item is added only for a visible fragment whose section allows data entry
            // and whose loaded header reports IsAuthor; otherwise the base toolbar is left as it
            // is.
            if (this.DailyLogFragmentViewModel!=null && this.VisibleToUser 
                && this.Section.CanMakeData 
                && this.WeatherHeader!=null
                && this.WeatherHeader.IsAuthor) {
                this.DailyLogFragmentViewModel.ToolBarMenuItem2 = new ToolBarMenuItem
                {
                    Caption = GetResourceString("common_Delete"),
                    Command = this.DeleteWeatherHeaderAsync,
                    Visible = true,
                    Enabled = true,
                    Icon = "ic_attachments_trash"
                };
            }
        }

        protected override void ClearData()
        {
            base.ClearData();
            // After clearing, the view holds an unsaved placeholder header rather than none,
            // because later members such as ReadOnly and GetFabVisibility read WeatherHeader
            // directly.
            WeatherHeader = GenerateWeatherHeader(Section);
            FillEntryList();
        }

        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            // The date is captured before the await. If the user switches day while the load runs,
            // the result is discarded and false is returned, so stale weather never replaces the
            // new day's data.
            var RequestDate = SelectedDay.Date;

            WeatherHeader weatherHeader = null;
            if (refreshSourceData)
                weatherHeader = await GetWeatherDayData(SelectedDay.Date, Section);
            // No stored header, or refreshSourceData set to false, gives a placeholder built from
            // the section settings.
            if (weatherHeader == null)
                weatherHeader = GenerateWeatherHeader(Section);

            if (RequestDate == SelectedDay.Date)
            {
                WeatherHeader = weatherHeader;
                
                FillEntryList();
                // Records which day the view now holds data for.
                _haveDataFor = RequestDate;
                RefreshDescriptionToolBarIcon();
            }

            return RequestDate == SelectedDay.Date;
        }

        private WeatherHeader _weatherHeader;
        public WeatherHeader WeatherHeader
        {
            get { return _weatherHeader; }
            set { SetProperty(ref _weatherHeader, value, "WeatherHeader");
            }
        }

        private WeatherTypeList _weatherTypeList;
        public WeatherTypeList WeatherTypeList
        {
            get { return _weatherTypeList; }
            set { SetProperty(ref _weatherTypeList, value, "WeatherTypeList"); }
        }

        private void FillEntryList()
        {
            // A new collection is built each time and EntryList is an auto-property, so the
            // explicit property change below is what makes the view rebind.
            EntryList = new MvxObservableCollection<WeatherEntryViewItem>();
            if (WeatherHeader != null
                && WeatherHeader.WeatherEntries != null)
            {
                foreach (var entry in WeatherHeader.WeatherEntries)
                {
                    EntryList.Add(new WeatherEntryViewItem(entry, this));
                }
            }
            
            RaisePropertyChanged(() => EntryList);
        }

        public IMvxAsyncCommand<WeatherEntry> ItemClickedCommand
        {
            get
            {
                _itemClick = _itemClick ?? new MvxAsyncCommand<WeatherEntry>(
                    async (x) => {
                        // The list is disabled so a second tap cannot start another navigation.
                        // The detail view model receives this instance and can read SelectedItem
                        // from it.
                        ListViewEnabled = false;
                        SelectedItem = x;
                        await NavigationService.Navigate<WeatherDetailViewModel, WeatherDailyLogViewModel>(this);
                    }
                );
                return _itemClick;
            }
        }
        MvxAsyncCommand<WeatherEntry> _itemClick;


        public IMvxAsyncCommand DeleteWeatherHeaderAsync
        {
            get {
                _DeleteWeatherHeaderAsync = _DeleteWeatherHeaderAsync ?? new MvxAsyncCommand(
                    async (x) =>
                    {
                        DeltaUserDialogs.ShowLoading(Resources.ResourceManager.GetString("common_DeletingEntries"));
                        // An Id of 0 means the header was never stored, so nothing is deleted; the
                        // refresh below still runs.
                        if (this.WeatherHeader.Id != 0)
                        {
                            try
                            {
                                // Only the local copy is deleted. Other views hear about it
                                // through the DataDeleted message, and only when the service
                                // reports success.
                                if (await weatherService.DeleteWeatherHeader(WeatherHeader, this.Section, SelectedDay.Date, RequiredDataSource.Local))
                                    MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, DeltaDataUpdatedMessage.DataDeleted));
                            }
                            catch (NotConnectedException)
                            {
                                await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_CanNotInOffline"));
                                
                            }
                            catch (NotResponseException)
                            {
                                await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_NotResponseExceptionTryLater"));
                            }
                            catch (ServerException se)
                            {
                                await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(se, "");
                            }
                        }
                        // Reloading after the delete fetches what remains, or a placeholder when
                        // the header is gone.
                        await RefreshDataAsync(true);
                        DeltaUserDialogs.HideLoading();
                    }
                );
                return _DeleteWeatherHeaderAsync;
            }
        }
        MvxAsyncCommand _DeleteWeatherHeaderAsync;


        public override string Description
        {
            get
            {
                return this.WeatherHeader?.Description;
            }
        }

        public override async Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();

            SelectedItem = null;
            DeltaUserDialogs.ShowLoading(Resources.ResourceManager.GetString("common_LoadingData"));
            // Weather is fetched for the project's position, so without both coordinates the user
            // only gets a toast.
            if (JalvaTroState.Project.Latitude == null ||  JalvaTroState.Project.Longitude == null )
            {
                try
                {
                    DeltaUserDialogs.Toast(Resources.ResourceManager.GetString("weather_NoGpsCoordinates"));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                }
            }
            else
            {
                try
                {
                    // The downloaded header replaces the current one and the list is rebuilt;
                    // DataInserted lets other views refresh.
                    WeatherHeader = await DownloadWeather(WeatherHeader);
                    FillEntryList();
                    MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, DeltaDataUpdatedMessage.DataInserted));
                }
                catch (NotConnectedException)
                {
                    await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_NotConnectedException"));
                }
                catch (Exception ex)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex, "");
                }
            }
            // These run on every path, including errors, so the toolbar icon, FAB and loading
            // indicator match the header that is now set.
            RefreshDescriptionToolBarIcon();
            DailyLogFragmentViewModel.FabVisibility = GetFabVisibility();
            DeltaUserDialogs.HideLoading();
        }

        public override bool GetFabVisibility()
        {
            // The FAB needs both an editable header and the base conditions, and WeatherHeader
            // must not be null here.
            return WeatherHeader.CanChange && base.GetFabVisibility();
        }

        private async Task<WeatherHeader> DownloadWeather(WeatherHeader weatherHeader)
        {
            // Asks the service to import the day's weather first, then reads back the header that
            // the import produced.
            await weatherService.PostImportWeatherAsync(Section, SelectedDay.Date);
            return await this.weatherService.GetWeatherAsync(this.Section, SelectedDay.Date, default(RequiredDataSource));
        }

        private async Task<WeatherHeader> GetWeatherDayData(DateTime date, Section section)
        {
            try
            {
                return await weatherService.GetWeatherAsync(section, date, default(RequiredDataSource));
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        private WeatherHeader GenerateWeatherHeader(Section section)
        {
            WeatherHeader ret = new WeatherHeader();
            ret.WeatherEntries = new List<WeatherEntry>();
            ret.Date = SelectedDay.Date;
            ret.SectionId = section.Id;
            // Expects a "WeatherHours" setting that holds a JSON list of hours; without it Find
            // returns null and reading Value throws. For a list such as [8, 14], the header gets
            // two Sunny entries with Time 8 and 14. All stay unsaved because the header Id stays
            // 0.
            var test = section.Settings.Find(f => f.Key == "WeatherHours");
            var values = JToken.Parse(test.Value).Values();
            foreach (var value in values)
            {
                string sValue = (string)value;
                var item = new WeatherEntry();
                item.Time = int.Parse(sValue);
                item.Type = WeatherType.Sunny;
                ret.WeatherEntries.Add(item);
            }
            return ret;
        }

        protected override async Task<bool> SaveDescription(string description)
        {
            bool result = false;
            if (this.WeatherHeader.CanChange)
            {
                this.WeatherHeader.Description = description;
                // An Id of 0 marks a header that is not yet stored. The Id returned on create is
                // kept so the next save updates instead of creating again.
                if (this.WeatherHeader.Id == 0)
                {
                    WeatherHeader.Id = await weatherService.CreateWeatherHeader(this.Section, SelectedDay.Date, this.WeatherHeader);
                }
                else
                {
                    await weatherService.UpdateWeatherHeader(this.Section, SelectedDay.Date, this.WeatherHeader);
                }
                result = true;
            }
            else
                await DeltaUserDialogService.AlertAsync(GetResourceString("weather_UpdateOtherUserDataDenied"));

            return result;
        }

        protected override bool GetCopyVisibility()
        {
            // Copying is never offered for weather.
            return false;
        }

        public override bool ReadOnly
        {
            get
            {
                // The view is read-only when the base says so or when the current header cannot be
                // changed.
                return base.ReadOnly || !WeatherHeader.CanChange;
            }
        }

#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
        protected override async System.Threading.Tasks.Task<int> CopySectionDay(List<int> sectionIds, DateTime dateFrom, DateTime dateTo, bool copyWithAttachments = true)
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
        {
            // Отменить копирование даннных по погоде, т.к. будет копироваться предыдущее значение без обновления
            var count = 0;
            // The selected day is reloaded and its weather downloaded anew, but only when the
            // project has both coordinates; the method always returns 0.
            if (JalvaTroState.Project.Latitude != null && JalvaTroState.Project.Longitude != null)
            {
                try
                {
                    WeatherHeader = null;
                    await RefreshDataAsync(true);
                    WeatherHeader = await DownloadWeather(WeatherHeader);
                    FillEntryList();
                }
                catch(ServerException se)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(se, "");
                }
            }
            return count;
        }

        /// <summary>
        /// Weather entries are the hours of the one header and are not deleted one by one; the
        /// header is deleted with DeleteWeatherHeaderAsync. Nothing is deleted here.
        /// </summary>
        public override Task<bool> DoDeleteEntry(int id)
        {
            return Task.FromResult(false);
        }

        protected override async System.Threading.Tasks.Task DeleteLocalEntryDayData(Data.Section section, DateTime date)
        {
            // Removing local day data, checking for local changes and syncing are all delegated to
            // IWeatherService.
            await weatherService.DeleteLocalDayDataAsync(section, date);
        }

        protected override async Task<bool> IsLocalHeaderChangedAsync(Section section, DateTime date)
        {
            return await weatherService.IsLocalHeaderChanged(section, date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnectedAsync(Section section, DateTime? date)
        {
            return await weatherService.SyncLocalHeaderIfConnected(Section, SelectedDay.Date);
        }

        public override async Task<bool> TestUpdateServerEntry(int id=0)
        {
            if (id == 0)
            {
                // This needs at least one entry: it writes a fixed precipitation value into the
                // first entry and saves the header through the service. The method always returns
                // false.
                WeatherHeader.WeatherEntries[0].Precipitation = 111;
                await weatherService.UpdateWeatherHeader(Section, SelectedDay, WeatherHeader);
            }
            return false;
        }
    }
}

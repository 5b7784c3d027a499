/*
 * Row item for one weather entry in a daily log list. It copies the fields of a source
 * WeatherEntry and keeps the owning view model, whose dialog service and UpdatedAt flag it uses
 * for its alert command and visibility properties.
 */
using GalroVan.Data;
using JalvaTro.Data;
using MvvmCross.Commands;
using System;
using System.Text;
using static JalvaTro.Data.BillingEnum;

namespace JalvaTro.Core.ViewModels.DailyLog.Weather
{
    public class WeatherEntryViewItem : WeatherEntry
    {
        public DailyLogBaseViewModel MainViewModel;
        private IMvxAsyncCommand alertTimeCommand;

        /// <summary>
        /// True only when HoursAfterLegalDeadline has a value above zero; null, zero or a negative
        /// value hides the alert.
        /// </summary>
        public bool AlertTimeVisibility
        { 
            get 
            {
                if (HoursAfterLegalDeadline != null)
                {
                    return HoursAfterLegalDeadline.Value > 0;
                }

                return false;
            }
 
        }

        /// <summary>
        /// Field-by-field copy; any WeatherEntry field not listed here keeps its default on the
        /// item.
        /// </summary>
        public WeatherEntryViewItem(WeatherEntry item, WeatherDailyLogViewModel weatherDailyLogViewModel)
        {
            MainViewModel = weatherDailyLogViewModel;
            this.Id = item.Id;
            this.CreatedAt = item.CreatedAt;
            this.UpdatedAt = item.UpdatedAt;

            this.WeatherHeaderId = item.WeatherHeaderId;
            this.Time = item.Time;
            this.Temperature = item.Temperature;
            this.Humidity = item.Humidity;
            this.WindSpeed = item.WindSpeed;
            this.WindBearing = item.WindBearing;
            this.Precipitation = item.Precipitation;
            this.Type = item.Type;
            this.TemperatureReadOnly = item.TemperatureReadOnly;
            this.TemperatureFromSensor = item.TemperatureFromSensor;
            this.HoursAfterLegalDeadline = item.HoursAfterLegalDeadline;
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public IMvxAsyncCommand ShowAlertTimeCommand => alertTimeCommand = alertTimeCommand ?? new MvxAsyncCommand(async () =>
        {
            // Time comes before date in the text, separated by two spaces. This string and the
            // hours value fill the two placeholders of the localized alert text.
            string dateTimeUpdatedValue = string.Format("{0}  {1}", UpdatedAt.ToShortTimeString(), UpdatedAt.ToShortDateString());                        
            await MainViewModel.DeltaUserDialogService.AlertAsync(string.Format(GetResourceString("dailyLog_HoursAfterLegalDeadlineAlertText"), dateTimeUpdatedValue, HoursAfterLegalDeadline), GetResourceString("dailyLog_HoursAfterLegalDeadlineAlert"));
        });

        string GetResourceString(string index)
        {
	        return Properties.Resources.ResourceManager.GetString(index);
        }

        public bool UpdatedAtVisible
        {
            // Needs both the view model's flag and an UpdatedAt later than DateTime.MinValue, the
            // value of an unset date.
            get { return MainViewModel.UpdatedAtVisible && UpdatedAt > DateTime.MinValue; }
        }
    }
}

/*
 * Edits one weather entry of a daily log's weather header. When the view appears, the entry's
 * values are copied into the bindable properties, and read-only flags are set from the parent
 * header and the section's field modes. After that, one validation rule per field and one "All"
 * rule are registered, and the error-text properties read their results. On save, the properties
 * are written back into the matching entry inside the parent's header. The whole header then goes
 * to the weather service, which creates it or updates it, and the parent reloads.
 */
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Services;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.Modules.Weather;
using JalvaTro.Data;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmValidation;
using Plugin.Settings.Abstractions;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Converters;
using MvvmCross.Binding;

namespace JalvaTro.Core.ViewModels
{
    public class WeatherDetailViewModel : DetailBaseViewModel<WeatherDailyLogViewModel, WeatherEntry>
    {
        private IWeatherService weatherService;
        private int _Time;
        private double? _Temperature;
        private double? _Humidity;
        private double? _WindSpeed;
        private double? _WindBearing;
        private double? _Precipitation;
        private byte? _Type;
        private bool _TemperatureReadOnly;
        /// <summary>
        /// Built once in the constructor; SelectedType searches it to turn the stored type byte
        /// into a list item.
        /// </summary>
        public WeatherTypeList _WeatherTypeList;
        public WeatherTypeList WeatherTypeList { get { return this._WeatherTypeList; } }
        public int WeatherDetailTime
        {
            get { return this._Time; }
            set
            {
                SetProperty(ref this._Time, value);
            }
        }
        public double? WeatherDetailTemperature
        {
            get { return this._Temperature; }
            set
            {
                SetProperty(ref _Temperature, value);
            }
        }
        public double? WeatherDetailHumidity
        {
            get { return this._Humidity; }
            set
            {
                SetProperty(ref _Humidity, value);
            }
        }
        public double? WeatherDetailWindSpeed
        {
            get { return this._WindSpeed; }
            set
            {
                SetProperty(ref _WindSpeed, value);
            }
        }
        public double? WeatherDetailWindBearing
        {
            get { return this._WindBearing; }
            set
            {
                SetProperty(ref _WindBearing, value);
            }
        }
        public double? WeatherDetailPrecipitation
        {
            get { return this._Precipitation; }
            set
            {
                SetProperty(ref _Precipitation, value);
            }
        }
        /// <summary>
        /// The stored byte is the only state for the type; SelectedType is computed from it.
        /// </summary>
        public byte? WeatherDetailType
        {
            get { return this._Type; }
            set
            {
                SetProperty(ref _Type, value);
                // SelectedType has no field of its own, so it must be announced here too, or a
                // bound picker would keep showing the old choice after the byte changes.
                this.RaisePropertyChanged(nameof(SelectedType));
            }
        }
        public WeatherType SelectedType
        {
            // The getter matches list items on the current byte, and the setter stores only the
            // item's Type, so both ways go through WeatherDetailType.
            get { return WeatherTypeList.Find(l => l.Type == WeatherDetailType); }
            set { WeatherDetailType = value.Type; }
        }
        public bool TemperatureReadOnly
        {
            get { return this._TemperatureReadOnly; }
            set
            {
                SetProperty(ref _TemperatureReadOnly, value);
            }
        }

        /// <summary>
        /// Each error text is computed from the validator on every read; it reaches the view only
        /// when ProcessValidationError raises its name.
        /// </summary>
        public string WeatherDetailTimeErrorMsg { get { return PropertyIsValidText(() => WeatherDetailTime); } }

        public string WeatherDetailTemperatureErrorMsg { get { return PropertyIsValidText(() => WeatherDetailTemperature); } }

        public string WeatherDetailHumidityErrorMsg { get { return PropertyIsValidText(() => WeatherDetailHumidity); } }

        public string WeatherDetailWindSpeedErrorMsg { get { return PropertyIsValidText(() => WeatherDetailWindSpeed); } }

        public string WeatherDetailWindBearingErrorMsg { get { return PropertyIsValidText(() => WeatherDetailWindBearing); } }

        public string WeatherDetailPrecipitationErrorMsg { get { return PropertyIsValidText(() => WeatherDetailPrecipitation); } }

        public string WeatherDetailTypeErrorMsg { get { return PropertyIsValidText(() => WeatherDetailType); } }


        public WeatherDetailViewModel(IMvxNavigationService navigationService, ConnectivityService connectivityService, IWeatherService weatherService, IMvxLogProvider logProvider, StartAppState startAppState, JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService, ISettings settings) : base(navigationService, connectivityService, logProvider, startAppState, deltaUserDialogService, settings)
        {
            this.weatherService = weatherService;

            _WeatherTypeList = new WeatherTypeList();

        }
        public override void ViewAppearing()
        {
            // Without a selected item in the parent, nothing is loaded and no read-only flag is
            // set.
            if (ParentDailyLogViewModel.SelectedItem != null)
            {
                // A non-null entry means an existing entry is being opened; otherwise the fields
                // keep their defaults for a new one.
                if ((this._Entry != null))
                {
                    this.WeatherDetailTime = this._Entry.Time;
                    this.WeatherDetailTemperature = this._Entry.Temperature;
                    this.WeatherDetailHumidity = this._Entry.Humidity;
                    this.WeatherDetailWindSpeed = this._Entry.WindSpeed;
                    this.WeatherDetailWindBearing = this._Entry.WindBearing;
                    this.WeatherDetailPrecipitation = this._Entry.Precipitation;
                    // The cast keeps a null Type as null when no type was selected on the entry.
                    this.WeatherDetailType = (byte?)this._Entry.Type;
                    // Once ReadOnly is true it stays true; it also becomes true when the current
                    // user is not the header's author.
                    this.ReadOnly = this.ReadOnly || !this.ParentDailyLogViewModel.WeatherHeader.IsAuthor;
                    // Temperature is locked if the whole view is read-only, if the entry itself
                    // marks it, or if the section's "Temperature" field mode is ReadOnly.
                    this.TemperatureReadOnly = this.ReadOnly || this._Entry.TemperatureReadOnly || this.Section.Fields.Find(f => f.Name == "Temperature").Mode == SectionFieldMode.ReadOnly;
                    // Returning here skips the new-entry branch, which would otherwise overwrite
                    // the flag without the entry's own setting.
                    return;
                }

                // For a new entry there is no entry-level flag, so only the view state and the
                // section field mode decide.
                this.TemperatureReadOnly = this.ReadOnly || this.Section.Fields.Find(f => f.Name == "Temperature").Mode == SectionFieldMode.ReadOnly;
            }
        }

        public override void ViewAppeared()
        {
            // Each field rule passes when the value is present or when the section does not mark
            // that field Required.
            Validator.AddRule(nameof(WeatherDetailTime), () => RuleResult.Assert(!WeatherDetailTime.Equals(null) || !(this.Section.Fields.Find(r => r.Name == "Time").Mode == SectionFieldMode.Required), "Time"));
            Validator.AddRule(nameof(WeatherDetailTemperature), () => RuleResult.Assert(!WeatherDetailTemperature.Equals(null) || !(this.Section.Fields.Find(r => r.Name == "Temperature").Mode == SectionFieldMode.Required), "Temperature"));
            // Humidity must also not be negative; null < 0 is false, so null only fails when the
            // field is Required. For example, -5 fails, null fails if Required, and null passes if
            // optional.
            Validator.AddRule(nameof(WeatherDetailHumidity), () => RuleResult.Assert((!(WeatherDetailHumidity < 0)) && (!(WeatherDetailHumidity.Equals(null) && this.Section.Fields.Find(r => r.Name == "Humidity").Mode == SectionFieldMode.Required)), "Humidity"));
            Validator.AddRule(nameof(WeatherDetailWindSpeed), () => RuleResult.Assert(!WeatherDetailWindSpeed.Equals(null) || !(this.Section.Fields.Find(r => r.Name == "WindSpeed").Mode == SectionFieldMode.Required), "WindSpeed"));
            Validator.AddRule(nameof(WeatherDetailWindBearing), () => RuleResult.Assert(!WeatherDetailWindBearing.Equals(null) || !(this.Section.Fields.Find(r => r.Name == "WindBearing").Mode == SectionFieldMode.Required), "WindBearing"));
            Validator.AddRule(nameof(WeatherDetailPrecipitation), () => RuleResult.Assert(!WeatherDetailPrecipitation.Equals(null) || !(this.Section.Fields.Find(r => r.Name == "Precipitation").Mode == SectionFieldMode.Required), "Precipitation"));
            // A type of 0 counts as unset just like null, so with a Required "Type" field both
            // fail.
            Validator.AddRule(nameof(WeatherDetailType), () => RuleResult.Assert((!(WeatherDetailType.Equals(null) || WeatherDetailType.Value == (int)0)) || !(this.Section.Fields.Find(r => r.Name == "Type").Mode == SectionFieldMode.Required), "Type"));
            // At least one of type (non-zero), precipitation, wind bearing, wind speed, humidity
            // or temperature must be set; the time is not counted, so a time on its own fails.
            Validator.AddRule("All", () => RuleResult.Assert(((!(WeatherDetailType.Equals(null) || WeatherDetailType.Value == (int)0)) || !WeatherDetailPrecipitation.Equals(null) || !WeatherDetailWindBearing.Equals(null) || !WeatherDetailWindSpeed.Equals(null) || !WeatherDetailHumidity.Equals(null) || !WeatherDetailTemperature.Equals(null)), GetResourceString("dailyLog_LeastOneFieldIsRequired")));
            base.ViewAppeared();
        }

        protected override async Task<bool> SaveData()
        {
            // The entry is found in the header's own list and edited in place, so the header sent
            // to the service below carries the change. The hour tells apart the entries of a header
            // not yet saved, which all have Id 0.
            var entry = this.ParentDailyLogViewModel.WeatherHeader.WeatherEntries.Find(r => r.Id == this.ParentDailyLogViewModel.SelectedItem.Id && r.Time == this._Entry.Time);
            // The entry is matched on both the selected Id and the time the view was opened with,
            // which is read before FieldsToEntry can change the time.
            entry = FieldsToEntry(entry);

            if (this.ParentDailyLogViewModel.WeatherHeader.Id == 0)
            {

                //if the WeatherHeader was never created then we create it and get its id
                this.ParentDailyLogViewModel.WeatherHeader.Id = await weatherService.CreateWeatherHeader(this.Section, ParentDailyLogViewModel.JalvaTroState.Date, ParentDailyLogViewModel.WeatherHeader);
            }
            else
            {

                // The same section and log date go with the header on update as on create, and the
                // header carries the entry edited above.
                await weatherService.UpdateWeatherHeader(this.Section, ParentDailyLogViewModel.JalvaTroState.Date, ParentDailyLogViewModel.WeatherHeader);
            }

            // The parent reloads its data after the service call and then announces WeatherHeader
            // so its bindings read the header again.
            await ParentDailyLogViewModel.RefreshDataRequestAsync(true, false);
            await ParentDailyLogViewModel.RaisePropertyChanged("WeatherHeader");
            // True is returned only after every await finishes; an exception from the service
            // leaves this method before the refresh.
            return true;
        }

        /// <summary>
        /// Copies all seven properties, nulls included, so clearing a field in the view also clears
        /// it on the entry; the same instance is returned.
        /// </summary>
        private WeatherEntry FieldsToEntry(WeatherEntry entry)
        {
            entry.Time = this.WeatherDetailTime;
            entry.Temperature = this.WeatherDetailTemperature;
            entry.Humidity = this.WeatherDetailHumidity;
            entry.WindSpeed = this.WeatherDetailWindSpeed;
            entry.WindBearing = this.WeatherDetailWindBearing;
            entry.Precipitation = this.WeatherDetailPrecipitation;
            entry.Type = this.WeatherDetailType;
            return entry;
        }

        /// <summary>
        /// Raises every error-text property, so bound views read the validator results again after
        /// a failed validation.
        /// </summary>
        protected override void ProcessValidationError()
        {
            this.RaisePropertyChanged(nameof(WeatherDetailTimeErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailTypeErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailTemperatureErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailHumidityErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailWindSpeedErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailWindBearingErrorMsg));
            this.RaisePropertyChanged(nameof(WeatherDetailPrecipitationErrorMsg));
        }

    }
}

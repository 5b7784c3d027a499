/*
 * One weather reading as returned; Time and Type are non-nullable ints, while every measurement is
 * nullable.
 */
using System;

namespace JalvaTro.Data.Models.Day.Weather
{
    public class WeatherEntryResponseModel
    {
        public int Id { get; set; }
        public int Time { get; set; }
        public double? Temperature { get; set; }
        public bool? TemperatureFromSensor { get; set; }
        /// <summary>
        /// A plain bool, separate from the nullable TemperatureFromSensor flag.
        /// </summary>
        public bool TemperatureReadOnly { get; set; }
        public double? Humidity { get; set; }
        public double? WindSpeed { get; set; }
        public double? WindBearing { get; set; }
        public double? Precipitation { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// Nullable, so an absent timestamp is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        
        public int? HoursAfterLegalDeadline { get; set; }
    }
}

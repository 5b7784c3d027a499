/*
 * One weather reading to create. Time and Type are non-nullable ints, the measurements are
 * nullable doubles, and TemperatureFromSensor is a nullable flag.
 */
using System;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Weather
{
	public class CreateWeatherEntryRequestModel
    {
        public int Time { get; set; }
        public int Type { get; set; }
        public double? Temperature { get; set; }
        public double? Precipitation { get; set; }
        public double? WindSpeed { get; set; }
        public double? WindBearing { get; set; }
        public double? Humidity { get; set; }
        public bool? TemperatureFromSensor { get; set; }
    }
}

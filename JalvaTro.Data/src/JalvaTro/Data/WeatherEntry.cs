/*
 * One weather reading in a weather section, with an integer Time, optional measurements, and flags
 * marking a read-only or sensor-sourced temperature.
 */
using System;
using GalroVan.Data;
using JalvaTro.Data.Classes;

namespace JalvaTro.Data
{
	public class WeatherEntry : BaseEditableSyncModel, IHaveHoursAfterLegalDeadline
	{
		public int WeatherHeaderId { get; set; }

		public int Time { get; set; }

		public double? Temperature { get; set; }

		public double? Humidity { get; set; }

		public double? WindSpeed { get; set; }

		public double? WindBearing { get; set; }

		public double? Precipitation { get; set; }

		public int? Type { get; set; }

		public bool TemperatureReadOnly { get; set; }

		public bool TemperatureFromSensor { get; set; }
	}
}

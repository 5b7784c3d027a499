/*
 * SQLite row for a weather reading, derived from BaseModel rather than a sync base, and adding
 * HoursAfterLegalDeadline.
 */
using System;
using GalroVan.Data;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class WeatherEntryOfflineModel : BaseModel
    {
		/// <summary>
		/// The ForeignKey ties each reading to a WeatherHeaderOfflineModel row.
		/// </summary>
		[ForeignKey(typeof(WeatherHeaderOfflineModel))]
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

		public int? HoursAfterLegalDeadline { get; set; }
	}
}

/*
 * Past weather reading for a section. Temperature stays a nullable double, but humidity, wind and
 * precipitation are non-nullable floats, so an unset value there is 0.
 */
using System;

namespace JalvaTro.Data.Models.Day.Weather
{
	public class WeatherHistoryResponseModel
	{
        public int SectionId { get; set; }
        public int Time { get; set; }
        public double? Temperature { get; set; }
        public bool? TemperatureFromSensor { get; set; }
        public float Humidity { get; set; }
        public float WindSpeed { get; set; }
        public float WindBearing { get; set; }
        public float Precipitation { get; set; }
        public int Type { get; set; }
	}
}

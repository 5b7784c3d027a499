/*
 * Defines the request shapes for updating a weather header and its entries, and copies a stored
 * WeatherHeader into them. WeatherHeaderMapper fills the header fields and rebuilds the entry
 * list. Each source entry is mapped through WeatherEntryMapper, which rounds the measurements.
 */
using JalvaTro.Data;
using System;
using System.Collections.Generic;

namespace JalvaTro.Core.ApiService
{
    public class UpdateWeatherEntryRequest
    {
        public int WeatherEntryId { get; set; }
        public float? Temperature { get; set; }
        public float? Humidity { get; set; }
        public float? WindSpeed { get; set; }
        public float? WindBearing { get; set; }
        public float? Precipitation { get; set; }
        public byte? Type { get; set; }
    }

    public class UpdateWeatherHeaderRequest
    {
        public int WeatherHeaderId { get; set; }
        public string Description { get; set; }
        public List<UpdateWeatherEntryRequest> WeatherEntries { get; set; }
    }

    internal class WeatherHeaderMapper
    {
        public static UpdateWeatherHeaderRequest Map(UpdateWeatherHeaderRequest target, WeatherHeader source)
        {
            target.WeatherHeaderId = source.Id;
            target.Description = source.Description;

            // An existing target list is reused but emptied first, so mapping onto the same target
            // twice does not duplicate entries.
            if (target.WeatherEntries == null)
                target.WeatherEntries = new List<UpdateWeatherEntryRequest>();
            else
                target.WeatherEntries.Clear();

            foreach (var item in source.WeatherEntries)
                target.WeatherEntries.Add(WeatherEntryMapper.Map(new UpdateWeatherEntryRequest(), item));

            return target;
        }
    }

    internal class WeatherEntryMapper
    {
        public static UpdateWeatherEntryRequest Map(UpdateWeatherEntryRequest target, WeatherEntry source)
        {
            target.WeatherEntryId = source.Id;
            // Midpoints round away from zero: a temperature of 2.25 becomes 2.3 and -2.25 becomes
            // -2.3. Missing values stay null.
            target.Temperature = source.Temperature.HasValue ? (float?)Math.Round(source.Temperature.Value, 1, MidpointRounding.AwayFromZero) : null;
            // Humidity is rounded to a whole number, so 45.5 becomes 46, while the other
            // measurements keep one decimal.
            target.Humidity = source.Humidity.HasValue ? (float?)Math.Round(source.Humidity.Value, MidpointRounding.AwayFromZero) : null;
            target.WindSpeed = source.WindSpeed.HasValue ? (float?)Math.Round(source.WindSpeed.Value, 1, MidpointRounding.AwayFromZero) : null;
            target.WindBearing = source.WindBearing.HasValue ? (float?)Math.Round(source.WindBearing.Value, 1, MidpointRounding.AwayFromZero) : null;
            target.Precipitation = source.Precipitation.HasValue ? (float?)Math.Round(source.Precipitation.Value, 1, MidpointRounding.AwayFromZero) : null;
            // Type is cast to byte, and a null Type stays null like the other fields.
            target.Type = source.Type.HasValue ? (byte?)(byte)source.Type.Value : null;

            return target;
        }
    }
}

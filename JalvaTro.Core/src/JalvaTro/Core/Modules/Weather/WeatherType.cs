/*
 * Describes a weather condition as a byte code with an icon name and display text. A list holds
 * the fixed set of conditions, coded 0 to 8. The list reads each text from localized resources
 * when it is built, so texts follow the UI culture current at that moment. ToString returns the
 * text, so an entry shows as its label wherever it is displayed as a string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalvaTro.Core.Properties;

namespace JalvaTro.Core.Modules.Weather
{
    public class WeatherType
    {
        public WeatherType(byte type, string icon, string text)
        {
            Type = type;
            Icon = icon;
            Text = text;
        }

        /// <summary>
        /// Code of clear (sunny) weather, "weather_clear" in WeatherTypeList; the type a new hourly
        /// entry starts with.
        /// </summary>
        public const byte Sunny = 1;

        public byte Type { get; set; }
        public string Icon { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class WeatherTypeList : List<WeatherType>
    {
        /// <summary>
        /// Entries are added in order 0 to 8, so each entry's index equals its Type; for example,
        /// this[2] is rain.
        /// </summary>
        public WeatherTypeList()
        {
            // Code 0 means no weather and uses a fixed dash instead of a resource string.
            Add(new WeatherType(0, "weather_none", " - "));
            Add(new WeatherType(1, "weather_clear", Resources.ResourceManager.GetString("weather_WeatherTypeClear")));
            Add(new WeatherType(2, "weather_rain", Resources.ResourceManager.GetString("weather_WeatherTypeRain")));
            Add(new WeatherType(3, "weather_snow", Resources.ResourceManager.GetString("weather_WeatherTypeSnow")));
            Add(new WeatherType(4, "weather_sleet", Resources.ResourceManager.GetString("weather_WeatherTypeSleet")));
            Add(new WeatherType(5, "weather_windy", Resources.ResourceManager.GetString("weather_WeatherTypeWindy")));
            Add(new WeatherType(6, "weather_fog", Resources.ResourceManager.GetString("weather_WeatherTypeFog")));
            Add(new WeatherType(7, "weather_cloudy", Resources.ResourceManager.GetString("weather_WeatherTypeCloudy")));
            Add(new WeatherType(8, "weather_partly_cloudy", Resources.ResourceManager.GetString("weather_WeatherTypePartlyCloudy")));
        }
    }
}

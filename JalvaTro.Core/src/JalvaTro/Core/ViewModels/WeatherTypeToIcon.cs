/*
 * Turns an integer weather type into an icon resource name by using it as an index into a fixed
 * table of names.
 */
using MvvmCross.Converters;
using System;

namespace JalvaTro.Core.ViewModels
{
	public class WeatherTypeToIcon : MvxValueConverter<int, string>
	{
        /// <summary>
        /// Index 0 is "weather_none" and index 8 is "weather_partly_cloudy", so values 0 to 8 are
        /// valid.
        /// </summary>
        public static readonly string[] WeatherIcons =
        {
            "weather_none",
            "weather_clear",
            "weather_rain",
            "weather_snow",
            "weather_sleet",
            "weather_windy",
            "weather_fog",
            "weather_cloudy",
            "weather_partly_cloudy"
        };

        protected override string Convert(int value, Type targetType, object parameter,
				System.Globalization.CultureInfo cultureInfo)
		{
			// Any value outside 0–8 throws IndexOutOfRangeException instead of returning a default
			// name.
			return WeatherIcons[value];
		}
	}
}

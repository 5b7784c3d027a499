/*
 * Builds an iOS image path from the icon name given by WeatherTypeToIcon.
 */
using MvvmCross.Converters;
using System;

namespace JalvaTro.Core.ViewModels
{
	public class WeatherTypeToIconIOS : MvxValueConverter<int, string>
	{
		protected override string Convert(int value, Type targetType, object parameter,
				System.Globalization.CultureInfo cultureInfo)
		{
			// For example, 2 becomes "weather_rain" and then "res:Images/weather_rain.png";
			// out-of-range values throw as in WeatherTypeToIcon.
			return $"res:Images/{new WeatherTypeToIcon().Convert(value, targetType, parameter, cultureInfo)}.png";
		}
	}
}

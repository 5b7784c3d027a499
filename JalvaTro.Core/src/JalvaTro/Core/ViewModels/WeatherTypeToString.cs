/*
 * Maps a weather type to a string key.
 */
using MvvmCross.Converters;
using System;

namespace JalvaTro.Core.ViewModels
{
	public class WeatherTypeToString : MvxValueConverter<int, string>
	{
		protected override string Convert(int value, Type targetType, object parameter,
				System.Globalization.CultureInfo cultureInfo)
		{
			// Any input value gives the same key here.
			return "weather_clear";
		}
	}
}

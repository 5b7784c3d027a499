/*
 * Binding converter between int and its text. Empty or null text converts back to 0.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace JalvaTro.Core.ViewModels
{
    public class IntToString : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return value.ToString();
        }

        protected override int ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Throws FormatException for text that is not an integer.
                return int.Parse(value);
            }
            return 0;
        }
    }
}

/*
 * Binding converter between nullable double and text. Null shows as an empty string and converts
 * back to null. Both the comma and the dot are taken as decimal separators.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace JalvaTro.Core.ViewModels
{
    public class NullableDoubleToString : MvxValueConverter<Double?, string>
    {
        protected override string Convert(double? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value.HasValue)
            {
                return value.ToString();
            }
            return "";
        }

        protected override double? ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            double? returnValue = null;
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Both separators are mapped to the current culture's separator before parsing.
            // Example: with a comma culture, "1.5" becomes "1,5" and parses as 1.5.
            value = value?.Replace(',', decimalSeparator[0]);
            value = value?.Replace('.', decimalSeparator[0]);

            if (!String.IsNullOrEmpty(value))
            {
                return Double.Parse(value);
            }
            return returnValue;
        }
    }
}

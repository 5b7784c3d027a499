/*
 * Formats a nullable DateTime as short time, two spaces, then short date, with no time-zone
 * conversion.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace JalvaTro.Core.Converters
{
    public class DateToTimeDateStringConverter : MvxValueConverter<DateTime?, string>
    {
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // DateTime.MinValue is treated like null and shown as an empty string.
            if (value == null || value==DateTime.MinValue)
            {
                return "";
            }
            return String.Format("{0}  {1}", value.Value.ToShortTimeString(), value.Value.ToShortDateString());
        }
    }
}

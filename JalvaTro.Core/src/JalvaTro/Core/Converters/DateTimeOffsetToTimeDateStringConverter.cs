/*
 * Formats a nullable DateTimeOffset as the local short time, two spaces, then the local short
 * date, using the current culture's formats. Null gives an empty string.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace JalvaTro.Core.Converters
{
    public class DateTimeOffsetToTimeDateStringConverter : MvxValueConverter<DateTimeOffset?, string>
    {
        protected override string Convert(DateTimeOffset? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return "";
            }
            return String.Format("{0}  {1}", value.Value.ToLocalTime().DateTime.ToShortTimeString(), value.Value.ToLocalTime().DateTime.ToShortDateString());
        }
    }
}

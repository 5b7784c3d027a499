/*
 * Formats a nullable DateTime with the current culture's short date pattern. Null yields an empty
 * string.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace JalvaTro.Core.Converters
{
    public class DateToStringConverter : MvxValueConverter<DateTime?, string>
    {
        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return "";
            }
            return String.Format("{0}", value.Value.ToShortDateString());
        }
    }
}

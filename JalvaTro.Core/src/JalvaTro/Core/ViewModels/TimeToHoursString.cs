/*
 * Converts an integer number of hours into an hh:mm clock string for display.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Converters;

namespace JalvaTro.Core.ViewModels
{
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
    public class TimeToHoursString : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // Only the hours component of the TimeSpan is shown, so 8 gives "08:00" and 25 gives
            // "01:00".
            return TimeSpan.FromHours(value).ToString(@"hh\:mm");
        }
    }
#pragma warning restore RECS0165 // Asynchronous methods should return a Task instead of void
}

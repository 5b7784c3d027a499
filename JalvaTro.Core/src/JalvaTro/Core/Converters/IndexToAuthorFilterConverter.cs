/*
 * Casts a list index to CopyEntriesAuthorOption and back, so index 0 maps to the member with value
 * 0. An out-of-range index gives an undefined enum value without error.
 */
using JalvaTro.Data.Classes;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace JalvaTro.Core.Converters
{
    public class IndexToAuthorFilterConverter : MvxValueConverter<int, CopyEntriesAuthorOption>
    {
        protected override CopyEntriesAuthorOption Convert(int value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return (CopyEntriesAuthorOption)value;
        }
        protected override int ConvertBack(CopyEntriesAuthorOption value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return (int)value;
        }
    }
}

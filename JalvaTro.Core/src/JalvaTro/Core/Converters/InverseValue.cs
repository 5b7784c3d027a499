/*
 * Negates a bool for bindings, so true displays as false and false as true.
 */
using GalroVan.Core.Classes;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace JalvaTro.Core.Converters
{
    public class InverseValue : MvxValueConverter<bool,bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return !value;
        }
    }
}

/*
 * Appends the converter parameter directly to the bound text, with no separator and no resource
 * lookup. For example, "12" with " kg" gives "12 kg". A null parameter returns the text unchanged.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;
using GalroVan.Core.Classes;

namespace JalvaTro.Core.Converters
{
    public class TextPlusPostfixConverter : MvxValueConverter<String,String>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string res = value;
            if (parameter != null)
            {
                var t = "";
                t=(string) parameter;
                 res = String.Format("{0}{1}",value, t);
                 
            }
            return res;
        }
    }
}

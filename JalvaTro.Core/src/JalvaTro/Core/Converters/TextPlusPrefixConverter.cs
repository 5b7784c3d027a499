/*
 * Puts a localized label before the bound text, using the converter parameter as the resource key.
 * Without a parameter the text is returned unchanged.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;
using GalroVan.Core.Classes;

namespace JalvaTro.Core.Converters
{
    public class TextPlusPrefixConverter : MvxValueConverter<String,String>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string res = value;
            if (parameter != null)
            {
                var t = "";
                t=(string) parameter;
                // A colon in the key is removed for the lookup and written after the label. For
                // example, parameter "Pump:" with "A1" gives the Pump resource text followed by ":
                // A1". Without a colon, a single space is used instead.
                if (t.Contains(":"))
                {
                    res = String.Format("{0}: {1}", CoreResourceManager.GetResourceString(t.Replace(":","")), value);
                }
                else
                {
                    res = String.Format("{0} {1}", CoreResourceManager.GetResourceString(t), value);
                }


            }
            return res;
        }
    }
}

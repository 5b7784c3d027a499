/*
 * Puts a localized label before an integer, using the converter parameter as the resource key.
 * Without a parameter it returns only the number.
 */
using JalvaTro.Core.Utils;
using MvvmCross.Converters;
using System;
using System.Globalization;
using GalroVan.Core.Classes;

namespace JalvaTro.Core.Converters
{
    public class NumberPlusPrefixConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string res = value.ToString();
            if (parameter != null)
            {
                var t = "";
                t = (string)parameter;
                // A colon in the key is removed for the lookup and put back after the label. For
                // example, parameter "Count:" with value 3 gives the Count resource text followed
                // by ": 3". Without a colon, only a space separates the label and the number.
                if (t.Contains(":"))
                {
                    res = String.Format("{0}: {1}", CoreResourceManager.GetResourceString(t.Replace(":", "")), value);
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

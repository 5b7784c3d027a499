/*
 * Turns an optional location source into localized text for MvvmCross bindings. The null case is
 * handled first with its own resource, then a switch maps each of the two known sources to a key.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
 
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using GalroVan.Core.Classes;

namespace JalvaTro.Core.Converters
{
    /// <summary>
    /// Null means no location source and shows its own text; an unknown enum value gives an empty
    /// string.
    /// </summary>
    public class LocationSourceToStringConverter : MvxValueConverter<LocationSource?, string>
    {
        protected override string Convert(LocationSource? value, Type targetType, object parameter,CultureInfo cultureInfo)
        {
            string res = "";
            // This check has to come before the switch: a null value matches no case there and
            // would fall to default, giving an empty string instead of the "gps_SourceNo" text.
            if (value == null)
            {
                res= CoreResourceManager.GetResourceString("gps_SourceNo");
            }
            else
            {
                switch (value)
                {
                    case LocationSource.Manual:
                        {
                            res = CoreResourceManager.GetResourceString("gps_SourceManual");
                        }
                        break;
                        case LocationSource.Satellites:
                        {
                            // Satellites reads the "gps_SourceFromProvider" key, whose name does
                            // not follow the member name.
                            res = CoreResourceManager.GetResourceString("gps_SourceFromProvider");
                        }
                        break;
                    default:
                        break;
                }
            }
            // A non-null value with no matching case returns the initial empty string.
            return res;
        }

    }
}

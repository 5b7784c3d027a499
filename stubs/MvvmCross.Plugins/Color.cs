// Stand-in for MvvmCross.Plugin.Color 7 (not served), plain: the colour value-converter bases on System.Drawing.Color. The
// core converter hands back the System.Drawing.Color itself; a platform turns it into its native colour.
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Plugin.Color
{
    public abstract class MvxColorValueConverter : MvxValueConverter
    {
        protected abstract System.Drawing.Color Convert(object value, object parameter, CultureInfo culture);

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, parameter, culture);
    }

    public abstract class MvxColorValueConverter<T> : MvxColorValueConverter
    {
        protected sealed override System.Drawing.Color Convert(object value, object parameter, CultureInfo culture) => Convert((T)value, parameter, culture);

        protected abstract System.Drawing.Color Convert(T value, object parameter, CultureInfo culture);
    }
}

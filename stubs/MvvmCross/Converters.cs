// Stand-in for MvvmCross 7 value converters (not served): IMvxValueConverter and the MvxValueConverter bases; the public
// object-typed Convert/ConvertBack cast and hand on to the typed protected overrides, answering UnsetValue on a failure.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    public static class MvxBindingConstant
    {
        public static readonly object DoNothing = new object();
        public static readonly object UnsetValue = new object();
    }

    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return Convert((TFrom)value, targetType, parameter, culture);
            }
            catch (Exception)
            {
                return MvxBindingConstant.UnsetValue;
            }
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return ConvertBack((TTo)value, targetType, parameter, culture);
            }
            catch (Exception)
            {
                return MvxBindingConstant.UnsetValue;
            }
        }

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    public abstract class MvxValueConverter<TFrom> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return Convert((TFrom)value, targetType, parameter, culture);
            }
            catch (Exception)
            {
                return MvxBindingConstant.UnsetValue;
            }
        }

        protected virtual object Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => MvxBindingConstant.UnsetValue;
    }
}

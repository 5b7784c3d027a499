/*
 * Value converters that map a diary type to an icon name, either as the bare name or wrapped as an
 * iOS image resource path.
 */
using System;
using System.Globalization;
using System.Text;

using MvvmCross.Converters;

using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    public class DiaryTypeToIcon : MvxValueConverter<DiaryType, string>
    {
        /// <summary>
        /// Indexed by the enum's integer value, so the order must match the DiaryType values; a
        /// value outside 0 to 8 throws, and two positions share the same icon.
        /// </summary>
        public static readonly string[] DiaryTypeIcons = { "home", "building", "building_parts", "home", "worker", "diary", "vest", "helmet", "train" };

        protected override string Convert(DiaryType value, Type targetType, object parameter, CultureInfo cultureInfo) =>
            DiaryTypeIcons[(int)value];
    }

    public class DiaryTypeToIconIOS : MvxValueConverter<DiaryType, string>
    {
        protected override string Convert(DiaryType value, Type targetType, object parameter, CultureInfo cultureInfo) =>
            $"res:Images/{DiaryTypeToIcon.DiaryTypeIcons[(int)value]}.png";
    }
}

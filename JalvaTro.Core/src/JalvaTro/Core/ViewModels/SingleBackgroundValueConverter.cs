/*
 * Maps a Day to a background colour with the same priority order as
 * SingleBackgroundIOSValueConverter but different RGB values, and adds a public one-argument
 * overload so code outside a binding can get the colour directly.
 */
using System;
using System.Drawing;
using System.Globalization;
using JalvaTro.Data;
using MvvmCross.Plugin.Color;

namespace JalvaTro.Core.ViewModels
{
    public class SingleBackgroundValueConverter : MvxColorValueConverter<Day>
    {
        /// <summary>
        /// Passes a null parameter and the current culture, and the conversion below ignores both.
        /// </summary>
        public System.Drawing.Color Convert(Day value)
        {
            return this.Convert(value, null, CultureInfo.CurrentCulture);
        }
        protected override System.Drawing.Color Convert(Day value, object parameter, CultureInfo culture)
        {
			if (value == null || value.LockInfo == null)
			{
                return System.Drawing.Color.FromArgb(113, 134, 139);
			}
			// NonWorkingDay is checked before any lock bit, so a locked non-working day still gets
			// the non-working colour.
			if (value.NonWorkingDay)
			{
				return System.Drawing.Color.FromArgb(184, 195, 195);
			}
            if ((value.LockInfo.Lock & Lock.TemporaryLock) > 0)
			{
				return System.Drawing.Color.FromArgb(255, 199, 63);
			}
            if ((value.LockInfo.Lock & Lock.PernamentLock) > 0)
			{
				return System.Drawing.Color.FromArgb(49, 198, 99);
			}
            if ((value.LockInfo.Lock & Lock.UserLock) > 0)
			{
				return System.Drawing.Color.FromArgb(173, 96, 224);
			}
            if (value.HasAnyData)
			{
				return System.Drawing.Color.FromArgb(48, 145, 175);
			}
            
			return System.Drawing.Color.FromArgb(255, 93, 63);
		}
    }
}

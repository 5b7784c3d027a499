/*
 * Maps a Day to a background colour by testing its state in a fixed priority order and returning
 * the colour of the first match, with null or lock-less days getting a fallback colour.
 */
using System;
using System.Drawing;
using System.Globalization;
using JalvaTro.Data;
using MvvmCross.Plugin.Color;

namespace JalvaTro.Core.ViewModels
{
    public class SingleBackgroundIOSValueConverter : MvxColorValueConverter<Day>
    {
        protected override System.Drawing.Color Convert(Day value, object parameter, CultureInfo culture)
        {
			if (value == null || value.LockInfo == null)
			{
                return System.Drawing.Color.FromArgb(168, 183, 186);
			}
			if (value.NonWorkingDay)
			{
				return System.Drawing.Color.FromArgb(214, 225, 225);
			}
            // Lock is tested bitwise, so when several lock bits are set the earlier check wins:
            // TemporaryLock plus UserLock gives the TemporaryLock colour.
            if ((value.LockInfo.Lock & Lock.TemporaryLock) > 0)
			{
				return System.Drawing.Color.FromArgb(247, 250, 157);
			}
            if ((value.LockInfo.Lock & Lock.PernamentLock) > 0)
			{
				return System.Drawing.Color.FromArgb(172, 232, 192);
			}
            if ((value.LockInfo.Lock & Lock.UserLock) > 0)
			{
				return System.Drawing.Color.FromArgb(186, 160, 224);
			}
            if (value.HasAnyData)
			{
				return System.Drawing.Color.FromArgb(201, 242, 255);
			}
            
			return System.Drawing.Color.FromArgb(255, 184, 184);
		}
    }
}

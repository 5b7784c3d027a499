/*
 * MvvmCross value converter that turns a bound HTML string into styled Android text through
 * Html.FromHtml.
 */
using Android.Text;
using MvvmCross.Converters;
using System;

namespace JalvaTro.Droid.Fragments
{
	public class FromHtmlValueConverter : MvxValueConverter<string>
	{
		#region implemented abstract members of MvxValueConverter

		protected override object Convert(string value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Android.Text.Html.FromHtml(value);
		}

		#endregion
	}
}

/*
 * Formats a byte count as a size with one decimal and a unit suffix.
 */
using System;

namespace GalroVan.Core.Helpers
{
	public static class FileSizeFormatter
	{
		static readonly string[] suffixes =
			{ "B", "KB", "MB", "GB", "TB", "PB" };

		public static string FormatSize(Int64 bytes)
		{
			int counter = 0;
			decimal number = (decimal)bytes;
			// Rounding moves small values up a unit: 600 bytes gives 0.6KB, and 1536 bytes gives
			// 1.5KB.
			while (Math.Round(number / 1024) >= 1)
			{
				number = number / 1024;
				counter++;
			}
			return string.Format("{0:n1}{1}", number, suffixes[counter]);
		}
	}
}

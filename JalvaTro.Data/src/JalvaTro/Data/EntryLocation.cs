/*
 * Position data for an entry. Every field is nullable, so any part of it may be absent.
 */
using System;

namespace JalvaTro.Data
{
	public class EntryLocation
	{
		public double? Longitude { get; set; }

		public double? Latitude { get; set; }

		public double? Accuracy { get; set; }

		public DateTimeOffset? GPSTime { get; set; }

		public LocationSource? Source { get; set; }
	}
}

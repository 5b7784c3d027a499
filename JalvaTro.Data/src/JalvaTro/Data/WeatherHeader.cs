/*
 * Weather section of one day, holding its readings as a plain List.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data.Classes;

namespace JalvaTro.Data
{
	public class WeatherHeader : BaseEditableSyncModel, IHaveIsAuthor
	{
		public int DayId { get; set; }

		public Section Section { get; set; }

		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		public List<WeatherEntry> WeatherEntries { get; set; }

		/// <summary>
		/// Both flags start as true, so a new header counts as authored and changeable.
		/// </summary>
		public bool IsAuthor { get; set; } = true;
		public bool CanChange { get; set; } = true;

	}
}

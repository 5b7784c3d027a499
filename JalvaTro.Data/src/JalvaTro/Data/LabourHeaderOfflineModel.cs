/*
 * SQLite row for a day's labour section, keyed to a section row.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class LabourHeaderOfflineModel : BaseOfflineSyncModel
	{
		public int DayId { get; set; }

		[ForeignKey(typeof(SectionOfflineModel))]
		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		/// <summary>
		/// With cascade All, the extensions' child-aware calls save and load the entries together
		/// with the header.
		/// </summary>
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<LabourEntryOfflineModel> LabourEntries { get; set; }
	}
}

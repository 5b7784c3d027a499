/*
 * SQLite row for a day's other-entries section, keyed to a section row.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class OtherHeaderOfflineModel : BaseModel
    {
        public int DayId { get; set; }

		[ForeignKey(typeof(SectionOfflineModel))]
		public int SectionId { get; set; }

		public string Description { get; set; }
		public DateTime Date { get; set; }

        /// <summary>
        /// With cascade All, child-aware calls save and load the entry rows together with the
        /// header.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<OtherEntryOfflineModel> OtherEntries { get; set; }

		public bool CanCreateTickets { get; set; }
	}
}

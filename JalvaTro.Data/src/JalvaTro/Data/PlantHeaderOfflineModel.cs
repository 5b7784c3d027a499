/*
 * SQLite row for a day's plant section, keyed to a section row.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class PlantHeaderOfflineModel : BaseOfflineSyncModel
	{
		public int DayId { get; set; }


		[ForeignKey(typeof(SectionOfflineModel))]
		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		private List<PlantEntryOfflineModel> _PlantEntries;
		/// <summary>
		/// With cascade All, entry rows are saved and loaded with the header. The setter notifies
		/// only when the whole list is replaced, because List reports no item changes.
		/// </summary>
		[OneToMany(CascadeOperations = CascadeOperation.All)]
		public List<PlantEntryOfflineModel> PlantEntries
		{
			get
			{
				return this._PlantEntries;
			}

			set
			{
				this._PlantEntries = value;
				this.RaisePropertyChanged(nameof(this.PlantEntries));
			}
		}
	}
}

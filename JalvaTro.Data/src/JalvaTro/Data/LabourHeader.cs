/*
 * Labour section of one day. The header carries day, section, description and date, and owns the
 * observable list of LabourEntry lines.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data;
using Newtonsoft.Json;

namespace JalvaTro.Data
{
	public class LabourHeader : BaseEditableSyncModel
	{
		public int DayId { get; set; }

		public Section Section { get; set; }

		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		public ObservableCollection<LabourEntry> LabourEntries { get; set; }
	}
}

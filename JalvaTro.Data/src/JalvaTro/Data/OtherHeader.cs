/*
 * Other-entries section of one day, derived from BaseModel rather than the sync base, with a flag
 * for whether tickets can be created.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data;
using Newtonsoft.Json;

namespace JalvaTro.Data
{
	public class OtherHeader : BaseModel
	{
		public int DayId { get; set; }

		public Section Section { get; set; }

		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		public ObservableCollection<OtherEntry> OtherEntries { get; set; }

		public bool CanCreateTickets { get; set; }
	}
}

/*
 * Material section of one day, holding its day, section, description, date and the observable list
 * of MaterialEntry lines.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data;

namespace JalvaTro.Data
{
	public class MaterialHeader : BaseEditableSyncModel
	{
		public int DayId { get; set; }

		public Section Section { get; set; }

		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		public ObservableCollection<MaterialEntry> MaterialEntries { get; set; }
	}
}

/*
 * Plant section of one day, together with its plant lines.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data;

namespace JalvaTro.Data
{
	public class PlantHeader : BaseEditableSyncModel
	{
		public int DayId { get; set; }

		public Section Section { get; set; }

		public int SectionId { get; set; }

		public string Description { get; set; }

		public DateTime Date { get; set; }

		private ObservableCollection<PlantEntry> _PlantEntries;
		/// <summary>
		/// Replacing the collection raises PropertyChanged, so bindings pick up the new list.
		/// Changes to items are reported by the collection itself.
		/// </summary>
		public ObservableCollection<PlantEntry> PlantEntries
		{
			get { return this._PlantEntries; }
			set
			{
				this._PlantEntries = value;
				this.RaisePropertyChanged(nameof(this.PlantEntries));
			}
		}
	}
}

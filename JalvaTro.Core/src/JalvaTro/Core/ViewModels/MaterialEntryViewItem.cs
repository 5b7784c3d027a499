/*
 * Row model for one material entry in the daily-log list, holding display text, unit and quantity
 * as strings, plus the owning list view model.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Material;

namespace JalvaTro.Core.ViewModels
{
	public class MaterialEntryViewItem : DailyEntryViewItem<MaterialEntryViewItem, MaterialEntry>
    {
		public string TextField1 { get; set; }
		public string TextField2 { get; set; }
		public string TextField3 { get; set; }
		public string TextField4 { get; set; }
		public string Unit { get; set; }
        public string Quantity { get; set; }

		/// <summary>
		/// Joins four fields with semicolons; nulls become empty, e.g. "a;;b;".
		/// </summary>
		public override string ToString()
		{
			return TextField1 + ";" + TextField2 + ";" + TextField3 + ";" + TextField4;
		}

		public MaterialDailyLogViewModel OwnerViewModel { get; set; }
    }
}

/*
 * Holds one labour entry's display strings for a list row: three text columns, plus quantity and
 * hours as text; ToString joins the columns, giving "A;B;C".
 */
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
	public class LabourEntryViewItem : DailyEntryViewItem<LabourEntryViewItem, LabourEntry>
    {

        public string TextField1 { get; set; }

        public string TextField2 { get; set; }

        public string TextField3 { get; set; }

        public string Quantity { get; set; }

        public string Hours { get; set; }

        public override string ToString()
        {
            return TextField1 + ";" + TextField2 + ";" + TextField3;
        }

        public LabourDailyLogViewModel OwnerViewModel { get; set; }

        public LabourEntryViewItem() { }
    }
}

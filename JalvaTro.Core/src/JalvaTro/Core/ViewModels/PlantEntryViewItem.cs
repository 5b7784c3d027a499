/*
 * Display row for one plant entry: three generic text slots, plus quantity and hours already
 * formatted as strings, all filled by PlantMappedEntryList.Map; ToString joins the slots with
 * semicolons.
 */
using JalvaTro.Core.Classes;
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    public class PlantEntryViewItem : DailyEntryViewItem<PlantEntryViewItem, PlantEntry>
    {
        public string TextField1 { get; set; }

        public string TextField2 { get; set; }

        public string TextField3 { get; set; }

        public string Quantity { get; set; }

        public string Hours { get; set; }

        public override string ToString() => TextField1 + ";" + TextField2 + ";" + TextField3;

        public PlantDailyLogViewModel OwnerViewModel { get; set; }

    }
}

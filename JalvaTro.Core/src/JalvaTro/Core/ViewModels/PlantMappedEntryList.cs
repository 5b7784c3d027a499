/*
 * Turns a stored plant entry into its display row. Map copies ids and edit state, formats the
 * nullable quantity and hours as text, and places the section's visible text fields into three
 * ordered slots, so the row follows the section's field layout rather than fixed columns.
 */
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using System.Collections.Generic;

namespace JalvaTro.Core.ViewModels
{
    public class PlantMappedEntryList : MappedEntryList<PlantEntryViewItem, PlantEntry>
    {
        public PlantMappedEntryList()
        {
        }

        public PlantMappedEntryList(IEnumerable<PlantEntryViewItem> collection) : base(collection)
        {

        }

        public override PlantEntryViewItem Map(PlantEntryViewItem targetEntry, PlantEntry sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null)
        {
            base.Map(targetEntry, sourceEntry, section, mainViewModel);
            targetEntry.MainViewModel = mainViewModel;
            targetEntry.ViewItemList = this;
            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.Id = sourceEntry.Id;
            // A null quantity or hours becomes an empty string; any other value uses the number's
            // default ToString for the current culture.
            targetEntry.Quantity = sourceEntry.Quantity.HasValue ? sourceEntry.Quantity.ToString() : "";
            targetEntry.Hours = sourceEntry.Hours.HasValue ? sourceEntry.Hours.ToString() : "";

            // Only visible text fields are counted, in section order, and the Nth one fills
            // TextFieldN. A visible text field named anything other than Name, Crew or Contractor
            // still takes a slot, with an empty string. Example: Crew hidden, then Name, then
            // Contractor gives TextField1 the name and TextField2 the contractor, and leaves
            // TextField3 as it was. Fields beyond the third are ignored.
            var fieldCount = 0;
            foreach (var f in section.Fields)
            {
                string fieldValue = "";
                if(f.SectionType == SectionFieldType.Text && f.Mode != SectionFieldMode.Hidden)
                {
                    fieldCount++;
                    if (f.Name == "Name")
                    {
                        fieldValue = sourceEntry.Name;
                    }
                    else if (f.Name == "Crew")
                    {
                        fieldValue = sourceEntry.Crew;
                    }
                    else if (f.Name == "Contractor")
                    {
                        fieldValue = sourceEntry.Contractor;
                    }
                    if (fieldCount == 1)
                        targetEntry.TextField1 = fieldValue;
                    else if (fieldCount == 2)
                        targetEntry.TextField2 = fieldValue;
                    else if (fieldCount == 3)
                        targetEntry.TextField3 = fieldValue;
                }
            }

            return targetEntry;
        }
    }
}

/*
 * Maps a MaterialEntry data record onto a MaterialEntryViewItem for display in a list. Map runs
 * the base mapping, links the item to the main view model and to this list, then copies the
 * entry's own values. Its text values are placed into up to four numbered slots, following the
 * order of the section's visible text fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// A encapsulated list of generic <see cref="MaterialEntryViewItem"/>.
    /// </summary>
    public class MaterialMappedEntryList : MappedEntryList<MaterialEntryViewItem, MaterialEntry>, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialMappedEntryList"/> class.
        /// </summary>
        public MaterialMappedEntryList()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialMappedEntryList"/> class.
        /// </summary>
        public MaterialMappedEntryList(IEnumerable<MaterialEntryViewItem> collection)
            : base(collection)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps the data model entity to the main viewmodel's entry viewitem.
        /// </summary>
        public override MaterialEntryViewItem Map(MaterialEntryViewItem targetEntry, MaterialEntry sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null)
        {
            // The base mapping runs first, so the assignments below win over anything it sets on
            // the same properties.
            base.Map(targetEntry, sourceEntry, section, mainViewModel);

            // VIEWS ASSOCIATED PROPERTIES
            targetEntry.MainViewModel = mainViewModel;
            // Each mapped item keeps a reference back to the list that mapped it.
            targetEntry.ViewItemList = this;

            // CUSTOM PROPERTIES
            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.Id = sourceEntry.Id;
            // A missing quantity shows as an empty string; a quantity of 5 becomes "5".
            targetEntry.Quantity = sourceEntry.Quantity.HasValue ? sourceEntry.Quantity.ToString() : "";
            targetEntry.Unit = sourceEntry.Unit != null ? sourceEntry.Unit : "";
            // Counts the visible text fields seen so far; its value picks the slot.
            int i = 0;
            foreach (var sectionField in section.Fields)
            {
                string text = "";
                // Non-text fields and hidden text fields are skipped without using up a slot.
                if (sectionField.SectionType == SectionFieldType.Text && sectionField.Mode != SectionFieldMode.Hidden)
                {
                    i++;
                    // A field with any other name still uses up a slot, which is then filled with
                    // an empty string.
                    if (sectionField.Name == "Name") { text = sourceEntry.Name; }
                    else if (sectionField.Name == "Owner") { text = sourceEntry.Owner; }
                    else if (sectionField.Name == "Contractor") { text = sourceEntry.Contractor; }
                    else if (sectionField.Name == "DeliveryNumber") { text = sourceEntry.DeliveryNumber; }

                    // With visible text fields Name and Contractor and a hidden Owner field, Name
                    // goes to TextField1 and Contractor to TextField2. A fifth visible text field
                    // is counted but not stored.
                    if (i == 1) { targetEntry.TextField1 = text; }
                    else if (i == 2) { targetEntry.TextField2 = text; }
                    else if (i == 3) { targetEntry.TextField3 = text; }
                    else if (i == 4) { targetEntry.TextField4 = text; }
                }
            }

            // The instance passed in is returned, so a caller can add the result straight to the
            // list.
            return targetEntry;
        }

        #endregion
    }
}

/*
 * Maps stored labour entries onto their list view items, turning numbers into text and placing the
 * section's visible text fields into three display columns, in the section's order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalroVan.Core;
using JalvaTro.Data;
using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public class LabourMappedEntryList : MappedEntryList<LabourEntryViewItem, LabourEntry>, INotifyPropertyChanged
    {
        public LabourMappedEntryList() : base()
        {
        }

        public LabourMappedEntryList(IEnumerable<LabourEntryViewItem> collection) : base(collection)
        {
        }

        public override LabourEntryViewItem Map(LabourEntryViewItem targetEntry, LabourEntry sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null)
        {
            base.Map(targetEntry, sourceEntry, section, mainViewModel);
            targetEntry.MainViewModel = mainViewModel;
            targetEntry.ViewItemList = this;
            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.Id = sourceEntry.Id;
            // A null quantity or hours becomes ""; a value that is set is converted with its
            // default ToString.
            targetEntry.Quantity = sourceEntry.Quantity.HasValue ? sourceEntry.Quantity.ToString() : "";
            targetEntry.Hours = sourceEntry.Hours.HasValue ? sourceEntry.Hours.ToString() : "";
            var index = 0;
            // Counts only Text fields that are not Hidden. The nth such field fills TextFieldn
            // with Name, Profession or Contractor, any other field name fills it with "", and a
            // fourth or later field is ignored.
            foreach (var Field in section.Fields)
            {
                var data = "";
                if (Field.SectionType == SectionFieldType.Text && Field.Mode != SectionFieldMode.Hidden)
                {
                    index++;
                    if (Field.Name == "Name")
                    {
                        data = sourceEntry.Name;
                    }
                    else if (Field.Name == "Profession")
                    {
                        data = sourceEntry.Profession;
                    }
                    else if (Field.Name == "Contractor")
                    {
                        data = sourceEntry.Contractor;
                    }

                    // With fields Name (Hidden), Profession and Contractor, TextField1 gets
                    // Profession, TextField2 gets Contractor, and TextField3 keeps its previous
                    // value.
                    if (index == 1)
                        targetEntry.TextField1 = data;
                    else if (index == 2)
                        targetEntry.TextField2 = data;
                    else if (index == 3)
                        targetEntry.TextField3 = data;
                }
            }

            return targetEntry;
        }
    }
}

/*
 * Fills an OtherEntryViewItem from an OtherEntry for a daily-log list. After the base mapping it
 * copies the ids, lock state, author data, attachments, description and header ticket permission.
 * It builds a title for entries that react to an earlier entry. It then places the section's
 * visible text fields into four numbered slots, in the order of the section's field definitions,
 * so what TextField1 to TextField4 show depends on how the section is configured.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Core.ViewModels
{
    public class OtherMappedEntryList : AttachmentsMappedEntryList<OtherEntryViewItem, OtherEntry>, INotifyPropertyChanged
    {
        #region Constructors

        public OtherMappedEntryList() : base()
        {
        }

        public OtherMappedEntryList(System.Collections.Generic.IEnumerable<OtherEntryViewItem> collection)
            : base(collection)
        {
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Mapping OtherEntry entry to OtherViewItem
        /// </summary>
        override public OtherEntryViewItem Map(OtherEntryViewItem targetEntry, OtherEntry sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null)
        {

            // Base mapping
            base.Map(targetEntry, sourceEntry, section, mainViewModel);
            targetEntry.MainViewModel = mainViewModel;
            targetEntry.ViewItemList = this;

            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.Id = sourceEntry.Id;

            // Attachments
            targetEntry.Attachments = sourceEntry.Attachments;

            // Locked is true for any lock value other than None; Lock keeps the exact kind of
            // lock.
            targetEntry.Locked = sourceEntry.Lock != Lock.None;
            targetEntry.Lock = sourceEntry.Lock;
            targetEntry.AuthorPicture = sourceEntry.AuthorPicture;
            targetEntry.AuthorId = sourceEntry.AuthorId;
            targetEntry.UpdatedAt = sourceEntry.UpdatedAt;

            if (sourceEntry.ReferencedOtherEntryDate != null)
            {
                // Set only when a referenced date exists, and otherwise left unchanged. The
                // resource format receives the referenced date as a short date, then the author
                // name, role name and description, in that order.
                targetEntry.TextTitleField = string.Format(GetResourceString("other_DailyLogReactToEntryTitle"), ((DateTime)sourceEntry.ReferencedOtherEntryDate).ToShortDateString(), sourceEntry.ReferencedAuthorName, sourceEntry.ReferencedAuthorPersonRoleName, sourceEntry.ReferencedDescription);
            }

            // ctreate tickets
            if (sourceEntry.Header != null)
                targetEntry.CanCreateTickets = sourceEntry.Header.CanCreateTickets;
            targetEntry.Description = sourceEntry.Description;
            targetEntry.AuthorName = sourceEntry.AuthorName;

            // Counts the visible text fields seen so far; the count picks the slot for the current
            // field.
            int FieldIndex = 0;

            foreach (SectionField sf in section.Fields)
            {
                string fieldValue = "";

                // Only fields that are text and not hidden take a slot; the non-short-circuit &
                // evaluates both conditions.
                if (sf.SectionType == SectionFieldType.Text
                    & sf.Mode != SectionFieldMode.Hidden )
                {
                    FieldIndex ++;

                    
                    // A name other than the four listed leaves fieldValue empty, but that field
                    // still takes a slot, so its TextField is set to an empty string.
                    switch (sf.Name)
                    {
                        case "Contractor":
                            fieldValue = sourceEntry.Contractor;
                            break;

                        case "Description":
                            fieldValue = sourceEntry.Description;
                            break;

                        case "Category":
                            fieldValue = sourceEntry.CategoryName;
                            break;

                        case "Specification":
                            fieldValue = sourceEntry.Specification;
                            break;
                    }

                    // For example, fields [Category text, Notes hidden text, Contractor text] give
                    // TextField1 = CategoryName and TextField2 = Contractor. A fifth or later
                    // visible text field advances the counter but is not stored.
                    switch (FieldIndex)
                    {
                        case 1:
                            targetEntry.TextField1 = fieldValue;
                            break;

                        case 2:
                            targetEntry.TextField2 = fieldValue;
                            break;

                        case 3:
                            targetEntry.TextField3 = fieldValue;
                            break;

                        case 4:
                            targetEntry.TextField4 = fieldValue;
                            break;
                    }

                    



                }
            }

            return targetEntry;
        }
        #endregion
    }
}

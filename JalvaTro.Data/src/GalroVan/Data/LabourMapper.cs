/*
 * Copies labour data between four shapes: server responses, in-memory LabourHeader and LabourEntry
 * objects, SQLite offline rows, and the request sent to create an entry. Each header overload
 * builds a fresh child collection and maps every child through the matching entry overload. It
 * then points each child back at the new header and that header's Id. Every overload fills and
 * returns the target passed in, so callers can pass new instances inline.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;

namespace GalroVan.Data
{
    public class LabourMapper
    {
        /// <summary>
        /// The header Id is computed by SectionDateToId.ToInt from SectionId and Date rather than
        /// read from the response.
        /// </summary>
        public static LabourHeader Map(LabourHeader target, LabourHeaderResponseModel source, Section section)
        {
            target.Id = SectionDateToId.ToInt(source.SectionId, source.Date);

            // DayId is only overwritten when the response has one, so a null keeps whatever the
            // target already held.
            if (source.DayId.HasValue)
                target.DayId = source.DayId.Value;

            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            
            // Any entries already on the target are discarded. A null entry list in the response
            // yields an empty collection, not null.
            target.LabourEntries = new ObservableCollection<LabourEntry>();
            if (source.LabourEntries != null)
            {
                foreach (var item in source.LabourEntries.Items)
                {
                    var newItem =  Map(new LabourEntry(), item);
                    // The response entry overload does not set LabourHeaderId or Header, so both
                    // links are assigned here from the parent.
                    newItem.Header = target;
                    newItem.LabourHeaderId = target.Id;
                    target.LabourEntries.Add(newItem);
                }
            }

            return target;
        }

        /// <summary>
        /// Leaves LabourHeaderId, Header and EditState untouched. The header overload sets the two
        /// links.
        /// </summary>
        public static LabourEntry Map(LabourEntry target, LabourEntryResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.Profession = source.Profession;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;

            // Timestamps are only replaced when the server sends them, so missing values keep the
            // target's existing ones.
            if(source.UpdatedAt.HasValue)
                target.UpdatedAt = target.UpdatedAt = source.UpdatedAt.Value;

            if (source.CreatedAt.HasValue)
                target.CreatedAt = source.CreatedAt.Value;

            return target;
        }

        /// <summary>
        /// Produces the offline row from an in-memory entry. LastLocalSyncDateTime is not carried
        /// over, and the LabourHeader reference is set by the header overload.
        /// </summary>
        public static LabourEntryOfflineModel Map(LabourEntryOfflineModel target, LabourEntry source)
        {
            target.Id = source.Id;
            target.LabourHeaderId = source.LabourHeaderId;
            target.Name = source.Name;
            target.Profession = source.Profession;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.IsAuthor = source.IsAuthor;
            target.CanChange = source.CanChange;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;

            return target;
        }

        /// <summary>
        /// This is the reverse of the overload above, except that the offline LastSyncDateTime
        /// becomes LastLocalSyncDateTime on the in-memory entry.
        /// </summary>
        public static LabourEntry Map(LabourEntry target, LabourEntryOfflineModel source)
        {
            target.Id = source.Id;
            target.LabourHeaderId = source.LabourHeaderId;
            target.Name = source.Name;
            target.Profession = source.Profession;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;
            target.LastLocalSyncDateTime = source.LastSyncDateTime;
            return target;
        }

        /// <summary>
        /// Rebuilds a header from its stored row. Unlike the response overload, Id and DayId are
        /// copied directly and EditState is kept. The Section object is passed in because the row
        /// holds only SectionId.
        /// </summary>
        public static LabourHeader Map(LabourHeader target, LabourHeaderOfflineModel source, Section section)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.LabourEntries = new ObservableCollection<LabourEntry>();

            if (source.LabourEntries != null)
            {
                foreach (var item in source.LabourEntries)
                {
                    var newItem = Map(new LabourEntry(), item);
                    newItem.Header = target;
                    // The entry row already carries a header Id, but it is reset to this header's
                    // Id so the two always agree.
                    newItem.LabourHeaderId = target.Id;
                    target.LabourEntries.Add(newItem);
                }
            }

            return target;
        }

        /// <summary>
        /// Section is not copied, since the offline header stores only SectionId. Children come
        /// from the in-memory collection, and a null collection gives an empty list.
        /// </summary>
        public static LabourHeaderOfflineModel Map(LabourHeaderOfflineModel target, LabourHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.LabourEntries = new List<LabourEntryOfflineModel>();

            if (source.LabourEntries != null)
            {
                foreach (var item in source.LabourEntries)
                {
                    var newItem = Map(new LabourEntryOfflineModel(), item);
                    // Each offline child gets a back reference to the new offline header as well
                    // as its Id.
                    newItem.LabourHeader = target;
                    newItem.LabourHeaderId = target.Id;
                    target.LabourEntries.Add(newItem);
                }
            }

            return target;
        }
        
        /// <summary>
        /// Only the five user-entered fields are copied. Id, author, timestamps and edit state are
        /// not.
        /// </summary>
        public static CreateLabourEntryRequestModel Map(CreateLabourEntryRequestModel target, LabourEntry source)
        {
            target.Name = source.Name;
            target.Profession = source.Profession;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;
            return target;
        }

        /// <summary>
        /// History items keep only name, profession and contractor.
        /// </summary>
        public static LabourEntryHistoryModel Map(LabourEntryHistoryModel target, LabourEntryHistoryResponseModel source)
        {
            target.Name = source.Name;
            target.Profession = source.Profession;
            target.Contractor = source.Contractor;
            return target;
        }

        /// <summary>
        /// A null History gives an empty list. Professions and Partners must be non-null, because
        /// the List constructor throws ArgumentNullException on null.
        /// </summary>
        public static LabourEntryLookupsModel Map(LabourEntryLookupsModel target, GetLabourLookupsResponse source)
        {
            target.History = new List<LabourEntryHistoryModel>();

            if (source.History != null)
            {
                foreach (var historyItem in source.History)
                {
                    target.History.Add(Map(new LabourEntryHistoryModel(), historyItem));
                }
            }

            // The List constructor copies the elements, so later changes to the response's
            // collections do not reach the lookups model.
            target.Professions = new List<string>(source.Professions);
            target.Partners = new List<string>(source.Partners);

            return target;
        }
    }
}

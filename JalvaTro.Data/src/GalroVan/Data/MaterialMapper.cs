/*
 * Copies material data between server responses, in-memory MaterialHeader and MaterialEntry
 * objects, SQLite offline rows, and the create-entry request. Header overloads replace the
 * target's child collection, map each child through the matching entry overload, and then tie each
 * child to the new header object and its Id. Entries carry unit, owner and delivery number in
 * addition to the author and permission fields. Every overload fills and returns the supplied
 * target.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Material;

namespace GalroVan.Data
{
    public class MaterialMapper
    {
        public static MaterialHeader Map(MaterialHeader target, MaterialHeaderResponseModel source, Section section)
        {
            // The Id comes from SectionDateToId.ToInt over SectionId and Date, not from a server
            // id.
            target.Id = SectionDateToId.ToInt(source.SectionId, source.Date);

            // A null DayId in the response leaves the target's current DayId in place.
            if (source.DayId.HasValue)
                target.DayId = source.DayId.Value;

            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            
            // Existing entries are dropped. A null list in the response gives an empty collection
            // rather than null.
            target.MaterialEntries = new ObservableCollection<MaterialEntry>();
            if (source.MaterialEntries != null)
            {
                foreach (var item in source.MaterialEntries.Items)
                {
                    var newItem =  Map(new MaterialEntry(), item);
                    // The response entry overload sets neither Header nor MaterialHeaderId, so the
                    // parent link is made here.
                    newItem.Header = target;
                    newItem.MaterialHeaderId = target.Id;
                    target.MaterialEntries.Add(newItem);
                }
            }

            return target;
        }

        /// <summary>
        /// MaterialHeaderId and EditState are left as they were on the target.
        /// </summary>
        public static MaterialEntry Map(MaterialEntry target, MaterialEntryResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.Unit = source.Unit;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.DeliveryNumber = source.DeliveryNumber;
            target.Owner = source.Owner;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;

            // CreatedAt and UpdatedAt change only when the response includes them. Otherwise the
            // target keeps its prior values.
            if (source.UpdatedAt.HasValue)
                target.UpdatedAt = target.UpdatedAt = source.UpdatedAt.Value;

            if (source.CreatedAt.HasValue)
                target.CreatedAt = source.CreatedAt.Value;

            return target;
        }

        /// <summary>
        /// Builds the stored row from an in-memory entry. LastLocalSyncDateTime is not copied, and
        /// the MaterialHeader back reference is set by the header overload.
        /// </summary>
        public static MaterialEntryOfflineModel Map(MaterialEntryOfflineModel target, MaterialEntry source)
        {
            target.Id = source.Id;
            target.MaterialHeaderId = source.MaterialHeaderId;
            target.Name = source.Name;
            target.Unit = source.Unit;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.DeliveryNumber = source.DeliveryNumber;
            target.Owner = source.Owner;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;

            return target;
        }

        /// <summary>
        /// This mirrors the overload above, except that the row's LastSyncDateTime is copied into
        /// LastLocalSyncDateTime.
        /// </summary>
        public static MaterialEntry Map(MaterialEntry target, MaterialEntryOfflineModel source)
        {
            target.Id = source.Id;
            target.MaterialHeaderId = source.MaterialHeaderId;
            target.Name = source.Name;
            target.Unit = source.Unit;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.DeliveryNumber = source.DeliveryNumber;
            target.Owner = source.Owner;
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
        /// Restores a header from its stored row, copying Id, DayId and EditState as stored.
        /// Section is supplied separately because the row holds only its id.
        /// </summary>
        public static MaterialHeader Map(MaterialHeader target, MaterialHeaderOfflineModel source, Section section)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.MaterialEntries = new ObservableCollection<MaterialEntry>();

            if (source.MaterialEntries != null)
            {
                foreach (var item in source.MaterialEntries)
                {
                    var newItem = Map(new MaterialEntry(), item);
                    newItem.Header = target;
                    // Overrides the Id already stored on the entry row so that child and parent
                    // cannot disagree.
                    newItem.MaterialHeaderId = target.Id;
                    target.MaterialEntries.Add(newItem);
                }
            }

            return target;
        }

        /// <summary>
        /// The Section object is not stored, only SectionId. A null in-memory entry collection
        /// results in an empty list.
        /// </summary>
        public static MaterialHeaderOfflineModel Map(MaterialHeaderOfflineModel target, MaterialHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.MaterialEntries = new List<MaterialEntryOfflineModel>();

            if (source.MaterialEntries != null)
            {
                foreach (var item in source.MaterialEntries)
                {
                    var newItem = Map(new MaterialEntryOfflineModel(), item);
                    // Each offline child gets a reference to the new offline header as well as its
                    // Id.
                    newItem.MaterialHeader = target;
                    newItem.MaterialHeaderId = target.Id;
                    target.MaterialEntries.Add(newItem);
                }
            }

            return target;
        }
        
        /// <summary>
        /// Sends only the six user-entered fields. Id, author data, timestamps and edit state are
        /// omitted.
        /// </summary>
        public static CreateMaterialEntryRequestModel Map(CreateMaterialEntryRequestModel target, MaterialEntry source)
        {
            target.Name = source.Name;
            target.Unit = source.Unit;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Owner = source.Owner;
            target.DeliveryNumber = source.DeliveryNumber;
            return target;
        }

        /// <summary>
        /// History items keep only name, owner, contractor and unit.
        /// </summary>
        public static MaterialEntryHistoryModel Map(MaterialEntryHistoryModel target, MaterialEntryHistoryResponseModel source)
        {
            target.Name = source.Name;
            target.Owner = source.Owner;
            target.Contractor = source.Contractor;
            target.Unit = source.Unit;
            return target;
        }

        /// <summary>
        /// A null History gives an empty list. Partners and Units must be non-null, since the List
        /// constructor throws ArgumentNullException on null.
        /// </summary>
        public static MaterialEntryLookupsModel Map(MaterialEntryLookupsModel target, GetMaterialLookupsResponse source)
        {
            target.History = new List<MaterialEntryHistoryModel>();

            if (source.History != null)
            {
                foreach (var historyItem in source.History)
                {
                    target.History.Add(Map(new MaterialEntryHistoryModel(), historyItem));
                }
            }

            // Each list is a separate copy made by the List constructor, so edits to one list do
            // not affect another list or the response.
            target.Owners = new List<string>(source.Partners);
            target.Units = new List<string>(source.Units);
            target.Partners = new List<string>(source.Partners);

            return target;
        }
    }
}

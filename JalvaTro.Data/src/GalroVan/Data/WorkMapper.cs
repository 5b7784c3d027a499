/*
 * Moves a day's work records between the server response, the WorkHeader and WorkEntry domain
 * objects, the offline storage models and the create request. Each header overload builds a new
 * entry collection, maps every item through the matching entry overload, then points each entry
 * back at the header and its id. Attachments go through EntryAttachmentMapper with the header's
 * Section, and marks are copied into a new collection. Location is split into separate fields for
 * offline storage and rebuilt as an EntryLocation only when a latitude is present.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.EntryAttachments;
using JalvaTro.Data.Models.Day.Work;

namespace GalroVan.Data
{
    #region snippet_WorkMapper
    public class WorkMapper
    {
        /// <summary>
        /// The header Id is not read from the response; SectionDateToId.ToInt derives it from the
        /// section id and date. DayId is only overwritten when the response has one. Entries are
        /// read from WorkEntries.Items and receive target.Section, so attachments get whatever
        /// Section the caller set on target beforehand, and a new target gives them null.
        /// </summary>
        public static WorkHeader Map(WorkHeader target, WorkHeaderResponseModel source)
        {
            target.Id = SectionDateToId.ToInt(source.SectionId, source.Date);
            if (source.DayId.HasValue)
                target.DayId = source.DayId.Value;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.WorkEntries = new ObservableCollection<WorkEntry>();

            if (source.WorkEntries != null)
            {
                foreach (var workEntry in source.WorkEntries.Items)
                {
                    var entry = Map(new WorkEntry(), workEntry, target.Section);
                    entry.Header = target;
                    entry.WorkHeaderId = target.Id;
                    target.WorkEntries.Add(entry);
                }
            }

            return target;
        }

        /// <summary>
        /// A null Latitude means no location at all, even if Longitude is set. Attachments stay
        /// untouched when the response has none. Marks always become a new collection, which is
        /// empty when there are none. UpdatedAt and CreatedAt are only written when present, so a
        /// reused target keeps its older timestamps.
        /// </summary>
        public static WorkEntry Map(WorkEntry target, WorkEntryResponseModel source, Section section = null)
        {
            target.Id = source.Id;
            target.Description = source.Description;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Unit = source.Unit;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            target.DrawingId = source.DrawingId;
            target.CostEstimateItemId = source.CostEstimateItemId;
            target.CostEstimateItemName = source.CostEstimateItemName;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;

            if (source.Latitude.HasValue)
            {
                target.Location = new EntryLocation
                {
                    Latitude = source.Latitude,
                    Longitude = source.Longitude,
                    Accuracy = source.Accuracy,
                    Source = source.LocationSource,
                    GPSTime = source.GPSTime
                };
            }

            if (source.Attachments != null)
            {
                target.Attachments = new ObservableCollection<EntryAttachment>();

                foreach (var attachment in source.Attachments)
                {
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment { Section = section }, attachment));
                }
            }

            IList<IDrawingMark> marks = new List<IDrawingMark>();
            if (source.Marks != null)
            {
                // The explicit IDrawingMark loop variable casts each element, so a mark type that
                // does not implement the interface throws at run time.
                foreach (IDrawingMark itm in source.Marks)
                {
                    marks.Add(itm);
                }
                target.Marks = new ObservableCollection<IDrawingMark>(marks);
            } else
            {
                target.Marks = new ObservableCollection<IDrawingMark>();
            }

            if (source.UpdatedAt.HasValue)
            {
                target.UpdatedAt = source.UpdatedAt.Value;
            }

            if (source.CreatedAt.HasValue)
            {
                target.CreatedAt = source.CreatedAt.Value;
            }

            return target;
        }

        /// <summary>
        /// The five location fields are written only when Location is set; otherwise they keep the
        /// target's values. Marks become DrawingMarkOfflineModel rows built from the entry's Id and
        /// each mark's Top and Left. Attachments are not written here.
        /// </summary>
        public static WorkEntryOfflineModel Map(WorkEntryOfflineModel target, WorkEntry source)
        {
            target.Id = source.Id;
            target.WorkHeaderId = source.WorkHeaderId;
            target.Description = source.Description;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Unit = source.Unit;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;
            target.CostEstimateItemId = source.CostEstimateItemId;
            target.CostEstimateItemName = source.CostEstimateItemName;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;
            if (source.Location != null)
            {
                target.Latitude = source.Location.Latitude;
                target.Longtitude = source.Location.Longitude;
                target.Accuracy = source.Location.Accuracy;
                target.LocationSource = source.Location.Source;
                target.GPSTime = source.Location.GPSTime;
            }
            target.DrawingId = source.DrawingId;
            target.Marks = new List<DrawingMarkOfflineModel>();
            if (source.Marks != null)
            {

                foreach (IDrawingMark mark in source.Marks)
                {
                    target.Marks.Add(new DrawingMarkOfflineModel(source.Id, mark.Top, mark.Left));
                }
            }

            return target;
        }

        /// <summary>
        /// Unlike the response path, this restores EditState, copies LastSyncDateTime into
        /// LastLocalSyncDateTime, and always assigns UpdatedAt and CreatedAt.
        /// </summary>
        public static WorkEntry Map(WorkEntry target, WorkEntryOfflineModel source, Section section = null)
        {
            target.Id = source.Id;
            target.WorkHeaderId = source.WorkHeaderId;
            target.Description = source.Description;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Unit = source.Unit;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;
            target.LastLocalSyncDateTime = source.LastSyncDateTime;
            target.CostEstimateItemId = source.CostEstimateItemId;
            target.CostEstimateItemName = source.CostEstimateItemName;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;

            if (source.Latitude.HasValue)
            {
                target.Location = new EntryLocation
                {
                    Latitude = source.Latitude,
                    Longitude = source.Longtitude,
                    Accuracy = source.Accuracy,
                    Source = source.LocationSource,
                    GPSTime = source.GPSTime
                };
            }

            if (source.Attachments != null && source.Attachments != null)
            {
                target.Attachments = new ObservableCollection<EntryAttachment>();

                // Attachments with positive ids come first in ascending order, then those with
                // negative ids in descending order: ids 5, -1, 2, -3 become 2, 5, -1, -3. An id of
                // exactly zero matches neither filter and is left out.
                foreach (var attachment in source.Attachments.Where(p => p.Id > 0).OrderBy(o => o.Id))
                {
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment { Section = section }, attachment));
                }

                foreach (var attachment in source.Attachments.Where(p => p.Id < 0).OrderByDescending(o => o.Id))
                {
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment { Section = section }, attachment));
                }
            }

            target.DrawingId = source.DrawingId;
            IList<IDrawingMark> marks = new List<IDrawingMark>();
            if (source.Marks != null)
            {
                foreach (IDrawingMark itm in source.Marks)
                {
                    marks.Add(itm);
                }
                target.Marks = new ObservableCollection<IDrawingMark>(marks);
            }
            else
            {
                target.Marks = new ObservableCollection<IDrawingMark>();
            }
            return target;
        }

        /// <summary>
        /// Id and DayId come straight from storage. Entries get target.Section, which the caller
        /// sets before this call, and each entry is re-linked to this header, replacing the
        /// WorkHeaderId stored on the entry.
        /// </summary>
        public static WorkHeader Map(WorkHeader target, WorkHeaderOfflineModel source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.WorkEntries = new ObservableCollection<WorkEntry>();

            if (source.WorkEntries != null)
            {
                foreach (var workEntry in source.WorkEntries)
                {
                    var entry = Map(new WorkEntry(), workEntry, target.Section);
                    entry.WorkHeaderId = target.Id;
                    entry.Header = target;
                    target.WorkEntries.Add(entry);
                }
            }

            return target;
        }

        /// <summary>
        /// Each offline entry gets both the header id and a WorkHeader reference to this offline
        /// header, so the stored entries keep their parent links.
        /// </summary>
        public static WorkHeaderOfflineModel Map(WorkHeaderOfflineModel target, WorkHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.WorkEntries = new List<WorkEntryOfflineModel>();

            if (source.WorkEntries != null)
            {
                foreach (var workEntry in source.WorkEntries)
                {
                    var entry = Map(new WorkEntryOfflineModel(), workEntry);
                    entry.WorkHeaderId = target.Id;
                    entry.WorkHeader = target;
                    target.WorkEntries.Add(entry);
                }
            }

            return target;
        }

        /// <summary>
        /// Location is sent as the whole EntryLocation object. Author fields, ids and
        /// StructureNodeName are not sent. Marks become Mark values from Top and Left, and the list
        /// is empty, not null, when the entry has none.
        /// </summary>
        public static CreateWorkEntryRequestModel Map(CreateWorkEntryRequestModel target, WorkEntry source)
        {
            target.Description = source.Description;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Unit = source.Unit;
            target.Location = source.Location;
            target.DrawingId = source.DrawingId;
            target.CostEstimateItemId = source.CostEstimateItemId;
            target.CostEstimateItemName = source.CostEstimateItemName;
            target.StructureNodeId = source.StructureNodeId;
            IList<Mark> marks = new List<Mark>();
            if (source.Marks != null)
            {
                foreach (IDrawingMark mark in source.Marks)
                {
                    marks.Add(new Mark(mark.Top, mark.Left));
                }
            }

            target.Marks = marks;
            return target;
        }

        /// <summary>
        /// Copies the unit and partner lists into new lists, so the model does not share them with
        /// the response. A null Units or Partners throws ArgumentNullException.
        /// </summary>
        public static WorkEntryLookupsModel Map(WorkEntryLookupsModel target, GetWorkLookupsResponse source)
        {
            target.Units = new List<string>(source.Units);
            target.Partners = new List<string>(source.Partners);
            return target;
        }
    }
    #endregion
}

/*
 * Converts "other" day entries between server responses, in-memory models, offline storage models
 * and create requests, with each Map overload filling a target the caller supplies and returning
 * it. Headers and entries from the server or from offline storage go into OtherHeader and
 * OtherEntry, and the header overloads call the entry overloads for each child. Every child then
 * gets its OtherHeaderId and back-reference from the header, so the header's Id must already be
 * set before its children are mapped. Categories, notifications and lookups are plain field copies
 * that involve no headers.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.EntryAttachments;
using JalvaTro.Data.Models.Day.Other;

namespace GalroVan.Data
{
    public class OtherMapper
    {
        /// <summary>
        /// Builds a header from a server response and replaces its entry collection, so entries
        /// already on the target are dropped even when the response has none.
        /// </summary>
        public static OtherHeader Map(OtherHeader target, OtherHeaderResponseModel source)
        {
            // The Id is not read from the response but computed by SectionDateToId.ToInt from the
            // section id and the date. Entries mapped below take this value as their
            // OtherHeaderId, so it has to be set first.
            target.Id = SectionDateToId.ToInt(source.SectionId, source.Date);
            // DayId is only overwritten when the response has one; otherwise the target keeps its
            // earlier DayId.
            if (source.DayId != null)
            {
                target.DayId = source.DayId.Value;
            }

            target.SectionId = source.SectionId;

            target.Description = source.Description;
            target.Date = source.Date;

            target.OtherEntries = new System.Collections.ObjectModel.ObservableCollection<OtherEntry>();
            if (source.OtherEntries != null)
            {
                foreach (var entry in source.OtherEntries.Items)
                {
                    // The section handed to the entry's attachments is whatever target.Section
                    // already holds, since this method never assigns it.
                    var otherEntry = Map(new OtherEntry(), entry, target.Section);
                    // Header id and back-reference are set after the entry is mapped, so they hold
                    // whatever the entry mapper put there.
                    otherEntry.OtherHeaderId = target.Id;
                    otherEntry.Header = target;

                    target.OtherEntries.Add(otherEntry);
                }
            }

            return target;
        }

        /// <summary>
        /// Fills an OtherEntry from a server response. Location, lock details, attachments,
        /// UpdatedAt and CreatedAt are only overwritten when the response carries them, so a reused
        /// target keeps its earlier values for any that are missing.
        /// </summary>
        public static OtherEntry Map(OtherEntry target, OtherEntryResponseModel source, Section section = null)
        {
            target.Id = source.Id;
            target.Description = source.Description;
            target.CategoryId = source.CategoryId;
            target.CategoryName = source.CategoryName;
            target.Contractor = source.Contractor;
            target.Specification = source.Specification;

            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.PatternOtherEntryId = source.PatternOtherEntryId;
            target.ReferencedOtherEntryId = source.ReferencedOtherEntryId;
            target.ReferencedAuthorName = source.ReferencedAuthorName;
            target.ReferencedAuthorEmail = source.ReferencedAuthorEmail;
            target.ReferencedAuthorPersonRoleName = source.ReferencedAuthorPersonRoleName;
            target.ReferencedOtherEntryDate = source.ReferencedOtherEntryDate;
            target.ReferencedDescription = source.ReferencedDescription;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;
            // A missing flag in the response counts as not locked by a converted report.
            target.LockedByAuthorizedConvertedReport = source.LockedByAuthorizedConvertedReport ?? false;
            target.NotificationsCount = source.NotificationsCount;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;

            target.DrawingId = source.DrawingId;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;

            // Only Latitude is checked. Longitude, Accuracy, LocationSource and GPSTime are copied
            // as they are, even when null, and without a latitude the target keeps its old
            // Location.
            if (source.Latitude != null)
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

            // With no LockInfo the lock is reset to Lock.None, but LockedAt, LockedBy and the
            // temporary lock fields keep their previous values.
            if (source.LockInfo != null)
            {
                target.Lock = source.LockInfo.Lock;
                target.LockedAt = source.LockInfo.LockedAt;
                target.LockedBy = source.LockInfo.LockedBy;
                target.TemporaryLockedAt = source.LockInfo.TemporaryLockedAt;
                target.TemporaryLockedBy = source.LockInfo.TemporaryLockedBy;
            }
            else
            {
                target.Lock = Lock.None;
            }

            if (source.Attachments != null)
            {
                target.Attachments = new System.Collections.ObjectModel.ObservableCollection<EntryAttachment>();
                foreach (var attachment in source.Attachments)
                {
                    // Each attachment gets its own new EntryAttachment with the optional section
                    // set before EntryAttachmentMapper fills it.
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment {Section = section}, attachment));
                }
            }

            // Marks are always replaced, so the target never ends up with a null Marks collection.
            // A null source gives an empty collection.
            IList<IDrawingMark> marks = new List<IDrawingMark>();
            if (source.Marks != null)
            {
                foreach (var mark in source.Marks)
                {
                    marks.Add(mark);
                }
                target.Marks = new System.Collections.ObjectModel.ObservableCollection<IDrawingMark>(marks);
            }
            else
            {
                target.Marks = new System.Collections.ObjectModel.ObservableCollection<IDrawingMark>();
            }

            if (source.UpdatedAt != null)
            {
                target.UpdatedAt = source.UpdatedAt.Value;
            }
            if (source.CreatedAt != null)
            {
                target.CreatedAt = source.CreatedAt.Value;
            }

            return target;
        }

        /// <summary>
        /// Converts an in-memory entry to its offline storage row. CanChange is stored as
        /// CanChangeEntry and Longitude as Longtitude. Attachments are not written by this
        /// overload.
        /// </summary>
        public static OtherEntryOfflineModel Map(OtherEntryOfflineModel target, OtherEntry source)
        {
            target.Id = source.Id;
            target.OtherHeaderId = source.OtherHeaderId;
            target.Description = source.Description;
            target.CategoryId = source.CategoryId;
            target.CategoryName = source.CategoryName;
            target.Contractor = source.Contractor;
            target.Specification = source.Specification;
            target.AuthorPicture = source.AuthorPicture;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.PatternOtherEntryId = source.PatternOtherEntryId;
            target.CanChangeEntry = source.CanChange;
            target.LockedByAuthorizedConvertedReport = source.LockedByAuthorizedConvertedReport;
            target.NotificationsCount = source.NotificationsCount;
            target.Lock = source.Lock;
            target.LockedAt = source.LockedAt;
            target.LockedBy = source.LockedBy;
            target.TemporaryLockedAt = source.TemporaryLockedAt;
            target.TemporaryLockedBy = source.TemporaryLockedBy;
            target.ReferencedOtherEntryId = source.ReferencedOtherEntryId;
            target.ReferencedAuthorName = source.ReferencedAuthorName;
            target.ReferencedAuthorEmail = source.ReferencedAuthorEmail;
            target.ReferencedAuthorPersonRoleName = source.ReferencedAuthorPersonRoleName;
            target.ReferencedOtherEntryDate = source.ReferencedOtherEntryDate;
            target.ReferencedDescription = source.ReferencedDescription;
            target.CopiedEntryId = source.CopiedEntryId;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;

            // When the entry has no Location, the latitude, longitude, accuracy, source and GPS
            // time on the target are left as they were.
            if (source.Location != null)
            {
                target.Latitude = source.Location.Latitude;
                target.Longtitude = source.Location.Longitude;
                target.Accuracy = source.Location.Accuracy;
                target.LocationSource = source.Location.Source;
                target.GPSTime = source.Location.GPSTime;
            }

            target.DrawingId = source.DrawingId;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;
            // Each mark is stored as a new DrawingMarkOfflineModel carrying the entry's Id with
            // its Top and Left, so marks stay tied to their entry in storage.
            target.Marks = new List<DrawingMarkOfflineModel>();
            if (source.Marks != null)
            {
                foreach (var sourceMark in source.Marks)
                {
                    target.Marks.Add(new DrawingMarkOfflineModel(source.Id, sourceMark.Top, sourceMark.Left));
                }
            }

            return target;
        }

        /// <summary>
        /// Restores an entry from its offline row and copies LastSyncDateTime into
        /// LastLocalSyncDateTime. As with the response overload, Location and Attachments are only
        /// replaced when the row has them.
        /// </summary>
        public static OtherEntry Map(OtherEntry target, OtherEntryOfflineModel source, Section section = null)
        {
            target.Id = source.Id;
            target.OtherHeaderId = source.OtherHeaderId;
            target.Description = source.Description;
            target.CategoryId = source.CategoryId;
            target.CategoryName = source.CategoryName;
            target.Contractor = source.Contractor;
            target.Specification = source.Specification;
            target.AuthorPicture = source.AuthorPicture;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.PatternOtherEntryId = source.PatternOtherEntryId;
            target.CanChange = source.CanChangeEntry;
            target.LockedByAuthorizedConvertedReport = source.LockedByAuthorizedConvertedReport;
            target.NotificationsCount = source.NotificationsCount;
            target.Lock = source.Lock;
            target.LockedAt = source.LockedAt;
            target.LockedBy = source.LockedBy;
            target.TemporaryLockedAt = source.TemporaryLockedAt;
            target.TemporaryLockedBy = source.TemporaryLockedBy;
            target.ReferencedOtherEntryId = source.ReferencedOtherEntryId;
            target.ReferencedAuthorName = source.ReferencedAuthorName;
            target.ReferencedAuthorEmail = source.ReferencedAuthorEmail;
            target.ReferencedAuthorPersonRoleName = source.ReferencedAuthorPersonRoleName;
            target.ReferencedOtherEntryDate = source.ReferencedOtherEntryDate;
            target.ReferencedDescription = source.ReferencedDescription;
            target.CopiedEntryId = source.CopiedEntryId;
            target.EditState = source.EditState;
            target.UpdatedAt = source.UpdatedAt;
            target.CreatedAt = source.CreatedAt;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.LastLocalSyncDateTime = source.LastSyncDateTime;

            if (source.Latitude != null)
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

            if (source.Attachments != null)
            {
                target.Attachments = new System.Collections.ObjectModel.ObservableCollection<EntryAttachment>();
                // Attachments are added in two passes: positive Ids in ascending order, then
                // negative Ids in descending order. Id 0 falls into neither pass and is dropped.
                // For Ids 3, -1, 1, -2 and 0 the result is 1, 3, -1, -2.
                foreach (var attachment in System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(source.Attachments, (p) => { return p.Id > 0; }), (o) => { return o.Id; }))
                {
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment { Section = section }, attachment));
                }
                foreach (var attachment in System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Where(source.Attachments, (p) => { return p.Id < 0; }), (o) => { return o.Id; }))
                {
                    target.Attachments.Add(EntryAttachmentMapper.Map(new EntryAttachment { Section = section }, attachment));
                }
            }

            target.DrawingId = source.DrawingId;
            target.StructureNodeId = source.StructureNodeId;
            target.StructureNodeName = source.StructureNodeName;
            target.StructureNodeFullName = source.StructureNodeFullName;

            IList<IDrawingMark> marks = new List<IDrawingMark>();
            if (source.Marks != null)
            {
                foreach (var mark in source.Marks)
                {
                    marks.Add(mark);
                }
                target.Marks = new System.Collections.ObjectModel.ObservableCollection<IDrawingMark>(marks);
            }
            else
            {
                target.Marks = new System.Collections.ObjectModel.ObservableCollection<IDrawingMark>();
            }


            return target;
        }

        /// <summary>
        /// Restores a header from offline storage. Unlike the response overload, Id and DayId come
        /// straight from the stored row instead of being computed, and CanCreateTickets is copied.
        /// </summary>
        public static OtherHeader Map(OtherHeader target, OtherHeaderOfflineModel source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.CanCreateTickets = source.CanCreateTickets;
            
            target.OtherEntries = new System.Collections.ObjectModel.ObservableCollection<OtherEntry>();
            if (source.OtherEntries != null)
            {
                foreach (var operationEntry in source.OtherEntries)
                {
                    // Entries are built with the offline overload and get the header's Section, Id
                    // and back-reference, overriding the OtherHeaderId stored on each row.
                    var otherEntry = Map(new OtherEntry(), operationEntry, target.Section);
                    otherEntry.OtherHeaderId = target.Id;
                    otherEntry.Header = target;

                    target.OtherEntries.Add(otherEntry);
                }
            }
            return target;
        }

        /// <summary>
        /// The three category overloads copy the same four fields: response to model, model to
        /// offline row, and offline row to model.
        /// </summary>
        public static OtherEntryCategory Map(OtherEntryCategory target, OtherEntryCategoryResponseModel source)
        {
            target.ProjectId = source.ProjectId;
            target.Code = source.Code;
            target.Name = source.Name;
            target.Id = source.Id;

            return target;
        }

        public static OtherEntryCategoryOfflineModel Map(OtherEntryCategoryOfflineModel target, OtherEntryCategory source)
        {
            target.ProjectId = source.ProjectId;
            target.Code = source.Code;
            target.Name = source.Name;
            target.Id = source.Id;

            return target;
        }

        public static OtherEntryCategory Map(OtherEntryCategory target, OtherEntryCategoryOfflineModel source)
        {
            target.ProjectId = source.ProjectId;
            target.Code = source.Code;
            target.Name = source.Name;
            target.Id = source.Id;

            return target;
        }

        /// <summary>
        /// Turns a header into its offline row, including a new list of entry rows. Each row points
        /// back to this row through OtherHeader and takes its OtherHeaderId.
        /// </summary>
        public static OtherHeaderOfflineModel Map(OtherHeaderOfflineModel target, OtherHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.CanCreateTickets = source.CanCreateTickets;

            target.OtherEntries = new List<OtherEntryOfflineModel>();
            if (source.OtherEntries != null)
            {
                foreach (var operationEntry in source.OtherEntries)
                {
                    var offlineEntry = Map(new OtherEntryOfflineModel(), operationEntry);
                    offlineEntry.OtherHeaderId = target.Id;
                    offlineEntry.OtherHeader = target;

                    target.OtherEntries.Add(offlineEntry);
                }
            }
            return target;
        }

        /// <summary>
        /// Builds a create request from only the user-editable fields, plus the pattern, copied and
        /// referenced entry ids. Id, author, lock, attachments and timestamps are not sent.
        /// </summary>
        public static CreateOtherEntryRequestModel Map(CreateOtherEntryRequestModel target, OtherEntry source)
        {
            target.Specification = source.Specification;
            target.Description = source.Description;
            target.Contractor = source.Contractor;
            target.CategoryId = source.CategoryId;
            target.ReferencedOtherEntryId = source.ReferencedOtherEntryId;
            target.PatternOtherEntryId = source.PatternOtherEntryId;
            target.CopiedEntryId = source.CopiedEntryId;
            // The Location object is shared with the request, not copied.
            target.Location = source.Location;
            target.DrawingId = source.DrawingId;
            target.StructureNodeId = source.StructureNodeId;
            // Marks become plain Top/Left pairs in a new list, so the request always carries a
            // Marks list, empty when the entry has none.
            IList<Mark> marks = new List<Mark>();
            if (source.Marks != null)
            {
                foreach (var mark in source.Marks)
                {
                    marks.Add(new Mark(mark.Top, mark.Left));
                }
            }

            target.Marks = marks;

            return target;
        }

        public static OtherEntryNotificationModel Map(OtherEntryNotificationModel target, OtherEntryNotificationResponseModel source)
        {
            target.OtherEntryId = source.OtherEntryId;
            target.Id = source.Id;
            // The response must carry an AuthorizedPersonId, because .Value is read without a
            // check.
            target.AuthorizedPersonId = source.AuthorizedPersonId.Value;
            target.RecipientName = source.RecipientName;
            target.RecipientEmail = source.RecipientEmail;
            target.CreatedAt = source.CreatedAt;

            return target;
        }

        public static OtherEntryLookupsModel Map(OtherEntryLookupsModel target, GetOtherLookupsResponse source)
        {
            // Both lists are copied into new List instances, which throw ArgumentNullException
            // when the response's list is null.
            target.Specifications = new List<string>(source.Specifications);
            target.Partners = new List<string>(source.Partners);
            return target;
        }
    }
}

/*
 * Maps plant day data between server responses, in-memory PlantHeader and PlantEntry objects,
 * offline storage rows and create requests. Header overloads map each child entry through the
 * matching entry overload and then point it back to the header by reference and by PlantHeaderId.
 * Unlike the "other" mapper, both inward header overloads take the Section as an argument and set
 * it on the header. The offline conversions carry EditState in both directions, but the response
 * conversions do not touch it.
 */
using System.Collections.Generic;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Plant;

namespace GalroVan.Data
{
    public class PlantMapper
    {
        /// <summary>
        /// The header Id is computed from the section id and date, not read from the response, and
        /// the entry collection is always replaced.
        /// </summary>
        public static PlantHeader Map(PlantHeader target, PlantHeaderResponseModel source, Section section)
        {
            target.Id = SectionDateToId.ToInt(source.SectionId, source.Date);
            // Without a DayId in the response, the target keeps the DayId it already had.
            if (source.DayId != null)
            {
                target.DayId = source.DayId.Value;
            }

            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;

            target.PlantEntries = new System.Collections.ObjectModel.ObservableCollection<PlantEntry>();
            if (source.PlantEntries != null)
            {
                foreach (var entry in source.PlantEntries.Items)
                {
                    var plantEntry = Map(new PlantEntry(), entry);
                    // The back-reference and header id are assigned after the entry is mapped,
                    // because the response entry mapper does not set them.
                    plantEntry.Header = target;
                    plantEntry.PlantHeaderId = target.Id;

                    target.PlantEntries.Add(plantEntry);
                }
            }

            return target;
        }

        /// <summary>
        /// Fills an entry from a server response. EditState and PlantHeaderId are left for the
        /// caller, and the timestamps change only when the response has them.
        /// </summary>
        public static PlantEntry Map(PlantEntry target, PlantEntryResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.Crew = source.Crew;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;
            target.AuthorId = source.AuthorId;
            target.AuthorName = source.AuthorName;
            target.IsAuthor = source.IsAuthor;
            target.HoursAfterLegalDeadline = source.HoursAfterLegalDeadline;
            target.CanChange = source.CanChange;

            if (source.UpdatedAt != null)
            {
                target.UpdatedAt = source.UpdatedAt.Value;
                target.UpdatedAt = source.UpdatedAt.Value;
            }
            if (source.CreatedAt != null)
            {
                target.CreatedAt = source.CreatedAt.Value;
            }
            return target;
        }

        /// <summary>
        /// Copies an entry into its offline row, including EditState and the header id. The row's
        /// PlantHeader reference is set by the header overload.
        /// </summary>
        public static PlantEntryOfflineModel Map(PlantEntryOfflineModel target, PlantEntry source)
        {
            target.Id = source.Id;
            target.PlantHeaderId = source.PlantHeaderId;
            target.Name = source.Name;
            target.Crew = source.Crew;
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
            return target;
        }

        /// <summary>
        /// The reverse of the overload above, and it also records the row's LastSyncDateTime as
        /// LastLocalSyncDateTime.
        /// </summary>
        public static PlantEntry Map(PlantEntry target, PlantEntryOfflineModel source)
        {
            target.Id = source.Id;
            target.PlantHeaderId = source.PlantHeaderId;
            target.Name = source.Name;
            target.Crew = source.Crew;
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
        /// Restores a header from offline storage, taking Id and DayId as stored and the Section
        /// from the caller, then rebuilds the entries.
        /// </summary>
        public static PlantHeader Map(PlantHeader target, PlantHeaderOfflineModel source, Section section)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;

            target.Section = section;
            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.PlantEntries = new System.Collections.ObjectModel.ObservableCollection<PlantEntry>();
            if (source.PlantEntries != null)
            {
                foreach (var operationEntry in source.PlantEntries)
                {
                    var plantEntry = Map(new PlantEntry(), operationEntry);
                    plantEntry.Header = target;
                    // The entry's PlantHeaderId is replaced with this header's Id, whatever the
                    // row held.
                    plantEntry.PlantHeaderId = target.Id;

                    target.PlantEntries.Add(plantEntry);
                }
            }
            return target;
        }

        /// <summary>
        /// Only SectionId is stored for the section. The offline row gets a fresh list of entry
        /// rows that point back to it.
        /// </summary>
        public static PlantHeaderOfflineModel Map(PlantHeaderOfflineModel target, PlantHeader source)
        {
            target.Id = source.Id;
            target.DayId = source.DayId;

            target.SectionId = source.SectionId;
            target.Description = source.Description;
            target.Date = source.Date;
            target.EditState = source.EditState;

            target.PlantEntries = new List<PlantEntryOfflineModel>();
            if (source.PlantEntries != null)
            {
                foreach (var operationEntry in source.PlantEntries)
                {
                    var offlineEntry = Map(new PlantEntryOfflineModel(), operationEntry);
                    offlineEntry.PlantHeader = target;
                    offlineEntry.PlantHeaderId = target.Id;

                    target.PlantEntries.Add(offlineEntry);
                }
            }
            return target;
        }

        /// <summary>
        /// A create request carries only the five entry fields; id, author and timestamps are not
        /// sent.
        /// </summary>
        public static CreatePlantEntryRequestModel Map(CreatePlantEntryRequestModel target, PlantEntry source)
        {
            target.Name = source.Name;
            target.Crew = source.Crew;
            target.Contractor = source.Contractor;
            target.Quantity = source.Quantity;
            target.Hours = source.Hours;

            return target;
        }

        public static PlantEntryHistoryModel Map(PlantEntryHistoryModel target, PlantEntryHistoryResponseModel source)
        {
            target.Name = source.Name;
            target.Crew = source.Crew;
            target.Contractor = source.Contractor;

            return target;
        }

        public static PlantEntryLookupsModel Map(PlantEntryLookupsModel target, GetPlantLookupsResponse source)
        {
            // A null History gives an empty list. Crews and Partners are copied without a null
            // check, so new List<string> throws when either one is missing.
            target.History = new List<PlantEntryHistoryModel>();
            if (source.History != null)
            {
                foreach (var entry in source.History)
                {
                    target.History.Add(Map(new PlantEntryHistoryModel(), entry));
                }
            }

            target.Crews = new List<string>(source.Crews);
            target.Partners = new List<string>(source.Partners);

            return target;
        }
    }
}

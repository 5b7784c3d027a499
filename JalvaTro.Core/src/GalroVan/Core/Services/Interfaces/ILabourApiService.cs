/*
 * Declares server calls for labour records of a Section, extending IMyApiService. It reads the
 * LabourHeader for a date; creates, updates, reads and deletes LabourEntry items; posts the header
 * description; and fetches history, profession lists and lookups.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Labour;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ILabourApiService : IMyApiService
    {
        Task DeleteEntryAsync(Section section, DateTime date, LabourEntry entry);

        Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section);

        Task<LabourHeader> GetLaboursAsync(Section section, DateTime date);

        Task<int> PostCreateEntryAsync(Section section, DateTime date, LabourEntry entry);

        Task PostHeaderDescriptionAsync(Section section, DateTime date, string description);

        Task PutUpdateEntryAsync(Section section, DateTime date, LabourEntry entry);
        /// <summary>
        /// allRecords defaults to false when omitted.
        /// </summary>
        Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords = false);
        Task<LabourEntryLookupsModel> GetLookupsAsync(Section section);

        Task<List<LabourEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);
        Task<LabourEntry> GetEntryAsync(LabourEntry entry, Section section, DateTime date);
        /// <summary>
        /// Takes only a Section and a date, with no entry, and returns an int.
        /// </summary>
        Task<int> PostImportConvisionAsync(Section section, DateTime date);
    }
}

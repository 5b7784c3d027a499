/*
 * Declares server calls for material records of a Section, extending IMyApiService. It reads the
 * MaterialHeader for a date; creates, updates, reads and deletes MaterialEntry items; posts the
 * header description; and fetches history, lookups and lists of unit and owner strings.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Material;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface IMaterialApiService : IMyApiService
    {
        Task DeleteEntryAsync(Section section, DateTime date, MaterialEntry entry);

        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section);

        Task<MaterialHeader> GetMaterialsAsync(Section section, DateTime date);

        Task<int> PostCreateEntryAsync(Section section, DateTime date, MaterialEntry entry);

        Task PostHeaderDescriptionAsync(Section section, DateTime date, string description);

        Task PutUpdateEntryAsync(Section section, DateTime date, MaterialEntry entry);
        /// <summary>
        /// allRecords defaults to false; the owner lookup has no such flag.
        /// </summary>
        Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit, bool allRecords = false);
        Task<MaterialEntryLookupsModel> GetLookupsAsync(Section section);

        Task<List<MaterialEntryHistoryModel>> GetEntryHistoryCacheAsync(Section section, string name);
        Task<List<string>> GetMaterialEntryOwnersAsync(Section section, string owner);
        Task<MaterialEntry> GetEntryAsync(MaterialEntry entry, Section section, DateTime date);
    }
}

/*
 * Keeps plant headers and entries in a local repository for offline work and converts them through
 * PlantMapper. Reads throw NotFoundOfflineException when the repository returns null. Storing an
 * entry gives it a local id if it has none, stores its header first when no header with the
 * entry's PlantHeaderId exists, and decides which LastSyncDateTime to keep. Sync deletion removes
 * an entry whose stored copy is New; otherwise it stores the entry marked Deleted. The remaining
 * methods pass section, date and filter arguments straight to the repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Classes;
using GalroVan.Data.Classes;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Day.Plant;

namespace GalroVan.Core.Services.Implementations
{
    public class PlantOfflineService : IPlantOfflineService
    {
        private IPlantRepository repository { get; set; }
        /// <summary>
        /// Supplies ids for entries whose Id is 0 before they are stored.
        /// </summary>
        private LocalIdGenerator localIdGenerator;

        public PlantOfflineService(
            IPlantRepository repository,
            LocalIdGenerator localIdGenerator)
        {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
        }

        public async Task<PlantHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true)
        {
            var plantHeader = await repository.GetHeaderAsync(
                section.Id,
                date,
                withChildren);

            // A missing header for that section and date is reported as an exception, so callers
            // never receive null.
            if (plantHeader == null)
            {
                throw new NotFoundOfflineException();
            }

            return PlantMapper.Map(new PlantHeader(), plantHeader, section);
        }

        public async Task<PlantHeader> GetHeaderAsync(int id, Section section)
        {
            var plantHeader = await repository.GetAsync(id);

            if (plantHeader == null)
            {
                throw new NotFoundOfflineException();
            }

            return PlantMapper.Map(new PlantHeader(), plantHeader, section);
        }

        public async Task StoreHeaderAsync(PlantHeader plantHeader)
        {
            var plantOfflineHeader = PlantMapper.Map(new PlantHeaderOfflineModel(), plantHeader);
            await repository.InsertAsync(plantOfflineHeader);
        }

        public async Task StoreHeaderEntriesAsync(
            PlantHeader plantHeader, bool updateEntriesLastSyncDateTime = false)
        {
            // With the flag set, each entry's UpdatedAt becomes its LastSyncDateTime; otherwise
            // StoreEntryAsync keeps the stored sync time for entries that are not New.
            foreach (var entry in plantHeader.PlantEntries)
            {
                if (updateEntriesLastSyncDateTime)
                {
                    await StoreEntryAsync(entry, entry.UpdatedAt);
                }
                else
                {
                    await StoreEntryAsync(entry);
                }
            }
        }

        private async Task<bool> PlantHeaderExists(int id)
        {
            return await repository.GetAsync(id) != null;
        }

        public async Task StoreEntryAsync(PlantEntry entry, DateTime? syncDateTime = null)
        {
            // An Id of 0 means no id yet. The caller's entry is changed in place, so the caller
            // and the stored record share the new id.
            if (entry.Id == 0)
            {
                entry.Id = localIdGenerator.GetId();
            }

            // The existence check uses PlantHeaderId, but the header stored is entry.Header.
            if (!await PlantHeaderExists(entry.PlantHeaderId))
            {
                await StoreHeaderAsync(entry.Header);
            }

            var localEntry = PlantMapper.Map(new PlantEntryOfflineModel(), entry);
            // With no sync time and an entry that is not New, the previously stored
            // LastSyncDateTime is carried over, so a local edit does not change it. Otherwise
            // syncDateTime is used; a New entry stored without one gets null.
            if (!syncDateTime.HasValue && entry.EditState != EditState.New)
            {
                // If the lookup throws, the value from the mapper stays and the store still goes
                // ahead.
                try
                {
                    var localEntryPrevious = await repository.GetEntryAsync(entry.Id);
                    if (localEntryPrevious != null)
                    {
                        localEntry.LastSyncDateTime = localEntryPrevious.LastSyncDateTime;
                    }
                }
                catch
                {
                    //ignored
                }
            }
            else
            {
                localEntry.LastSyncDateTime = syncDateTime;
            }

            // The same insert call is used for both new and existing entries.
            await repository.InsertEntryAsync(localEntry);
        }

        public async Task DeleteEntryAsync(PlantEntry entry)
        {
            var plantOfflineEntry = PlantMapper.Map(new PlantEntryOfflineModel(), entry);
            await repository.DeleteEntryAsync(plantOfflineEntry);
        }

        public async Task SyncDeleteEntryAsync(PlantEntry entry)
        {
            var plantOfflineEntry = await repository.GetEntryAsync(entry.Id);

            if (plantOfflineEntry != null)
            {
                // A stored copy still in the New state is removed outright. Otherwise the entry is
                // stored as Deleted, and StoreEntryAsync keeps its earlier sync time because no
                // sync time is passed and the state is not New.
                if (plantOfflineEntry.EditState == EditState.New)
                {
                    // Deletes using the caller's entry mapped afresh, not the stored copy.
                    await DeleteEntryAsync(entry);
                }
                else
                {
                    entry.EditState = EditState.Deleted;
                    await StoreEntryAsync(entry);
                }
            }
            else
            {
                // With no local copy, a Deleted record is still written for this entry.
                entry.EditState = EditState.Deleted;
                await StoreEntryAsync(entry);
            }
        }

        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            await repository.DeleteDayDataAsync(date, section);
        }

        public async Task<List<string>> GetPlantEntryCrewAsync(Section section, string crew, bool allRecords)
        {
            return await repository.GetCrewsHistoryAsync(section, crew, allRecords);
        }

        public async Task<PlantEntry> GetEntryAsync(int id)
        {
            var entry = await repository.GetEntryAsync(id);
            if (entry == null)
            {
                throw new NotFoundOfflineException();
            }
            return PlantMapper.Map(new PlantEntry(), entry);
        }

        public async Task<PlantEntry> GetEntryAsync(PlantEntry entry)
        {
            // Reads by the given entry's Id and returns a new object, leaving the argument
            // unchanged.
            return await GetEntryAsync(entry.Id);
        }

        public async Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null)
        {
            return await repository.GetChangedEntriesIds(section, date);
        }

        public async Task<List<PlantEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            return await repository.GetEntryHistoryAsync(section, name);
        }
        public async Task<List<Section>> GetLocalChangedSections()
        {
            var localSections = await repository.GetLocalChangedSections();
            return SectionMapper.Map(new List<Section>(), localSections);
        }

        public async Task<List<PlantHeader>> GetChangedHeaders(Section section = null)
        {
            var databaseHeaders = await repository.GetChangedHeaders(section);
            var changedHeaders = new List<PlantHeader>();
            foreach (var databaseHeader in databaseHeaders)
            {
                // Every header is mapped with the same section argument, which is null when no
                // filter was given.
                changedHeaders.Add(PlantMapper.Map(new PlantHeader(), databaseHeader, section));
            }
            return changedHeaders;
        }
    }
}

/*
 * Converts material headers and entries between app models and the offline repository, giving the
 * same read, store and delete flow as the labour service. Reads throw NotFoundOfflineException
 * when no row exists. StoreEntryAsync assigns local ids, stores a missing parent header first, and
 * chooses the stored LastSyncDateTime. SyncDeleteEntryAsync either removes a New row or keeps the
 * entry marked Deleted. Unit history, entry history and the change queries go straight to the
 * repository, with only section results and headers mapped back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GalroVan.Core.Classes;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Data;
using JalvaTro.Core.DataProvider;
using JalvaTro.Data.Models.Day;

namespace GalroVan.Core.Services.Implementations
{
    public class MaterialOfflineService : IMaterialOfflineService
    {
        private IMaterialRepository repository { get; set; }

        /// <summary>
        /// Shared id source for entries created offline with Id 0.
        /// </summary>
        private LocalIdGenerator localIdGenerator;

        public MaterialOfflineService(IMaterialRepository repository, LocalIdGenerator localIdGenerator) {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
        }

        /// <summary>
        /// Finds the header for one section on one day. withChildren is forwarded to the repository
        /// and section to the mapper.
        /// </summary>
        public async Task<MaterialHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true)
        {
            var header = await repository.GetHeaderAsync(section.Id, date, withChildren);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return MaterialMapper.Map(new MaterialHeader(), header, section);
        }

        public async Task<MaterialHeader> GetHeaderAsync(int id, Section section)
        {
            var header = await repository.GetAsync(id);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return MaterialMapper.Map(new MaterialHeader(), header, section);
        }

        public async Task StoreHeaderAsync(MaterialHeader materialHeader)
        {
            var header = MaterialMapper.Map(new MaterialHeaderOfflineModel(), materialHeader);

            await repository.InsertAsync(header);
        }

        /// <summary>
        /// When updateEntriesLastSyncDateTime is true, each entry's UpdatedAt is stored as its sync
        /// time; for example, UpdatedAt 09:30 gives LastSyncDateTime 09:30. When it is false,
        /// earlier stored sync times are kept.
        /// </summary>
        public async Task StoreHeaderEntriesAsync(MaterialHeader materialHeader, bool updateEntriesLastSyncDateTime = false)
        {
            foreach (var entry in materialHeader.MaterialEntries)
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

        private async Task<bool> MaterialHeaderExists(int id)
        {
            return (await repository.GetAsync(id)) == null ? false : true;
        }

        /// <summary>
        /// The caller's entry is changed: Id 0 becomes a fresh local id before the insert.
        /// </summary>
        public async Task StoreEntryAsync(MaterialEntry entry, DateTime? syncDateTime = null)
        {
            if (entry.Id == 0)
            {
                entry.Id = localIdGenerator.GetId();
            }

            // The header row must exist before the entry row. If it is missing, entry.Header is
            // stored, so that property must be filled.
            if (!await MaterialHeaderExists(entry.MaterialHeaderId))
            {
                await StoreHeaderAsync(entry.Header);
            }

            var localEntry = MaterialMapper.Map(new MaterialEntryOfflineModel(), entry);

            // A non-New entry stored without a time inherits the LastSyncDateTime of its existing
            // row, and a failed lookup keeps the mapped value. New entries, and calls that pass a
            // time, use syncDateTime directly, which can be null.
            if (syncDateTime == null && entry.EditState != Data.Classes.EditState.New)
            {
                /*Try to get sync date time*/
                try {
                    var localEntryFound = await repository.GetEntryAsync(entry.Id);

                    if (localEntryFound != null)
                    {
                        localEntry.LastSyncDateTime = localEntryFound.LastSyncDateTime;
                    }
                }
                catch {
                    /*Entry wasnt found locally*/
                }
            }
            else {
                localEntry.LastSyncDateTime = syncDateTime;
            }

            await repository.InsertEntryAsync(localEntry);
        }

        public async Task DeleteEntryAsync(MaterialEntry entry)
        {
            var localEntry = MaterialMapper.Map(new MaterialEntryOfflineModel(), entry);
            await repository.DeleteEntryAsync(localEntry);
        }

        /// <summary>
        /// An entry that is missing locally is still stored as Deleted. Only a local row in New
        /// state is deleted outright.
        /// </summary>
        public async Task SyncDeleteEntryAsync(MaterialEntry entry)
        {
            var entryOffline = await repository.GetEntryAsync(entry.Id);

            if (entryOffline != null)
            {
                /*Newly Added*/
                if (entryOffline.EditState == Data.Classes.EditState.New)
                {
                    await DeleteEntryAsync(entry);
                    return;

                }
            }

            /*Might be other changes allready*/
            entry.EditState = Data.Classes.EditState.Deleted;

            await StoreEntryAsync(entry);
        }

        public async Task DeleteDayDataAsync(DateTime date, Section section)
        {
            await repository.DeleteDayDataAsync(date, section);
        }

        /// <summary>
        /// Passes the section, unit text and allRecords flag straight to the repository's unit
        /// history lookup.
        /// </summary>
        public async Task<List<string>> GetMaterialEntryUnitsAsync(Section section, string unit, bool allRecords)
        {
            return await repository.GetUnitsHistory(section, unit, allRecords);
        }

        public async Task<MaterialEntry> GetEntryAsync(int id)
        {
            var localEntry = await repository.GetEntryAsync(id);

            if (localEntry == null)
            {
                throw new NotFoundOfflineException();
            }

            return MaterialMapper.Map(new MaterialEntry(), localEntry);
        }

        public async Task<MaterialEntry> GetEntryAsync(MaterialEntry entry)
        {
            return await GetEntryAsync(entry.Id);
        }

        public async Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null)
        {
            return await repository.GetChangedEntriesIds(section, date);
        }

        public async Task<List<MaterialEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            return await repository.GetEntryHistoryAsync(section, name);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            var sections = await repository.GetLocalChangedSections();

            return SectionMapper.Map(new List<Section>(), sections);
        }

        /// <summary>
        /// Maps every changed header with the given section, which is null when the caller omits
        /// it.
        /// </summary>
        public async Task<List<MaterialHeader>> GetChangedHeaders(Section section = null)
        {
            var materialHeaders = await repository.GetChangedHeaders(section);
            var sectionHeaders = new List<MaterialHeader>();

            foreach (var f in materialHeaders)
            {
                sectionHeaders.Add(MaterialMapper.Map(new MaterialHeader(), f, section));
            }

            return sectionHeaders;
        }
    }
}

/*
 * Converts labour headers and entries between app models and the offline repository, so a day's
 * labour data can be read and edited without a connection. Reads throw NotFoundOfflineException
 * when nothing is stored. StoreEntryAsync is the shared write path: it gives new entries a local
 * id, stores the missing parent header first, and decides which LastSyncDateTime the stored row
 * keeps. Deletes either remove a row or keep it marked Deleted. History and change queries pass
 * their filters straight to the repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GalroVan.Core.Classes;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using RestSharp;
using JalvaTro.Data;
using JalvaTro.Core.DataProvider;
using JalvaTro.Data.Models.Day.Labour;

namespace GalroVan.Core.Services.Implementations
{
    public class LabourOfflineService : ILabourOfflineService
    {
        private ILabourRepository repository { get; set; }

        /// <summary>
        /// Shared id source for entries created offline with Id 0.
        /// </summary>
        private LocalIdGenerator localIdGenerator;

        public LabourOfflineService(ILabourRepository repository, LocalIdGenerator localIdGenerator) {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
        }


        /// <summary>
        /// Finds the header for one section on one day. withChildren goes to the repository, and
        /// section is handed to the mapper together with the stored row.
        /// </summary>
        public async Task<LabourHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true)
        {
            var header = await repository.GetHeaderAsync(section.Id, date, withChildren);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return LabourMapper.Map(new LabourHeader(), header, section);
        }

        public async Task<LabourHeader> GetHeaderAsync(int id, Section section)
        {
            var header = await repository.GetAsync(id);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return LabourMapper.Map(new LabourHeader(), header, section);
        }

        public async Task StoreHeaderAsync(LabourHeader labourHeader)
        {
            var header = LabourMapper.Map(new LabourHeaderOfflineModel(), labourHeader);

            await repository.InsertAsync(header);
        }

        /// <summary>
        /// With updateEntriesLastSyncDateTime true, each entry's UpdatedAt becomes its
        /// LastSyncDateTime; for example, UpdatedAt 10:00 is stored as 10:00. Otherwise each entry
        /// keeps its earlier stored sync time. Entries are stored one at a time, and each one
        /// checks its header.
        /// </summary>
        public async Task StoreHeaderEntriesAsync(LabourHeader labourHeader, bool updateEntriesLastSyncDateTime = false)
        {
            foreach (var entry in labourHeader.LabourEntries)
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

        private async Task<bool> LabourHeaderExists(int id)
        {
            return (await repository.GetAsync(id)) == null ? false : true;
        }

        /// <summary>
        /// Changes the caller's entry: an Id of 0 is replaced by a local id before anything is
        /// stored.
        /// </summary>
        public async Task StoreEntryAsync(LabourEntry entry, DateTime? syncDateTime = null)
        {
            if (entry.Id == 0)
            {
                entry.Id = localIdGenerator.GetId();
            }

            // The parent header must be stored before the entry. When it is missing, entry.Header
            // is stored, so it has to be set in that case.
            if (!await LabourHeaderExists(entry.LabourHeaderId))
            {
                await StoreHeaderAsync(entry.Header);
            }

            var localEntry = LabourMapper.Map(new LabourEntryOfflineModel(), entry);

            // When no time is given and the entry is not New, the stored row's LastSyncDateTime is
            // carried over, and a failed lookup leaves the mapped value. New entries, and calls
            // that pass a time, take syncDateTime as given. A New entry stored without a time
            // therefore gets null.
            if (syncDateTime == null && entry.EditState != Data.Classes.EditState.New)
            {
                /*Try to get sync date time*/
                try
                {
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
            else
            {
                localEntry.LastSyncDateTime = syncDateTime;
            }

            await repository.InsertEntryAsync(localEntry);
        }

        public async Task DeleteEntryAsync(LabourEntry entry)
        {
            var localEntry = LabourMapper.Map(new LabourEntryOfflineModel(), entry);
            await repository.DeleteEntryAsync(localEntry);
        }

        /// <summary>
        /// Unlike the attachment version, an entry with no local row is still marked Deleted and
        /// stored. Only a row in New state is removed outright.
        /// </summary>
        public async Task SyncDeleteEntryAsync(LabourEntry entry)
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

        public async Task<List<string>> GetLabourEntryProfessionAsync(Section section, string profession, bool allRecords)
        {
            return await repository.GetProfessionHistory(section, profession, allRecords);
        }

        public async Task<LabourEntry> GetEntryAsync(int id)
        {
            var localEntry = await repository.GetEntryAsync(id);

            if (localEntry == null)
            {
                throw new NotFoundOfflineException();
            }

            return LabourMapper.Map(new LabourEntry(), localEntry);
        }

        public async Task<LabourEntry> GetEntryAsync(LabourEntry entry)
        {
            return await GetEntryAsync(entry.Id);
        }

        public async Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null)
        {
            return await repository.GetChangedEntriesIds(section, date);
        }

        public async Task<List<LabourEntryHistoryModel>> GetEntryHistoryAsync(Section section, string name)
        {
            return await repository.GetEntryHistoryAsync(section, name);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            var sections = await repository.GetLocalChangedSections();

            return SectionMapper.Map(new List<Section>(), sections);
        }

        /// <summary>
        /// Each header is mapped with the section argument, which is null when the caller leaves it
        /// out.
        /// </summary>
        public async Task<List<LabourHeader>> GetChangedHeaders(Section section = null)
        {
            var labourHeaders = await repository.GetChangedHeaders(section);
            var sectionHeaders = new List<LabourHeader>();

            foreach (var f in labourHeaders)
            {
                sectionHeaders.Add(LabourMapper.Map(new LabourHeader(), f, section));
            }

            return sectionHeaders;
        }

        /// <summary>
        /// Does nothing when the id is unchanged. Otherwise the repository gets the header mapped
        /// with its new id, plus the old id that locates the stored row.
        /// </summary>
        public async Task UpdateHeaderId(LabourHeader header, int oldId)
        {
            if (header.Id != oldId)
            {
                await repository.UpdateHeaderId(LabourMapper.Map(new LabourHeaderOfflineModel(), header), oldId);
            }
        }
    }
}

/*
 * Keeps work headers, entries and their attachments in a local repository for offline work and
 * converts them through WorkMapper. Reads throw NotFoundOfflineException when the repository
 * returns null. Storing an entry assigns a local id when Id is 0, writes its header first if no
 * header with WorkHeaderId is stored, and chooses the LastSyncDateTime to keep. Storing a header's
 * entries also stores each entry's attachments through the attachment service. Sync deletion
 * removes a stored New entry and marks any other entry Deleted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using JalvaTro.Data;
using GalroVan.Core.Classes;
using GalroVan.Data.Classes;
using JalvaTro.Data.Models;
using GalroVan.Data;

namespace GalroVan.Core.Services.Implementations
{
    public class WorkOfflineService : IWorkOfflineService
    {
        private IWorkRepository repository { get; set; }
        /// <summary>
        /// Used only to store each entry's attachments after the entry itself.
        /// </summary>
        private IEntryAttachmentOfflineService entryAttachmentOfflineService { get; set; }
        private LocalIdGenerator localIdGenerator;

        public WorkOfflineService(
            IWorkRepository repository,
            LocalIdGenerator localIdGenerator,
            IEntryAttachmentOfflineService entryAttachmentOfflineService)
        {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
            this.entryAttachmentOfflineService = entryAttachmentOfflineService;
        }

        public async Task<WorkHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true)
        {
            var workHeader = await repository.GetHeaderAsync(
                section.Id, 
                date,
                withChildren);

            if (workHeader == null)
            {
                throw new NotFoundOfflineException();
            }

            // Section is set on the result before mapping; the id-based overload below leaves it
            // unset.
            return WorkMapper.Map(new WorkHeader { Section = section }, workHeader);
        }

        public async Task<WorkHeader> GetHeaderAsync(int id)
        {
            var workHeader = await repository.GetAsync(id);

            if (workHeader == null)
            {
                throw new NotFoundOfflineException();
            }

            return WorkMapper.Map(new WorkHeader(), workHeader);
        }

        public async Task StoreHeaderAsync(WorkHeader workHeader)
        {
            var workOfflineHeader = WorkMapper.Map(new WorkHeaderOfflineModel(), workHeader);
            await repository.InsertAsync(workOfflineHeader);
        }

        public async Task StoreHeaderEntriesAsync(WorkHeader workHeader, bool updateEntriesLastSyncDateTime = false)
        {
            foreach (var entry in workHeader.WorkEntries)
            {
                // With the flag set, each entry's UpdatedAt is stored as its LastSyncDateTime;
                // otherwise the previous sync time is kept for entries that are not New.
                if (updateEntriesLastSyncDateTime)
                {
                    await StoreEntryAsync(entry, entry.UpdatedAt);
                }
                else
                {
                    await StoreEntryAsync(entry);
                }

                // Each entry is stored before its attachments; a null attachment list is skipped.
                if(entry.Attachments != null)
                {
                    foreach (var attachment in entry.Attachments)
                    {
                        await entryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                }
            }
        }

        private async Task<bool> WorkHeaderExists(int id)
        {
            return await repository.GetAsync(id) != null;
        }

        public async Task StoreEntryAsync(WorkEntry entry, DateTime? syncDateTime = null)
        {
            // Id 0 means unassigned; the caller's entry receives the local id.
            if (entry.Id == 0)
            {
                entry.Id = localIdGenerator.GetId();
            }

            // Existence is checked with WorkHeaderId, while the header written is entry.Header.
            if (!await WorkHeaderExists(entry.WorkHeaderId))
            {
                await StoreHeaderAsync(entry.Header);
            }

            var localEntry = WorkMapper.Map(new WorkEntryOfflineModel(), entry);
            // The earlier LastSyncDateTime is reused only when no sync time is given and the entry
            // is not New. Otherwise syncDateTime is written as is, e.g. null for a New entry
            // stored without a sync time.
            if (!syncDateTime.HasValue && entry.EditState != EditState.New)
            {
                // A failed lookup is ignored and the entry is still inserted.
                try
                {
                    var localEntryPrevious = await repository.GetEntryAsync(entry.Id);
                    if(localEntryPrevious != null)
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

            await repository.InsertEntryAsync(localEntry);
        }

        public async Task DeleteEntryAsync(WorkEntry entry, bool withAttachments = true)
        {
            var workOfflineEntry = WorkMapper.Map(new WorkEntryOfflineModel(), entry);
            // withAttachments is passed to the repository and defaults to true.
            await repository.DeleteEntryAsync(workOfflineEntry, withAttachments);
        }

        public async Task SyncDeleteEntryAsync(WorkEntry entry)
        {
            var workOfflineEntry = await repository.GetEntryAsync(entry.Id);

            if(workOfflineEntry != null)
            { 
                // A stored New copy is deleted along with its attachments, using the default flag.
                // Any other stored state leads to the entry being stored as Deleted.
                if (workOfflineEntry.EditState == EditState.New)
                {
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
                // Without a local copy, a Deleted record is still written.
                entry.EditState = EditState.Deleted;
                await StoreEntryAsync(entry);
            }
        }

        public async Task DeleteDayDataAsync(DateTime date, Section section,
            bool withAttachments = true,
            List<WorkEntry> entries = null)
        {
            // Passes the optional entries list and attachment flag to the repository unchanged.
            await repository.DeleteDayDataAsync(date, section, withAttachments, entries);
        }

        public async Task<List<string>> GetWorkEntryUnitsAsync(Section section, string crew, bool allRecords)
        {
            return await repository.GetUnitsHistoryAsync(section, crew, allRecords);
        }

        public async Task<WorkEntry> GetEntryAsync(int id)
        {
            var entry = await repository.GetEntryAsync(id);
            if (entry == null)
            {
                throw new NotFoundOfflineException();
            }
            return WorkMapper.Map(new WorkEntry(), entry);
        }

        public async Task<WorkEntry> GetEntryAsync(WorkEntry entry)
        {
            // Looks up by the argument's Id and returns a freshly mapped entry.
            return await GetEntryAsync(entry.Id);
        }

        public async Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null)
        {
            return await repository.GetChangedEntriesIds(section, date);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            var localSections = await repository.GetLocalChangedSections();
            return SectionMapper.Map(new List<Section>(), localSections);
        }
    }
}

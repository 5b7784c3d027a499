/*
 * Converts "other" headers and entries between app models and the offline repository, and saves
 * each entry's attachments through the attachment offline service. Reads throw
 * NotFoundOfflineException when nothing is stored. StoreEntryAsync assigns local ids, stores a
 * missing header first, and decides the stored LastSyncDateTime. Deletes pass a withAttachments
 * flag to the repository, and a sync delete either removes a New row or stores the entry marked
 * Deleted.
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

namespace GalroVan.Core.Services.Implementations
{
    public class OtherOfflineService : IOtherOfflineService
    {
        private IOtherRepository repository { get; set; }

        private LocalIdGenerator localIdGenerator;

        /// <summary>
        /// Used only by StoreHeaderEntriesAsync to save each entry's attachments.
        /// </summary>
        private IEntryAttachmentOfflineService entryAttachmentOfflineService { get; set; }

        public OtherOfflineService(IOtherRepository repository, LocalIdGenerator localIdGenerator, IEntryAttachmentOfflineService entryAttachmentOfflineService) {
            this.repository = repository;
            this.localIdGenerator = localIdGenerator;
            this.entryAttachmentOfflineService = entryAttachmentOfflineService;
        }

        /// <summary>
        /// The section is set on the new header before mapping, so the result carries the section
        /// passed in.
        /// </summary>
        public async Task<OtherHeader> GetHeaderAsync(Section section, DateTime date, bool withChildren = true)
        {
            var header = await repository.GetHeaderAsync(section.Id, date, withChildren);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return OtherMapper.Map(new OtherHeader() {Section = section }, header);
        }

        /// <summary>
        /// No section is given here, so the header has only what the mapper copies from the stored
        /// row.
        /// </summary>
        public async Task<OtherHeader> GetHeaderAsync(int id)
        {
            var header = await repository.GetAsync(id);

            if (header == null)
            {
                throw new NotFoundOfflineException();
            }

            return OtherMapper.Map(new OtherHeader(), header);
        }

        public async Task StoreHeaderAsync(OtherHeader otherHeader)
        {
            var header = OtherMapper.Map(new OtherHeaderOfflineModel(), otherHeader);

            await repository.InsertAsync(header);
        }

        /// <summary>
        /// If the flag is set, UpdatedAt becomes each entry's sync time; for example, 14:00 stores
        /// 14:00. Each entry is stored before its attachments, and every attachment then goes
        /// through StoreEntryAttachment.
        /// </summary>
        public async Task StoreHeaderEntriesAsync(OtherHeader otherHeader, bool updateEntriesLastSyncDateTime = false)
        {
            foreach (var entry in otherHeader.OtherEntries)
            {
                if (updateEntriesLastSyncDateTime)
                {
                    await StoreEntryAsync(entry, entry.UpdatedAt);
                }
                else
                {
                    await StoreEntryAsync(entry);
                }

                // A null Attachments list is skipped, and an empty one stores nothing.
                if (entry.Attachments != null)
                {
                    foreach (var attachment in entry.Attachments) {
                        await entryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                }
            }
        }

        private async Task<bool> OtherHeaderExists(int id)
        {
            return (await repository.GetAsync(id)) == null ? false : true;
        }

        /// <summary>
        /// Changes the caller's entry: Id 0 is replaced by a local id first.
        /// </summary>
        public async Task StoreEntryAsync(OtherEntry entry, DateTime? syncDateTime = null)
        {
            if (entry.Id == 0)
            {
                entry.Id = localIdGenerator.GetId();
            }

            // The header row is written before the entry when it is missing, which relies on
            // entry.Header being set.
            if (!await OtherHeaderExists(entry.OtherHeaderId))
            {
                await StoreHeaderAsync(entry.Header);
            }

            var localEntry = OtherMapper.Map(new OtherEntryOfflineModel(), entry);

            // A non-New entry without a time keeps its stored row's LastSyncDateTime, and a failed
            // lookup leaves the mapped value. Otherwise syncDateTime is stored as given, which is
            // null for New entries saved without one.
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

        /// <summary>
        /// withAttachments, true by default, is passed with the mapped entry to the repository.
        /// </summary>
        public async Task DeleteEntryAsync(OtherEntry entry, bool withAttachments = true)
        {
            var localEntry = OtherMapper.Map(new OtherEntryOfflineModel(), entry);
            await repository.DeleteEntryAsync(localEntry, withAttachments);
        }

        /// <summary>
        /// A New local row is deleted together with its attachments through the default flag. Any
        /// other case, including no local row, is stored marked Deleted.
        /// </summary>
        public async Task SyncDeleteEntryAsync(OtherEntry entry)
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

        /// <summary>
        /// All arguments go to the repository unchanged, including the optional entry list.
        /// </summary>
        public async Task DeleteDayDataAsync(DateTime date, Section section, bool withAttachments = true, List<OtherEntry> entries = null)
        {
            await repository.DeleteDayDataAsync(date, section, withAttachments, entries);
        }


        public async Task<OtherEntry> GetEntryAsync(int id)
        {
            var localEntry = await repository.GetEntryAsync(id);

            if (localEntry == null)
            {
                throw new NotFoundOfflineException();
            }

            return OtherMapper.Map(new OtherEntry(), localEntry);
        }

        public async Task<OtherEntry> GetEntryAsync(OtherEntry entry)
        {
            return await GetEntryAsync(entry.Id);
        }

        public async Task<List<int>> GetChangedEntriesIds(Section section = null, DateTime? date = null)
        {
            return await repository.GetChangedEntriesIds(section, date);
        }

        public async Task<List<Section>> GetLocalChangedSections()
        {
            var sections = await repository.GetLocalChangedSections();

            return SectionMapper.Map(new List<Section>(), sections);
        }
    }
}

/*
 * Reads and writes a diary's sections in offline storage through ISectionRepository, mapping with
 * SectionMapper. Each loaded section gets the caller's Diary instance attached, and stores go
 * through the repository's insert-with-children call.
 */
using System;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using JalvaTro.Data;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using GalroVan.Data;

namespace GalroVan.Core.Services.Implementations
{
    public class SectionOfflineService : ISectionOfflineService
    {
        private ISectionRepository repository { get; set; }


        public SectionOfflineService(ISectionRepository repository)
        {
            this.repository = repository;
        }
        public async Task<DiarySections> GetSectionsAsync(Diary diary)
        {
            var sectionOfflineModels = await repository.GetSectionListAsync(diary.Id);
            
            var resultList = new DiarySections();
            foreach (var item in sectionOfflineModels)
            {
                resultList.Add(SectionMapper.Map(new Section { Diary = diary }, item));
            }
            return resultList;
        }

        public async Task<Section> StoreSectionAsync(Section section)
        {
            // Returns the caller's Section; only the mapped offline copy is handed to the
            // repository.
            await repository.InsertWithChildrenAsync(SectionMapper.Map(new SectionOfflineModel(), section));
            return section;

        }
        public async Task<DiarySections> StoreSectionsAsync(DiarySections sections)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                // Stores in index order and writes each returned Section back; since
                // StoreSectionAsync returns its argument, the collection holds the same instances
                // afterward.
                sections[i] = await StoreSectionAsync(sections[i]);
            }
            return sections;
        }
    }
}

/*
 * Extends the generic async repository for offline sections, adding a listing of one diary's
 * sections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GalroVan.Data;
using JalvaTro.Data;

namespace JalvaTro.Core.DataProvider
{
    public interface ISectionRepository : IRepositoryAsync<SectionOfflineModel>
    {
        Task<List<SectionOfflineModel>> GetSectionListAsync(int diaryId);
    }
}

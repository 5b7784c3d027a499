/*
 * Reads and stores a diary's sections locally, on top of the shared offline sync contract.
 */
using JalvaTro.Data;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ISectionOfflineService : IBaseSyncOfflineService
    {
        Task<DiarySections> GetSectionsAsync(Diary diary);
        Task<DiarySections> StoreSectionsAsync(DiarySections sections);
    }
}

/*
 * Declares a server-side read of a diary's sections as a DiarySections result.
 */
using JalvaTro.Data;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ISectionApiService : IMyApiService
    {
        Task<DiarySections> GetSectionsAsync(Diary diary);
    }
}

/*
 * Declares a single read of a diary's sections whose data source the caller chooses.
 */
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;

namespace GalroVan.Core.Services.Interfaces
{
    public interface ISectionService : IMyDataService
    {
        /// <summary>
        /// When no source is given, it defaults to RequiredDataSource.ServerFirst.
        /// </summary>
        Task<DiarySections> GetSectionsListAsync(Diary diary, 
                                                 RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);
    }
}

/*
 * Extends the generic async repository for offline projects with a recent-projects list, project
 * member picture bytes, and entry categories for each project.
 */
using System.Collections.Generic;
using GalroVan.Data;
using JalvaTro.Data;
using System.Threading.Tasks;

namespace JalvaTro.Core.DataProvider

{
    public interface IProjectRepository : IRepositoryAsync<ProjectOfflineModel>
    {
        /// <summary>
        /// count gives the number of recent projects requested.
        /// </summary>
        Task<List<ProjectOfflineModel>> GetLastListAsync(int count);
        Task<int> InsertLastAsync(ProjectOfflineModel project);
        Task DeleteAllLastAsync();
        Task<byte[]> GetProjectMemberPictureDataAsync(ProjectMember projectMember);
        Task<int> InsertCategoryAsync(OtherEntryCategoryOfflineModel project);
        Task<List<OtherEntryCategoryOfflineModel>> GetCategoriesAsync(ProjectOfflineModel project);
    }
}

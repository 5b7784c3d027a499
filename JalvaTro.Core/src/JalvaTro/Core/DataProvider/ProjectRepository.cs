/*
 * Records recently used projects in a LastProject table keyed by project id and turns them back
 * into stored projects, newest first. It also reads project member pictures and writes and lists
 * other-entry categories per project. Because InsertLastAsync uses insert-or-replace, reopening a
 * project only refreshes its LastUse time.
 */
using JalvaTro.Data;
using JalvaTro.Data.DbModels;
using Serilog;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Data;

namespace JalvaTro.Core.DataProvider
{
    using GalroVan.Data.Models;
    public class ProjectRepository : RepositoryAsync<ProjectOfflineModel>, IRepositoryAsync<ProjectOfflineModel>, IProjectRepository
    {
        public ProjectRepository(ISQLiteDBConnection database) : base(database)
        {
        }
        public async Task<int> InsertLastAsync(ProjectOfflineModel project)
        {
            return await Database.InsertOrReplaceAsync(new LastProject() { Id = project.Id, LastUse = DateTime.Now });
        }

        /// <summary>
        /// The list is walked by LastUse, newest first. A project that fails to load is skipped
        /// without using up the count, so at most count projects are returned. With count 0 or
        /// below the counter never reaches zero, so every loadable project is returned.
        /// </summary>
        public async Task<List<ProjectOfflineModel>> GetLastListAsync(int count)
        {
            var lastProjects = await Database.GetAllWithChildrenAsync<LastProject>();
            List<ProjectOfflineModel> result = new List<ProjectOfflineModel>();
            foreach (var lastProject in lastProjects.OrderByDescending(o => o.LastUse).ToList())
            {

                try
                {
                    result.Add(await Database.GetAsync<ProjectOfflineModel>(lastProject.Id));

                    count--;
                    if (count == 0)
                        break;
                }
                catch
                {

                }

            }
            return result;
        }

        /// <summary>
        /// The table is cleared by dropping it and creating it again.
        /// </summary>
        public async Task DeleteAllLastAsync()
        {
            await Database.DropTableAsync<LastProject>();
            await Database.CreateTableAsync<LastProject>();
        }

        /// <summary>
        /// Returns the stored member's PictureData, or null when the lookup fails for any reason.
        /// </summary>
        public async Task<byte[]> GetProjectMemberPictureDataAsync(ProjectMember projectMember)
        {
            try
            {
                var pm = await Database.GetAsync<ProjectMember>(projectMember.Id);

                return pm.PictureData;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The first attempt returns the insert count. If it fails, the category table is created
        /// and the insert repeated, and the method then returns 0, the value of res, whatever the
        /// second insert reports.
        /// </summary>
        public async Task<int> InsertCategoryAsync(OtherEntryCategoryOfflineModel project)
        {
            int res = 0;
            try
            {
                return await Database.InsertOrReplaceAsync(project);
            }
            catch (Exception e)
            {
                await Task.Delay(100);
                await Database.CreateTableAsync<OtherEntryCategoryOfflineModel>();
                await Task.Delay(100);
                await Database.InsertOrReplaceAsync(project);
            }

            return res;
        }

        /// <summary>
        /// Returns the categories whose ProjectId equals the given project's id.
        /// </summary>
        public async Task<List<OtherEntryCategoryOfflineModel>> GetCategoriesAsync(ProjectOfflineModel project)
        {

            return await Database.GetAllWithChildrenAsync<OtherEntryCategoryOfflineModel>(p=>p.ProjectId==project.Id);
        }
    }
}

/*
 * Keeps projects and their other-entry categories in offline storage through IProjectRepository,
 * mapping with ProjectMapper and OtherMapper. Preview images live on the stored project record, so
 * GetProjectPreviewAsync reads the whole record and throws NotFoundOfflineException when the
 * record or its preview is missing. StoreProjectAsync relies on that exception to keep a
 * previously stored preview when the incoming project has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using JalvaTro.Data;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.DataProvider;
using GalroVan.Data;

namespace GalroVan.Core.Services.Implementations
{
    public class ProjectOfflineService : IProjectOfflineService
    {
        private IProjectRepository repository { get; set; }
        public ProjectOfflineService(IProjectRepository repository)
        {
            this.repository = repository;
        }

        public async Task<Project> GetProjectAsync(int id)
        {
            var dm = await repository.GetAsync(id);
            return ProjectMapper.Map(new Project(), dm);
        }

        public async Task<byte[]> GetProjectPreviewAsync(int projectId, bool preview = true)
        {
            var dm = await repository.GetAsync(projectId);
            if (dm == null || dm.PreviewData == null)
                throw new NotFoundOfflineException();
            return dm.PreviewData;
        }

        public async Task<List<Project>> GetProjectsAsync(string sort="", bool desc=false)
        {
            // All projects are loaded and sorted by Id in memory, so the list order is stable.
            var projectOfflineModels = (await repository.GetAsync()).OrderBy(o=>o.Id).ToList();

            var resultList = new List<Project>();
            foreach (var item in projectOfflineModels)
            {
                resultList.Add(ProjectMapper.Map(new Project(), item));
            }
            return resultList;

        }

        public async Task<Project> StoreProjectAsync(Project project)
        {
            // Treats an empty array the same as null, whereas the drawing service checks only for
            // null.
            if (project.PreviewData == null || project.PreviewData.Length == 0)
            {
                try
                {
                    project.PreviewData = await GetProjectPreviewAsync(project.Id, true);
                }
                catch (NotFoundOfflineException) { }
            }

            await repository.InsertAsync(ProjectMapper.Map(new ProjectOfflineModel(), project));
            return project;
        }
        public async Task<List<Project>> StoreProjectsAsync(List<Project> projects)
        {
            for (int i = 0; i < projects.Count; i++)
            {
                // Stored one by one in list order; a failure stops the loop and leaves the earlier
                // projects stored.
                projects[i] = await StoreProjectAsync(projects[i]);
            }
            return projects;
        }
        public async Task<List<Project>> GetProjectsPreviewAsync(List<Project> projects)
        {
            for (int i = 0; i < projects.Count; i++)
            {
                // A project without a stored preview throws and aborts the loop, so earlier
                // entries already have their preview set while later ones are untouched.
                projects[i].PreviewData = await GetProjectPreviewAsync(projects[i].Id, true);
            }
            return projects;
        }

        public async Task DeleteAllProjectsAsync()
        {
            await repository.DeleteAllAsync();
        }

        #region Other Entries Categories

        public async Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(Project project)
        {
            // The repository query takes an offline model, so one is built that holds only the
            // project id.
            var offlineCategories =  await repository.GetCategoriesAsync(new ProjectOfflineModel{Id = project.Id});
            var categories = new List<OtherEntryCategory>();
            foreach (var offlineCategory in offlineCategories)
            {
                // Each category gets the caller's project instance rather than a reloaded one.
                categories.Add(OtherMapper.Map(
                    new OtherEntryCategory { Project = project },
                    offlineCategory));
            }
            return categories;
        }

        public async Task StoreOtherEntriesCategoriesAsync(List<OtherEntryCategory> categories)
        {
            foreach (var category in categories)
            {
                var categoryOffline = OtherMapper.Map(new OtherEntryCategoryOfflineModel(), category);
                await repository.InsertCategoryAsync(categoryOffline);
            }
        }

        #endregion
    }
}

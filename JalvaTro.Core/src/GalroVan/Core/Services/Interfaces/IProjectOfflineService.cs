using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Local store for projects, previews and other-entry categories. Unlike the server calls,
    /// GetProjectsAsync has no changesSince parameter. StoreProjectAsync and StoreProjectsAsync
    /// return projects, and callers should use those returned objects. GetProjectsPreviewAsync
    /// takes a list of projects and returns a list. DeleteAllProjectsAsync takes no filter, so it
    /// clears every stored project rather than a chosen one.
    /// </summary>
    public interface IProjectOfflineService : IBaseSyncOfflineService
    {
        /// <summary>
        ///     Retrieves the project async.
        /// </summary>
        /// <returns>The project async.</returns>
        /// <param name="id">Identifier.</param>
        Task<Project> GetProjectAsync(int id);

        /// <summary>
        ///     Retrieves the projects async.
        /// </summary>
        /// <returns>The projects async.</returns>
        /// <param name="sort">Sort.</param>
        /// <param name="desc">If set to <c>true</c> desc.</param>
        Task<List<Project>> GetProjectsAsync(string sort = "", bool desc = false);

        /// <summary>
        ///     Retrieves the project preview async.
        /// </summary>
        /// <returns>The project preview async.</returns>
        /// <param name="projectId">Project identifier.</param>
        /// <param name="preview">If set to <c>true</c> preview.</param>
        Task<byte[]> GetProjectPreviewAsync(int projectId, bool preview = true);

        /// <summary>
        ///     Stores the project async.
        /// </summary>
        /// <returns>The project async.</returns>
        /// <param name="project">Project.</param>
        Task<Project> StoreProjectAsync(Project project);

        /// <summary>
        ///     Stores the projects async.
        /// </summary>
        /// <returns>The projects async.</returns>
        /// <param name="projects">Projects.</param>
        Task<List<Project>> StoreProjectsAsync(List<Project> projects);

        /// <summary>
        ///     Retrieves the projects preview async.
        /// </summary>
        /// <returns>The projects preview async.</returns>
        /// <param name="projects">Projects.</param>
        Task<List<Project>> GetProjectsPreviewAsync(List<Project> projects);

        /// <summary>
        /// Deletes the all projects async.
        /// </summary>
        /// <returns>The all projects async.</returns>
        Task DeleteAllProjectsAsync();

        /// <summary>
        ///     Retrieves the other entries categories async.
        /// </summary>
        /// <returns>The other entries categories async.</returns>
        /// <param name="project">Project.</param>
        Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(Project project);

        /// <summary>
        ///     Stores the other entries categories async.
        /// </summary>
        /// <returns>The other entries categories async.</returns>
        /// <param name="categories">Categories.</param>
        Task StoreOtherEntriesCategoriesAsync(List<OtherEntryCategory> categories);
    }
}

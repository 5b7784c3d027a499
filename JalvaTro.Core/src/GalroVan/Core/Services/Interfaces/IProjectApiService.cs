using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Domain;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Project calls against the server. changesSince is null by default, and a value lets a caller
    /// ask for changes only since that time. GetProjectsAsync defaults the sort to an empty string
    /// with ascending order. GetProjectPrewiewAsync returns raw bytes, and preview defaults to
    /// true. GetProjectInvoicesAsync returns an array rather than a list. PostMobilePaymentAsync
    /// takes a project id, an id and a token string.
    /// </summary>
    public interface IProjectApiService
    {
        /// <summary>
        ///     Retrieves the project async.
        /// </summary>
        /// <returns>The project async.</returns>
        /// <param name="id">Identifier.</param>
        Task<Project> GetProjectAsync(int id, DateTime? changesSince = null);

        /// <summary>
        ///     Retrieves the projects async.
        /// </summary>
        /// <returns>The projects async.</returns>
        /// <param name="sort">Sort.</param>
        /// <param name="desc">If set to <c>true</c> desc.</param>
        Task<List<Project>> GetProjectsAsync(string sort = "", bool desc = false, DateTime? changesSince = null);

        /// <summary>
        ///     Retrieves the project prewiew async.
        /// </summary>
        /// <returns>The project prewiew async.</returns>
        /// <param name="projectId">Project identifier.</param>
        /// <param name="preview">If set to <c>true</c> preview.</param>
        Task<byte[]> GetProjectPrewiewAsync(int projectId, bool preview = true);

        /// <summary>
        ///     Retrieves the other entries categories async.
        /// </summary>
        /// <returns>The other entries categories async.</returns>
        /// <param name="project">Project.</param>
        Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(Project project);

        /// <summary>
        ///     Retrieves the project invoices async.
        /// </summary>
        /// <returns>The project invoices async.</returns>
        /// <param name="projectId">Project identifier.</param>
        Task<InvoiceViewModel[]> GetProjectInvoicesAsync(int projectId);

        /// <summary>
        ///     Posts the mobile payment async.
        /// </summary>
        /// <returns>The mobile payment async.</returns>
        /// <param name="projectId">Project identifier.</param>
        /// <param name="id">Identifier.</param>
        /// <param name="token">Token.</param>
        Task PostMobilePaymentAsync(int projectId, int id, string token);
    }
}

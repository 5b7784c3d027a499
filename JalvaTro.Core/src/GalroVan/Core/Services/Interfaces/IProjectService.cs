using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Data;
using JalvaTro.Data.Models.Domain;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Combined project service. Reads default to RequiredDataSource.ServerFirst. The invoice and
    /// payment methods have no data-source parameter, and they take a Project object rather than
    /// bare ids. SendMobilePaymentAsync takes the whole InvoiceViewModel together with a token
    /// string.
    /// </summary>
    public interface IProjectService : IMyDataService
    {
        /// <summary>
        /// Retrieves the project async.
        /// </summary>
        /// <returns>The project async.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<Project> GetProjectAsync(int id, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Retrieves the projects async.
        /// </summary>
        /// <returns>The projects async.</returns>
        /// <param name="sort">Sort.</param>
        /// <param name="desc">If set to <c>true</c> desc.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<List<Project>> GetProjectsAsync(string sort = "", bool desc = false, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Retrieves the project prewiew async.
        /// </summary>
        /// <returns>The project prewiew async.</returns>
        /// <param name="project">Project.</param>
        /// <param name="preview">If set to <c>true</c> preview.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<byte[]> GetProjectPrewiewAsync(Project project, bool preview = true,
                                            RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        /// Retrieves the other entries categories async.
        /// </summary>
        /// <returns>The other entries categories async.</returns>
        /// <param name="project">Project.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(Project project,
                                                                      RequiredDataSource requiredServerData =
                                                                          RequiredDataSource.ServerFirst);

        /// <summary>
        /// Retrieves the project invoices async.
        /// </summary>
        /// <returns>The project invoices async.</returns>
        /// <param name="project">Project.</param>
        Task<InvoiceViewModel[]> GetProjectInvoicesAsync(Project project);

        /// <summary>
        /// Sends the mobile payment async.
        /// </summary>
        /// <returns>The mobile payment async.</returns>
        /// <param name="project">Project.</param>
        /// <param name="invoice">Invoice.</param>
        /// <param name="token">Token.</param>
        Task SendMobilePaymentAsync(Project project, InvoiceViewModel invoice, string token);
    }
}

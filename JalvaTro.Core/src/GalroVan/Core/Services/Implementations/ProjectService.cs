/*
 * Fetches projects, project lists, preview images and other-entry categories from either a remote
 * API service or a local offline store, with the source chosen on each call by a
 * RequiredDataSource value. Invoice and mobile payment calls go straight to the API. The three
 * injected services are the only state, and the connectivity service is checked before every
 * server-only path. In each of the four read methods, Server needs a connection and writes the
 * fetched result to the store, Local reads only the store, LocalFirst tries the store and falls
 * back to the API when it throws, and ServerFirst picks server or store by current connectivity.
 */
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// The four read methods repeat the same switch over RequiredDataSource. They differ only in
    /// which API and offline calls they make and in whether the store's return value replaces the
    /// fetched one.
    /// </summary>
    public class ProjectService : IProjectService, IMyDataService
    {
        #region Constructors

        /// <inheritdoc cref="IProjectService"/>
        public ProjectService(
            IProjectApiService projectApiService,
            IProjectOfflineService projectOfflineService,
            JalvaTro.Core.ApiService.ConnectivityService connectivityService)
        {
            ProjectApiService = projectApiService;
            ProjectOfflineService = projectOfflineService;
            ConnectivityService = connectivityService;
        }

        #endregion Constructors

        #region Properties

        private readonly IProjectApiService ProjectApiService;
        private readonly IProjectOfflineService ProjectOfflineService;
        private JalvaTro.Core.ApiService.ConnectivityService ConnectivityService;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the project with the given id from the source chosen by requiredServerData. An
        /// enum value that matches no case leaves project null, and null is returned.
        /// </summary>
        public async Task<Project> GetProjectAsync(int id, RequiredDataSource requiredServerData)
        {
            Project project = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    // Server mode does not fall back: without a connection it throws
                    // NotConnectedException instead of reading the store.
                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }
                    project = await ProjectApiService.GetProjectAsync(id);
                    // The object the store returns replaces the API result, so callers receive
                    // whatever the offline service hands back after saving.
                    project = await ProjectOfflineService.StoreProjectAsync(project);
                    break;

                case RequiredDataSource.Local:
                    project = await ProjectOfflineService.GetProjectAsync(id);
                    break;

                case RequiredDataSource.LocalFirst:
                    // Any exception from the store triggers the API fallback, not only a missing
                    // record. The fetched project is returned without being stored, and errors
                    // from the API call propagate.
                    try
                    {
                        project = await ProjectOfflineService.GetProjectAsync(id);
                    }
                    catch
                    {
                        project = await ProjectApiService.GetProjectAsync(id);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    // ServerFirst never throws for lack of a connection; offline, it quietly
                    // serves the stored copy.
                    if (ConnectivityService.IsConnected(false))
                    {
                        project = await ProjectApiService.GetProjectAsync(id);
                        project = await ProjectOfflineService.StoreProjectAsync(project);
                    }
                    else
                    {
                        project = await ProjectOfflineService.GetProjectAsync(id);
                    }
                    break;
            }

            return project;
        }

        /// <summary>
        /// Applies the same source policy as GetProjectAsync to the whole list. sort and desc are
        /// passed to both sources, and the third API argument is always null here.
        /// </summary>
        public async Task<List<Project>> GetProjectsAsync(string sort, bool desc, RequiredDataSource requiredServerData)
        {
            List<Project> projects = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }
                    projects = await ProjectApiService.GetProjectsAsync(sort, desc, null);
                    projects = await ProjectOfflineService.StoreProjectsAsync(projects);
                    break;

                case RequiredDataSource.Local:
                    projects = await ProjectOfflineService.GetProjectsAsync(sort, desc);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        projects = await ProjectOfflineService.GetProjectsAsync(sort, desc);
                    }
                    catch
                    {
                        projects = await ProjectApiService.GetProjectsAsync(sort, desc, null);
                        // Unlike the single-project LocalFirst path, the list fetched on fallback
                        // is written to the store, and the list the store returns is used.
                        projects = await ProjectOfflineService.StoreProjectsAsync(projects);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (ConnectivityService.IsConnected(false))
                    {
                        projects = await ProjectApiService.GetProjectsAsync(sort, desc, null);
                        projects = await ProjectOfflineService.StoreProjectsAsync(projects);
                    }
                    else
                    {
                        projects = await ProjectOfflineService.GetProjectsAsync(sort, desc);
                    }
                    break;
            }
            return projects;
        }

        /// <summary>
        /// Returns preview bytes for the project, and preview is forwarded unchanged to both
        /// sources. On every server path the bytes are also written into project.PreviewData and
        /// the whole project is stored, so the caller's Project instance is changed.
        /// </summary>
        public async Task<byte[]> GetProjectPrewiewAsync(Project project, bool preview, RequiredDataSource requiredServerData)
        {
            byte[] data = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    data = await ProjectApiService.GetProjectPrewiewAsync(project.Id, preview);
                    project.PreviewData = data;
                    // The store's return value is ignored; the bytes handed back are the ones from
                    // the API.
                    await ProjectOfflineService.StoreProjectAsync(project);
                    break;

                case RequiredDataSource.Local:
                    data = await ProjectOfflineService.GetProjectPreviewAsync(project.Id, preview);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await ProjectOfflineService.GetProjectPreviewAsync(project.Id, preview);
                    }
                    catch
                    {
                        // This LocalFirst fallback checks connectivity first, so an offline device
                        // gets NotConnectedException rather than whatever the API call would
                        // throw.
                        if (!ConnectivityService.IsConnected(false))
                        {
                            throw new NotConnectedException();
                        }
                        data = await ProjectApiService.GetProjectPrewiewAsync(project.Id, preview);
                        project.PreviewData = data;
                        await ProjectOfflineService.StoreProjectAsync(project);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (ConnectivityService.IsConnected(false))
                    {
                        data = await ProjectApiService.GetProjectPrewiewAsync(project.Id, preview);
                        project.PreviewData = data;
                        await ProjectOfflineService.StoreProjectAsync(project);
                    }
                    else
                    {
                        data = await ProjectOfflineService.GetProjectPreviewAsync(project.Id, preview);
                    }
                    break;
            }

            return data;
        }


        /// <summary>
        /// Defaults to ServerFirst. Fetched categories are stored, but the store's return value is
        /// discarded, so callers receive the list from the API.
        /// </summary>
        public async Task<List<OtherEntryCategory>> GetOtherEntriesCategoriesAsync(Project project, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            List<OtherEntryCategory> categories = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    categories = await ProjectApiService.GetOtherEntriesCategoriesAsync(project);
                    await ProjectOfflineService.StoreOtherEntriesCategoriesAsync(categories);
                    break;

                case RequiredDataSource.Local:
                    categories = await ProjectOfflineService.GetOtherEntriesCategoriesAsync(project);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        categories = await ProjectOfflineService.GetOtherEntriesCategoriesAsync(project);
                    }
                    catch
                    {
                        categories = await ProjectApiService.GetOtherEntriesCategoriesAsync(project);
                        await ProjectOfflineService.StoreOtherEntriesCategoriesAsync(categories);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (ConnectivityService.IsConnected(false))
                    {
                        categories = await ProjectApiService.GetOtherEntriesCategoriesAsync(project);
                        await ProjectOfflineService.StoreOtherEntriesCategoriesAsync(categories);
                    }
                    else
                    {
                        categories = await ProjectOfflineService.GetOtherEntriesCategoriesAsync(project);
                    }
                    break;
            }

            return categories;
        }

        /// <summary>
        /// Invoices come only from the server; there is no offline read or store step.
        /// </summary>
        public async Task<InvoiceViewModel[]> GetProjectInvoicesAsync(Project project)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                throw new NotConnectedException();
            }

            return await ProjectApiService.GetProjectInvoicesAsync(project.Id);
        }

        /// <summary>
        /// Sends the token for the given invoice of the project. It needs a connection and returns
        /// nothing, so failures surface only as exceptions from the API service.
        /// </summary>
        public async Task SendMobilePaymentAsync(Project project, InvoiceViewModel invoice, string token)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                throw new NotConnectedException();
            }

            await ProjectApiService.PostMobilePaymentAsync(project.Id, invoice.Id, token);
        }
        #endregion Methods
    }
}

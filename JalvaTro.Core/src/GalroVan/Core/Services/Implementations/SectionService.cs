/*
 * Loads a diary's sections from the remote API or the local offline store, choosing the source on
 * each call by a RequiredDataSource value. Connectivity either picks the source or blocks server
 * access. Sections fetched from the server are written to the store, and the value the store
 * returns becomes the result.
 */
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using Plugin.Settings;
using System;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class SectionService : ISectionService, IMyDataService
    {
        #region Constructors

        /// <inheritdoc cref="ISectionService"/>
        public SectionService(
            ISectionApiService sectionApiService,
            ISectionOfflineService sectionOfflineService,
            JalvaTro.Core.ApiService.ConnectivityService connectivityService)
        {
            this.sectionApiService = sectionApiService;
            this.sectionOfflineService = sectionOfflineService;
            this.connectivityService = connectivityService;
        }

        #endregion Constructors

        #region Properties

        private readonly ISectionApiService sectionApiService;
        private readonly ISectionOfflineService sectionOfflineService;
        private JalvaTro.Core.ApiService.ConnectivityService connectivityService;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Defaults to ServerFirst. Server throws NotConnectedException when offline, Local reads
        /// only the store, and ServerFirst quietly falls back to the store when offline. An enum
        /// value that matches no case returns null.
        /// </summary>
        public async Task<DiarySections> GetSectionsListAsync(Diary diary, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            DiarySections sections = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!connectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    sections = await sectionApiService.GetSectionsAsync(diary);
                    // Because sections is replaced with the store's return value, callers see the
                    // object as the offline service saved it.
                    sections = await sectionOfflineService.StoreSectionsAsync(sections);
                    break;

                case RequiredDataSource.Local:
                    sections = await sectionOfflineService.GetSectionsAsync(diary);
                    break;

                case RequiredDataSource.LocalFirst:
                    // Any exception from the store triggers the API fallback, and that result is
                    // stored. Exceptions from the API call or from the store write reach the
                    // caller.
                    try
                    {
                        sections = await sectionOfflineService.GetSectionsAsync(diary);
                    }
                    catch
                    {
                        sections = await sectionApiService.GetSectionsAsync(diary);
                        sections = await sectionOfflineService.StoreSectionsAsync(sections);
                    }
                    break;

                case RequiredDataSource.ServerFirst:

                    if (connectivityService.IsConnected(false))
                    {
                        sections = await sectionApiService.GetSectionsAsync(diary);
                        sections = await sectionOfflineService.StoreSectionsAsync(sections);
                    }
                    else
                    {
                        sections = await sectionOfflineService.GetSectionsAsync(diary);
                    }
                    break;
            }

            return sections;
        }

        #endregion Methods
    }
}

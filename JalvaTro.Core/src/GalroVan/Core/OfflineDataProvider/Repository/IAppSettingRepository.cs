namespace GalroVan.Core.OfflineDataProvider.Repository
{
    /// <summary>
    /// Settings store held by AppSettingOfflineService. Nothing reads through it and nothing
    /// resolves that service, so it declares no members and has no implementation.
    /// </summary>
    public interface IAppSettingRepository
    {
    }
}

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Marker for the offline stores that take part in synchronization. Declares no members.
    /// </summary>
    public interface IBaseSyncOfflineService
    {
    }
}

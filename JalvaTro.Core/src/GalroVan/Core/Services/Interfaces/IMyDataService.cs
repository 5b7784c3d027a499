namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Marker for the combined data services that pick the server or the local store by
    /// RequiredDataSource. Declares no members.
    /// </summary>
    public interface IMyDataService
    {
    }
}

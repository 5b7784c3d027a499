namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Marker for the REST API services (all derive from BaseApiService). Declares no members.
    /// </summary>
    public interface IMyApiService
    {
    }
}

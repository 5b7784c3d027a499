namespace GalroVan.Core.Services.SyncServiceImplementations
{
    /// <summary>
    /// Marker so sync failures can be caught and recognised as one group.
    /// </summary>
    public interface ISyncException
    {
    }
}

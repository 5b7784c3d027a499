namespace JalvaTro.Core.DataProvider
{
    using GalroVan.Data;

    /// <summary>
    /// Offline store for domains, using only the base repository operations.
    /// </summary>
    public interface IDomainRepository : IRepositoryAsync<DomainOfflineModel>
    {
    }
}

namespace JalvaTro.Data
{
    /// <summary>
    /// Informace o identifikátoru objektu
    /// </summary>
    /// <typeparam name="TKey">Typ identifikátoru</typeparam>
    public interface IHaveIdentity<TKey>
    {
        /// <summary>
        /// Identifikátor objektu
        /// </summary>
        TKey Id { get; }
    }
}

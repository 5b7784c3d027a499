namespace JalvaTro.Data.Classes
{
    /// <summary>
    /// Read-only, computed by the implementing type.
    /// </summary>
    public interface IHaveIsAuthor
    {
        /// <summary>
        /// IsAuthor calculated property
        /// </summary>
        bool IsAuthor { get; }
    }
}

namespace JalvaTro.Data
{
    /// <summary>
    /// Provides information about DataSource from which was the object loaded.
    /// </summary>
    public enum DataSource : byte
    {
        /// <summary>
        /// DataSource was server.
        /// </summary>
        Server = 0,

        /// <summary>
        /// DataSource was local storage.
        /// </summary>
        Local = 1
    }
}

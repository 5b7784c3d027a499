namespace JalvaTro.Data
{
    /// <summary>
    /// Required source for data
    /// </summary>
    public enum RequiredDataSource : byte
    {
        /// <summary>
        /// Prefferance server, when can't get data from server, returns local.
        /// </summary>
        ServerFirst = 0,

        /// <summary>
        /// Prefferance local, when can't get local data, returns server.
        /// </summary>
        LocalFirst = 1,

        /// <summary>
        /// Returns server data or null.
        /// </summary>
        Server = 2,

        /// <summary>
        /// Returns local data or null.
        /// </summary>
        Local = 3
    }
}

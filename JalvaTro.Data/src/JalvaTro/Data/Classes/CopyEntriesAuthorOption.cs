namespace JalvaTro.Data.Classes
{
    /// <summary>
    /// Represents an option for select entries for copy based on Author
    /// </summary>
    public enum CopyEntriesAuthorOption
    {
        /// <summary>
        /// All authors
        /// </summary>
        All = 0,

        /// <summary>
        /// Only my entries
        /// </summary>
        MineOnly = 1,

        /// <summary>
        /// Only my company entries
        /// </summary>
        MyCompanyOnly = 2
    }
}

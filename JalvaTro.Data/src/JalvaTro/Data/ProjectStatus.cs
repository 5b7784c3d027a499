namespace JalvaTro.Data
{
    /// <summary>
    /// Project status
    /// </summary>
    public enum ProjectStatus : byte
    {
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Preparation
        /// </summary>
        Preliminary = 1,

        /// <summary>
        /// Realization
        /// </summary>
        Realization = 2,

        /// <summary>
        /// Warranty
        /// </summary>
        Warranty = 3,

        /// <summary>
        /// Finished
        /// </summary>
        Finished = 4
    }
}

namespace JalvaTro.Data
{
    /// <summary>
    /// Specifies location source for selected object.
    /// </summary>
    public enum LocationSource
    {
        /// <summary>
        /// Location was set manualy
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Location was set by staellites
        /// </summary>
        Satellites = 1
    }
}

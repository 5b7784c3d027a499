namespace JalvaTro.Data
{
    /// <summary>
    /// Values start at 1; 0 is not a defined finish mode.
    /// </summary>
    public enum BuildaryActivityFinishMode : byte
    {
        /// <summary>
        /// Activity finished without reroute to finish activity. Entry will be archived.
        /// </summary>
        Archive = 1,

        /// <summary>
        /// Activity finished without reroute to finish activity. Entry will be deleted.
        /// </summary>
        Delete = 2
    }
}

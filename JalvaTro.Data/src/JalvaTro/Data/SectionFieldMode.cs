namespace JalvaTro.Data
{
    /// <summary>
    /// Mode of field in section.
    /// </summary>
    public enum SectionFieldMode : byte
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Field is required.
        /// </summary>
        Required = 1,

        /// <summary>
        /// Hidden
        /// </summary>
        Hidden = 2,

        /// <summary>
        /// Editing is denied
        /// </summary>
        ReadOnly = 3,
    }
}

using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// Type of field value in sections.
    /// </summary>
    public enum SectionFieldType : byte
    {
        /// <summary>
        /// Other type.
        /// </summary>
        Other = 0,

        /// <summary>
        /// Primary value (Description).
        /// </summary>
        PrimaryText = 1,

        /// <summary>
        /// Secondary/Other text.
        /// </summary>
        Text = 2,

        /// <summary>
        /// Number.
        /// </summary>
        Number = 3
    }
}

using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// Type of section.
    /// </summary>
    public enum SectionType : byte
    {
        /// <summary>
        /// Weather section
        /// </summary>
        Weather = 0,

        /// <summary>
        /// Labour section
        /// </summary>
        Labour = 1,

        /// <summary>
        /// Plant section.
        /// </summary>
        Plant = 2,

        /// <summary>
        /// Material section.
        /// </summary>
        Material = 3,

        /// <summary>
        /// Work section.
        /// </summary>
        Work = 4,

        /// <summary>
        /// Another type.
        /// </summary>
        Other = 5
    }
}

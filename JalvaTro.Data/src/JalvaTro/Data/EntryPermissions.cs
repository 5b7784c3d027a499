using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// Permissions for entry
    /// </summary>
    [Flags]
    public enum EntryPermissions : byte
    {
        /// <summary>
        /// ReadOnly
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// CanUpdate
        /// </summary>
        CanUpdate = 1,

        /// <summary>
        /// CanDelete
        /// </summary>
        CanDelete = 2
    }
}

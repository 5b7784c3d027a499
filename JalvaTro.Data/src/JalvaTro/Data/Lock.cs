using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// Type of Lock Entry or DayList.
    /// </summary>
    [Flags]
    public enum Lock : byte
    {
        /// <summary>
        /// Flags enum: values are powers of two and can be combined, e.g. TemporaryLock | UserLock
        /// is 10.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates pernament lock with change
        /// </summary>
        Changing = 1,

        /// <summary>
        /// Indicates temporary lock.
        /// </summary>
        TemporaryLock = 2,

        /// <summary>
        /// Indicates pernament lock without change.
        /// </summary>
        PernamentLock = 4,

        /// <summary>
        /// Highest flag; the combination of all flags is 15, which fits the byte stored offline.
        /// </summary>
        UserLock = 8,
    }

}

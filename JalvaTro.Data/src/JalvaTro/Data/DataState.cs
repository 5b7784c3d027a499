/*
 * Enumerates data states; offline day rows store them as a byte.
 */
using GalroVan.Data.Models;

namespace JalvaTro.Data
{
    public enum DataState : byte
    {
        Refreshing = 0,
        Done = 1,
        Deleted = 2,
        Corrupted = 3
    }

}

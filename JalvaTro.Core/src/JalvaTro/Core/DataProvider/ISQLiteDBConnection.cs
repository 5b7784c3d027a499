/*
 * Exposes one read-only SQLiteAsyncConnection property for consumers that need the database.
 */
using SQLite;

namespace JalvaTro.Core.DataProvider
{
    public interface ISQLiteDBConnection
    {
        SQLiteAsyncConnection Database { get; }
    }
}

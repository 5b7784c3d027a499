/*
 * Declares a holder for a synchronous SQLite connection, with steps to initialise, create, drop
 * and renew tables, and to renew the database.
 */
using GalroVan.Data;
using SQLite;

namespace JalvaTro.Core.DataProvider
{
    public interface IDbContext
    {
        SQLiteConnection Database { get; set; }
        void InitDatabase();
        void RenewTables();
        void DropTables();
        void InitTables();
        SQLiteConnection RenewDatabase();
    }
}

/*
 * Exposes the SQLite async connection of an IDbContextAsync through ISQLiteDBConnection, reading
 * it from the context on every access.
 */
using SQLite;

namespace JalvaTro.Core.DataProvider
{
    public class SQLiteDBConnection: ISQLiteDBConnection
    {
        private IDbContextAsync dbContext;

        public SQLiteDBConnection(IDbContextAsync dbContext)
        {
            this.dbContext = dbContext;
        }
        public SQLiteAsyncConnection Database
        {
            get { return dbContext.Database; }
        }

    }
}

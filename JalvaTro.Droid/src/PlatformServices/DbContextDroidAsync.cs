using System;
using SQLite;
using JalvaTro.Core.DataProvider;
using System.IO;
using System.Threading.Tasks;

namespace JalvaTro.Droid.PlatformServices
{
    /// <summary>
    /// Opens the SQLite database file in the app's local data folder.
    /// </summary>
    public class DbContextDroidAsync : DbContextAsync, IDbContextAsync
    {

        public  DbContextDroidAsync() : base()
        {

        }

        /// <summary>
        /// The file path is LocalApplicationData plus DbName; the same name always opens the same
        /// file.
        /// </summary>
        public override SQLiteAsyncConnection ConnectToDatabase(string DbName = "ElterelDeltaDatabase.db")
        {
            LocalFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
           var dbPath = Path.Combine(LocalFilePath, DbName);
           // Without FullMutex sqlite-net locks the connection itself, so the transactions of calls
           // from different threads run one after another and never interleave. The last argument
           // stores DateTime values as ticks.
           Database = new SQLiteAsyncConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
            return Database;
        }


        public async override Task InitDatabaseAsync()
        {
            await base.InitDatabaseAsync();
        }
    }
}

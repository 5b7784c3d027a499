using System;
using SQLite;
using JalvaTro.Core.DataProvider;
using System.IO;

namespace JalvaTro.Droid.PlatformServices
{
    /// <summary>
    /// Synchronous twin of DbContextDroidAsync: the same database file in the app's local data
    /// folder, opened on the first call that needs it.
    /// </summary>
    public class DbContextDroid : DbContext, IDbContext
    {
        public string DbName { get; set; } = "ElterelDeltaDatabase.db";

        public DbContextDroid() : base()
        {

        }

        /// <summary>
        /// The file path is LocalApplicationData plus DbName, as in DbContextDroidAsync.
        /// </summary>
        public virtual SQLiteConnection ConnectToDatabase(string DbName = "ElterelDeltaDatabase.db")
        {
            LocalFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var dbPath = Path.Combine(LocalFilePath, DbName);
            // The second argument stores DateTime values as ticks.
            Database = new SQLiteConnection(dbPath, true);
            return Database;
        }

        public override void InitDatabase()
        {
            if (Database == null)
                ConnectToDatabase(DbName);
            base.InitDatabase();
        }

        public override SQLiteConnection RenewDatabase()
        {
            if (Database == null)
                ConnectToDatabase(DbName);
            return base.RenewDatabase();
        }
    }
}

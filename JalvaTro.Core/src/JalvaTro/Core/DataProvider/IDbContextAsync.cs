/*
 * Declares the asynchronous SQLite context. It connects by database name, disconnects, and
 * creates, checks, drops or renews tables, and it exposes DbName, UserName and Connected.
 */
using System.Threading.Tasks;
using GalroVan.Data;
using SQLite;

namespace JalvaTro.Core.DataProvider
{
    public interface IDbContextAsync
    {
        SQLiteAsyncConnection Database { get; set; }
        /// <summary>
        /// ConnectToDatabase returns its connection directly rather than as a Task. DbName defaults
        /// to ElterelDeltaDatabase.db.
        /// </summary>
        SQLiteAsyncConnection ConnectToDatabase(string DbName = "ElterelDeltaDatabase.db");
        Task Disconnect();
        /// <summary>
        /// T needs a parameterless constructor, the same constraint that sqlite-net table creation
        /// puts on its type argument.
        /// </summary>
        Task<CreateTableResult> CreateTableAsync<T>() where T : new();
        Task InitDatabaseAsync();
        Task RenewTablesAsync();
        Task DropTablesAsync();
        Task CheckTablesAsync();
        Task<SQLiteAsyncConnection> RenewDatabaseAsync();
        string DbName { get; set; }
        string UserName { get; set; }
        bool Connected { get; }
    }
}

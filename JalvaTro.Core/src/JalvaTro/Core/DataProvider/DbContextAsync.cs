/*
 * Base class for a SQLite-backed local store. A subclass supplies ConnectToDatabase, and the
 * resulting SQLiteAsyncConnection is kept in Database, which every other member works through. The
 * table methods act on fixed lists of offline model types: InitTablesAsync creates them,
 * DropTablesAsync removes them, RenewTablesAsync does both, and CheckTablesAsync checks each one
 * exists and retries creation when it does not. Set and CreateTableAsync give callers generic
 * access to the same connection. Database must be assigned before any table call, since none of
 * these methods check it for null.
 */
namespace JalvaTro.Core.DataProvider
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    
    using GalroVan.Data;
    using GalroVan.Data.Classes;
    using GalroVan.Data.Models;
    
    using JalvaTro.Data;
    using JalvaTro.Data.DbModels;
    
    using Microsoft.AppCenter.Crashes;

    using SQLite;

    public abstract class DbContextAsync : IDbContextAsync
    {
        /// <summary>
        /// Static, so one value is shared by every context instance and subclass.
        /// </summary>
        public static string LocalFilePath;

        public string DbName { get; set; } = "ElterelDeltaDatabase.db";

        /// <summary>
        /// The parameter's default repeats the initial DbName but is fixed at compile time, so
        /// changing DbName does not change what an argument-less call opens.
        /// </summary>
        public abstract SQLiteAsyncConnection ConnectToDatabase(string DbName = "ElterelDeltaDatabase.db");

        public SQLiteAsyncConnection Database { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// True as soon as Database has been assigned; nothing here checks whether the connection
        /// behind it is still open.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.Database != null;
            }
        }

        /// <summary>
        /// Drops each model table one at a time, each finishing before the next starts. LastProject
        /// and LastDiary are left in place, which is why RenewTablesAsync drops them separately.
        /// </summary>
        public virtual async Task DropTablesAsync()
        {
            await Database.DropTableAsync<PartnerHistoryOfflineModel>();
            await Database.DropTableAsync<StructureNodeOfflineModel>();
            await Database.DropTableAsync<DrawingOfflineModel>();
            await Database.DropTableAsync<DrawingTileOfflineModel>();
            await Database.DropTableAsync<DrawingMarkOfflineModel>();
            await Database.DropTableAsync<OtherEntryCategoryOfflineModel>();
            await Database.DropTableAsync<DayOfflineModel>();
            await Database.DropTableAsync<SectionOfflineModel>();
            await Database.DropTableAsync<SectionSettingOfflineModel>();
            await Database.DropTableAsync<SectionFieldOfflineModel>();
            await Database.DropTableAsync<WeatherHeaderOfflineModel>();
            await Database.DropTableAsync<WeatherEntryOfflineModel>();
            await Database.DropTableAsync<LabourHeaderOfflineModel>();
            await Database.DropTableAsync<LabourEntryOfflineModel>();
            await Database.DropTableAsync<PlantHeaderOfflineModel>();
            await Database.DropTableAsync<PlantEntryOfflineModel>();
            await Database.DropTableAsync<MaterialHeaderOfflineModel>();
            await Database.DropTableAsync<MaterialEntryOfflineModel>();
            await Database.DropTableAsync<WorkHeaderOfflineModel>();
            await Database.DropTableAsync<WorkEntryOfflineModel>();
            await Database.DropTableAsync<OtherHeaderOfflineModel>();
            await Database.DropTableAsync<OtherEntryOfflineModel>();
            await Database.DropTableAsync<ProjectMember>();
            await Database.DropTableAsync<AuthorizedPersonOfflineModel>();
            await Database.DropTableAsync<EntryAttachmentOfflineModel>();
            await Database.DropTableAsync<DiaryDocumentOfflineModel>();
            await Database.DropTableAsync<DomainOfflineModel>();
            await Database.DropTableAsync<DiaryOfflineModel>();
            await Database.DropTableAsync<ProjectOfflineModel>();
            await Database.DropTableAsync<DiaryUser>();
        }

        /// <summary>
        /// Creates every table the app uses, including the LastProject and LastDiary bookkeeping
        /// tables. sqlite-net's CreateTable leaves an existing table in place and adds any missing
        /// columns, so this can also run against an existing database.
        /// </summary>
        public async Task InitTablesAsync()
        {
            await Database.CreateTableAsync<DomainOfflineModel>();
            await Database.CreateTableAsync<ProjectOfflineModel>();
            await Database.CreateTableAsync<ProjectMember>();
            await Database.CreateTableAsync<AuthorizedPersonOfflineModel>();
            await Database.CreateTableAsync<DiaryOfflineModel>();
            await Database.CreateTableAsync<DayOfflineModel>();
            await Database.CreateTableAsync<SectionOfflineModel>();
            await Database.CreateTableAsync<SectionSettingOfflineModel>();
            await Database.CreateTableAsync<SectionFieldOfflineModel>();
            await Database.CreateTableAsync<WeatherHeaderOfflineModel>();
            await Database.CreateTableAsync<WeatherEntryOfflineModel>();
            await Database.CreateTableAsync<LabourHeaderOfflineModel>();
            await Database.CreateTableAsync<LabourEntryOfflineModel>();
            await Database.CreateTableAsync<PlantHeaderOfflineModel>();
            await Database.CreateTableAsync<PlantEntryOfflineModel>();
            await Database.CreateTableAsync<MaterialHeaderOfflineModel>();
            await Database.CreateTableAsync<MaterialEntryOfflineModel>();
            await Database.CreateTableAsync<WorkHeaderOfflineModel>();
            await Database.CreateTableAsync<WorkEntryOfflineModel>();
            await Database.CreateTableAsync<OtherHeaderOfflineModel>();
            await Database.CreateTableAsync<OtherEntryOfflineModel>();
            await Database.CreateTableAsync<OtherEntryCategoryOfflineModel>();
            await Database.CreateTableAsync<PartnerHistoryOfflineModel>();
            await Database.CreateTableAsync<StructureNodeOfflineModel>();
            await Database.CreateTableAsync<DrawingOfflineModel>();
            await Database.CreateTableAsync<DrawingTileOfflineModel>();
            await Database.CreateTableAsync<DrawingMarkOfflineModel>();
            await Database.CreateTableAsync<LastProject>();
            await Database.CreateTableAsync<LastDiary>();
            await Database.CreateTableAsync<DiaryUser>();
            await Database.CreateTableAsync<DiaryDocumentOfflineModel>();
        }

        /// <summary>
        /// Full reset: the two bookkeeping tables that DropTablesAsync skips are dropped first,
        /// then every model table, then everything is recreated empty.
        /// </summary>
        public async Task RenewTablesAsync()
        {
            await Database.DropTableAsync<LastDiary>();
            await Database.DropTableAsync<LastProject>();
            await DropTablesAsync();
            await InitTablesAsync();
        }

        /// <summary>
        /// Pass-through so callers can create a table for a type outside the fixed lists.
        /// </summary>
        public async Task<CreateTableResult> CreateTableAsync<T>()
            where T : new()
        {
            return await Database.CreateTableAsync<T>();
        }

        /// <summary>
        /// Returns a lazy query; nothing runs against the database until a terminal call such as
        /// ToListAsync is awaited.
        /// </summary>
        public AsyncTableQuery<T> Set<T>()
            where T : new()
        {
            return Database.Table<T>();
        }

        public bool TableExists<T>()
            where T : new()
        {
            return Database.GetTableInfoAsync(typeof(T).Name).GetAwaiter().GetResult().Count > 0;
        }

        /// <summary>
        /// Virtual so a subclass can add setup steps; the base version only creates the tables.
        /// </summary>
        public virtual async Task InitDatabaseAsync()
        {
            await InitTablesAsync();
        }

        /// <summary>
        /// Turns on write-ahead logging, then checks the schema table by table through
        /// CheckTableAsync. Unlike InitTablesAsync this also covers EntryAttachmentOfflineModel.
        /// CheckInsertTablesAsync runs right after that table is ensured, so its write test has a
        /// table to act on.
        /// </summary>
        public async Task CheckTablesAsync()
        {
            await Database.EnableWriteAheadLoggingAsync().ConfigureAwait(false);

            await CheckTableAsync<DomainOfflineModel>();
            await CheckTableAsync<ProjectOfflineModel>();
            await CheckTableAsync<ProjectMember>();
            await CheckTableAsync<EntryAttachmentOfflineModel>();
            await CheckInsertTablesAsync();
            await CheckTableAsync<AuthorizedPersonOfflineModel>();
            await CheckTableAsync<DiaryOfflineModel>();
            await CheckTableAsync<DayOfflineModel>();
            await CheckTableAsync<SectionOfflineModel>();
            await CheckTableAsync<SectionSettingOfflineModel>();
            await CheckTableAsync<SectionFieldOfflineModel>();
            await CheckTableAsync<WeatherHeaderOfflineModel>();
            await CheckTableAsync<WeatherEntryOfflineModel>();
            await CheckTableAsync<LabourHeaderOfflineModel>();
            await CheckTableAsync<LabourEntryOfflineModel>();
            await CheckTableAsync<PlantHeaderOfflineModel>();
            await CheckTableAsync<PlantEntryOfflineModel>();
            await CheckTableAsync<MaterialHeaderOfflineModel>();
            await CheckTableAsync<MaterialEntryOfflineModel>();
            await CheckTableAsync<WorkHeaderOfflineModel>();
            await CheckTableAsync<WorkEntryOfflineModel>();
            await CheckTableAsync<OtherHeaderOfflineModel>();
            await CheckTableAsync<OtherEntryOfflineModel>();
            await CheckTableAsync<OtherEntryCategoryOfflineModel>();
            await CheckTableAsync<PartnerHistoryOfflineModel>();
            await CheckTableAsync<DiaryDocumentOfflineModel>();

            await CheckTableAsync<DrawingOfflineModel>();
            await CheckTableAsync<DrawingTileOfflineModel>();
            await CheckTableAsync<DrawingMarkOfflineModel>();
            await CheckTableAsync<StructureNodeOfflineModel>();

            // These three are created directly, without the existence check and retry.
            await Database.CreateTableAsync<LastProject>();
            await Database.CreateTableAsync<LastDiary>();
            await Database.CreateTableAsync<DiaryUser>();
        }


        /// <summary>
        /// Exercises a write on the attachment table by inserting a row with a fixed negative id
        /// and deleting it again. Each step has its own try, so a failed insert still lets the
        /// delete run. Exceptions are reported to App Center Crashes and not rethrown, so
        /// CheckTablesAsync carries on either way.
        /// </summary>
        async Task CheckInsertTablesAsync()
        {
            try
            {
                await Database.InsertAsync(new EntryAttachmentOfflineModel { Id = -381979 });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            try
            {
                await Database.DeleteAsync<EntryAttachmentOfflineModel>(-381979); // dummy delete
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        async Task<SQLiteAsyncConnection> CheckTableAsync<T>()
        {
            if (!Database.TableMappings.Any(x => x.MappedType == typeof(T)))
            {
                await Database.CreateTablesAsync(CreateFlags.None, typeof(T)).ConfigureAwait(false);
            }

            int count = (await Database.GetTableInfoAsync(typeof(T).Name)).Count;
            // Up to two more attempts follow, each after a 2000 ms wait. A table that never
            // appears therefore costs about 4 seconds, plus three create calls if T was unmapped
            // at the start. The final count is not acted on; the connection is returned either
            // way.
            if (count == 0)
            {
                await Task.Delay(2000);
                await Database.CreateTablesAsync(CreateFlags.None, typeof(T)).ConfigureAwait(false);
                count = (await Database.GetTableInfoAsync(typeof(T).Name)).Count;
                if (count == 0)
                {
                    await Task.Delay(2000);
                    await Database.CreateTablesAsync(CreateFlags.None, typeof(T)).ConfigureAwait(false);
                    count = (await Database.GetTableInfoAsync(typeof(T).Name)).Count;
                }
            }

            return Database;
        }

        /// <summary>
        /// Only drops the tables; nothing is recreated here, so InitTablesAsync or CheckTablesAsync
        /// has to run before model tables are used through the returned connection.
        /// </summary>
        public virtual async Task<SQLiteAsyncConnection> RenewDatabaseAsync()
        {
            await DropTablesAsync();
            return Database;
        }

        /// <summary>
        /// Marks every row of the listed entry and header tables as EditState.Deleted, passing the
        /// enum as a bound parameter.
        /// </summary>
        async void TestDb()
        {
            await Database.ExecuteAsync("update LabourEntryOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update PlantEntryOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update MaterialEntryOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update WorkEntryOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update OtherEntryOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update WeatherHeaderOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update LabourHeaderOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update PlantHeaderOfflineModel set editstate=?", EditState.Deleted);
            await Database.ExecuteAsync("update MaterialHeaderOfflineModel set editstate=?", EditState.Deleted);
        }

        /// <summary>
        /// Closes the connection, but Database keeps its reference, so Connected still reads true
        /// afterwards.
        /// </summary>
        public async Task Disconnect()
        {
            await Database.CloseAsync();
            DbName = null;
            UserName = null;
        }
    }
}

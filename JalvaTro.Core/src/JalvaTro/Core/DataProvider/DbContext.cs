/*
 * Creates and drops the SQLite tables that hold the offline data models, using the sqlite-net
 * connection in Database. That connection has to be assigned before any method runs, because every
 * method uses it directly. InitDatabase and RenewTables only run InitTables, and RenewDatabase
 * only drops tables. A full reset is therefore RenewDatabase followed by one of the create
 * methods.
 */
using SQLite;
using GalroVan.Data;
using JalvaTro.Data;
using JalvaTro.Data.DbModels;

namespace JalvaTro.Core.DataProvider
{
    public class DbContext : IDbContext
    {
        public static string LocalFilePath;

        public SQLiteConnection Database { get; set; }

        /// <summary>
        /// sqlite-net issues DROP TABLE IF EXISTS, so a table that was never created is skipped
        /// rather than raising. DiaryDocumentOfflineModel is not in this list, so its table and
        /// rows survive a drop.
        /// </summary>
        public virtual void DropTables()
        {
            Database.DropTable<EntryAttachmentOfflineModel>();
            Database.DropTable<PartnerHistoryOfflineModel>();
            Database.DropTable<ProjectOfflineModel>();
            Database.DropTable<ProjectMember>();
            Database.DropTable<AuthorizedPersonOfflineModel>();
            Database.DropTable<DiaryOfflineModel>();
            Database.DropTable<DayOfflineModel>();
            Database.DropTable<SectionOfflineModel>();
            Database.DropTable<SectionSettingOfflineModel>();
            Database.DropTable<SectionFieldOfflineModel>();
            Database.DropTable<WeatherHeaderOfflineModel>();
            Database.DropTable<WeatherEntryOfflineModel>();
            Database.DropTable<LabourHeaderOfflineModel>();
            Database.DropTable<LabourEntryOfflineModel>();
            Database.DropTable<PlantHeaderOfflineModel>();
            Database.DropTable<PlantEntryOfflineModel>();
            Database.DropTable<MaterialHeaderOfflineModel>();
            Database.DropTable<MaterialEntryOfflineModel>();
            Database.DropTable<WorkHeaderOfflineModel>();
            Database.DropTable<WorkEntryOfflineModel>();
            Database.DropTable<OtherHeaderOfflineModel>();
            Database.DropTable<OtherEntryOfflineModel>();
            Database.DropTable<OtherEntryCategoryOfflineModel>();
            Database.DropTable<LastProject>();
            Database.DropTable<LastDiary>();
            Database.DropTable<DiaryUser>();
        }

        /// <summary>
        /// sqlite-net CreateTable creates a missing table and adds any columns a model has gained,
        /// keeping existing rows. Repeated calls therefore do not clear data.
        /// </summary>
        public void InitTables()
        {
            Database.CreateTable<ProjectOfflineModel>();
            Database.CreateTable<ProjectMember>();
            Database.CreateTable<AuthorizedPersonOfflineModel>();
            Database.CreateTable<DiaryOfflineModel>();
            Database.CreateTable<DayOfflineModel>();
            Database.CreateTable<SectionOfflineModel>();
            Database.CreateTable<SectionSettingOfflineModel>();
            Database.CreateTable<SectionFieldOfflineModel>();
            Database.CreateTable<WeatherHeaderOfflineModel>();
            Database.CreateTable<WeatherEntryOfflineModel>();
            Database.CreateTable<LabourHeaderOfflineModel>();
            Database.CreateTable<LabourEntryOfflineModel>();
            Database.CreateTable<PlantHeaderOfflineModel>();
            Database.CreateTable<PlantEntryOfflineModel>();
            Database.CreateTable<MaterialHeaderOfflineModel>();
            Database.CreateTable<MaterialEntryOfflineModel>();
            Database.CreateTable<WorkHeaderOfflineModel>();
            Database.CreateTable<WorkEntryOfflineModel>();
            Database.CreateTable<OtherHeaderOfflineModel>();
            Database.CreateTable<OtherEntryOfflineModel>();
            Database.CreateTable<OtherEntryCategoryOfflineModel>();
            Database.CreateTable<PartnerHistoryOfflineModel>();
            Database.CreateTable<EntryAttachmentOfflineModel>();
            Database.CreateTable<DiaryDocumentOfflineModel>();
            Database.CreateTable<LastProject>();
            Database.CreateTable<LastDiary>();
            Database.CreateTable<DiaryUser>();
        }

        public void RenewTables()
        {
            InitTables();
        }


        /// <summary>
        /// Virtual so a subclass can add setup; the base version only creates tables.
        /// </summary>
        public virtual void InitDatabase()
        {
            InitTables();
        }

        /// <summary>
        /// Returns the same connection after dropping the tables. Nothing is recreated here, so
        /// callers run InitTables or RenewTables before reading or writing.
        /// </summary>
        public virtual SQLiteConnection RenewDatabase()
        {
            DropTables();
            return Database;
        }
    }
}

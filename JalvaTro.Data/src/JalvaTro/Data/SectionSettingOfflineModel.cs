/*
 * Offline key and value setting, tied by foreign key to SectionOfflineModel.
 */
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class SectionSettingOfflineModel
    {
        /// <summary>
        /// With AutoIncrement, SQLite assigns the Id when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [ForeignKey(typeof(SectionOfflineModel))]
        public int SectionId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

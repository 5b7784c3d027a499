/*
 * Offline form of a section field, tied by foreign key to SectionOfflineModel.
 */
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class SectionFieldOfflineModel
    {
        /// <summary>
        /// Marked PrimaryKey without AutoIncrement, so the Id has to be supplied before insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        [ForeignKey(typeof(SectionOfflineModel))]
        public int SectionId { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public SectionFieldMode Mode { get; set; }
        public byte Order { get; set; }
        public int? MaxLength { get; set; }
    }
}

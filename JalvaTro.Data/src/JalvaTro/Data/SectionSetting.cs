/*
 * Key and value setting for a section, with the section reference held outside the table.
 */
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class SectionSetting : BaseModel
    {
        [ForeignKey(typeof(Project))]
        public int SectionId { get; set; }
        /// <summary>
        /// Ignore keeps the section reference out of the table.
        /// </summary>
        [Ignore]
        public Section Section { get; set; }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}

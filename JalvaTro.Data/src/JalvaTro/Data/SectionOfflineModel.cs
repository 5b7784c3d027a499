/*
 * Offline form of a section, linked to DiaryOfflineModel, with cascading lists of offline fields
 * and settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class SectionOfflineModel : BaseOfflineModel
    {
        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// The section type is kept as a raw byte rather than the SectionType used by Section.
        /// </summary>
        public byte Type { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; } = "";
        public byte Order { get; set; }
        public bool CanMakeData { get; set; }
        /// <summary>
        /// Fields and settings are inserted, read and deleted together with the section by
        /// recursive operations.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SectionFieldOfflineModel> Fields { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SectionSettingOfflineModel> Settings { get; set; }
    }
}

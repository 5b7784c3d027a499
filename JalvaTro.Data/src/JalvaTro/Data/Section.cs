/*
 * Defines diary sections and their fields. DiarySections is a list of sections that also carries
 * its diary and permission flags. Each Section cascades its fields and settings through
 * SQLiteNetExtensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Newtonsoft.Json;

namespace JalvaTro.Data
{
    /// <summary>
    /// Inherits List&lt;Section&gt;, so the sections themselves are the list items and the extra
    /// properties sit beside them.
    /// </summary>
    public class DiarySections : List<Section>
    {
        public Diary Diary { get; set; }
        public bool CanMakeRegularEntry { get; set; }
        public bool CanMakeOtherEntry { get; set; }
        public bool CanAdministrate { get; set; }
    }

    public class Section : BaseModel
    {
        /// <summary>
        /// Kept out of both the table and JSON, because this back-reference would otherwise form a
        /// cycle with Diary.Sections.
        /// </summary>
        [Ignore, JsonIgnore]
        public Diary Diary { get; set; }
        public int DiaryId { get; set; }
        public SectionType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string ShortName { get; set; } = "";
        public byte Order { get; set; }
        public bool CanMakeData { get; set; }
        /// <summary>
        /// CascadeOperation.All makes recursive operations also include the fields and settings.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SectionField> Fields { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SectionSetting> Settings { get; set; }
    }

    public class SectionField : BaseModel
    {
        public int SectionId { get; set; }
        public Section Section { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public SectionFieldMode Mode { get; set; }
        public byte Order { get; set; }
        public byte Size { get; set; }
        public int? MaxLength { get; set; }
        public SectionFieldType SectionType { get; set; }
    }
}

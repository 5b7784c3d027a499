/*
 * Header grouping the work entries of a section on one day, with a description and a date.
 */
using System;
using GalroVan.Data;
using GalroVan.Data.Models;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalvaTro.Data
{
    public class WorkHeader : BaseModel
    {
        // Include relational data
        // https://github.com/praeclarum/sqlite-net/wiki/RelationshipData
        public int DayId { get; set; }
        /// <summary>
        /// Declared as a foreign key to Section; the Section object itself is neither stored nor
        /// serialised.
        /// </summary>
        [ForeignKey(typeof(Section))]
        public int SectionId { get; set; }
        /// <summary>
        /// Ignore and JsonIgnore keep the section reference out of both the table and JSON.
        /// </summary>
        [Ignore, JsonIgnore]
        public Section Section { get; set; }

        public string Description { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// An ObservableCollection, so UI bindings are notified when entries are added or removed;
        /// these entries cascade with the header.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public ObservableCollection<WorkEntry> WorkEntries { get; set; }
    }
}

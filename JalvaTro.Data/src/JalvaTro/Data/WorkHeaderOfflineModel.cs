/*
 * Offline form of the work header, linked to SectionOfflineModel and holding a cascading plain
 * list of offline work entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalroVan.Data;
using GalroVan.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class WorkHeaderOfflineModel : BaseModel
    {
        // Include relational data
        // https://github.com/praeclarum/sqlite-net/wiki/RelationshipData
        public int DayId { get; set; }
        /// <summary>
        /// Declared as a foreign key to SectionOfflineModel, while the ignored Section property
        /// below is typed as Section.
        /// </summary>
        [ForeignKey(typeof(SectionOfflineModel))]
        public int SectionId { get; set; }
        /// <summary>
        /// Ignore keeps this section reference out of the offline table.
        /// </summary>
        [Ignore]
        public Section Section { get; set; }

        public string Description { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// A plain List rather than the ObservableCollection used by WorkHeader; these entries
        /// cascade with the header.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<WorkEntryOfflineModel> WorkEntries { get; set; }
    }
}

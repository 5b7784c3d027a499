/*
 * SQLite row for a structure node, with ProjectId as a foreign key to ProjectOfflineModel.
 * Drawings is marked [Ignore], so it is not stored with the row and is null after a plain load.
 */
using GalroVan.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class StructureNodeOfflineModel : BaseOfflineModel
    {
        [ForeignKey(typeof(ProjectOfflineModel))]
        public Int32 ProjectId { get; set; }
        public Int32? ParentId { get; set; }
        public String Name { get; set; }
        public String FullName { get; set; }
        public Boolean? Invalidated { get; set; }

        [Ignore]
        public IList<DrawingOfflineModel> Drawings { get; set; }
        public int DrawingsCount{ get; set; }
    }
}

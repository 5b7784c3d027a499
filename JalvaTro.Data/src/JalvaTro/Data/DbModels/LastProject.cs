/*
 * Stores when a project was last used, on top of BaseModel.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data.DbModels
{
    public class LastProject : GalroVan.Data.BaseModel
    {
        public DateTime LastUse { get; set; }
    }
}

/*
 * In-memory project structure node with its parent id, names and drawings. ToString and the
 * read-only Text property both return FullName, so both follow any change to it and return null
 * while it is null.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data.Models;

namespace GalroVan.Data
{
    public class StructureNode : BaseModel
    {
        public Int32? ProjectId { get; set; }
        public Int32? ParentId { get; set; }
        public String Name { get; set; }
        public String FullName { get; set; }
        public Boolean? Invalidated { get; set; }
        public IList<Drawing> Drawings { get; set; }
        public Int32 DrawingsCount { get; set; }
        public override string ToString()
        {
            return FullName;
        }

        public string Text
        {
            get
            {
                return FullName;
            }
        }
    }
}

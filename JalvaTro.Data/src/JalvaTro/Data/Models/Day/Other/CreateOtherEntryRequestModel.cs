/*
 * Fields for creating an other entry. The nullable ids link it to a category, to a referenced,
 * pattern or copied entry, to a drawing and to a structure node, and any of them may be left null.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Other
{
    public class CreateOtherEntryRequestModel
    {
        public string Specification { get; set; }

        public string Description { get; set; }
        public string Contractor { get; set; }
        public int? CategoryId { get; set; }
        public int? ReferencedOtherEntryId { get; set; }
        public int? PatternOtherEntryId { get; set; }
        public int? CopiedEntryId { get; set; }
        public EntryLocation Location { get; set; }

        public int? DrawingId { get; set; }
        public IList<Mark> Marks { get; set; }
        public int? StructureNodeId { get; set; }
    }
}

/*
 * Fields for creating a work entry: text, contractor, quantity and unit, an optional copied-entry
 * id, a location, and nullable links to a drawing, cost estimate item and structure node, plus
 * marks.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.Work
{
	public class CreateWorkEntryRequestModel
	{
        public string Description { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public string Unit { get; set; }
        public int? CopiedEntryId { get; set; }
        public EntryLocation Location { get; set; }
    
        public int? DrawingId { get; set; }
        public int? CostEstimateItemId { get; set; }
        public string CostEstimateItemName { get; set; }
        public int? StructureNodeId { get; set; }
        public IList<Mark> Marks { get; set; }
    }
}

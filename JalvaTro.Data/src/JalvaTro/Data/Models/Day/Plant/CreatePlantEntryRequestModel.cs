/*
 * Fields for creating a plant entry; Quantity and Hours are nullable and may be left null.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
    public class CreatePlantEntryRequestModel
    {
        public string Name { get; set; }
        public string Crew { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public double? Hours { get; set; }
    }
}

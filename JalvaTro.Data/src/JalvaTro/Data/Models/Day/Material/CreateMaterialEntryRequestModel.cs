/*
 * Fields for creating a material entry; Quantity may be null, while Unit and DeliveryNumber are
 * free text.
 */
namespace JalvaTro.Data.Models.Day.Material
{
    public class CreateMaterialEntryRequestModel
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public string Unit { get; set; }
        public string DeliveryNumber { get; set; }
    }
}

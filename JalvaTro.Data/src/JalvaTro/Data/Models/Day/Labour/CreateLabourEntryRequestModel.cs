/*
 * Fields for creating a labour entry; Quantity and Hours are nullable, so either may be left null.
 */
using Newtonsoft.Json;

namespace JalvaTro.Data.Models.Day.Labour
{
    public class CreateLabourEntryRequestModel
    {
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Contractor { get; set; }
        public double? Quantity { get; set; }
        public double? Hours { get; set; }
    }
}

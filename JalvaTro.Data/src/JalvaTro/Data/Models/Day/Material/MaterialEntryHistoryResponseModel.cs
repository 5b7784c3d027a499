/*
 * Response form of a material history item: name, owner, contractor and unit.
 */
namespace JalvaTro.Data.Models.Day.Material
{
	public class MaterialEntryHistoryResponseModel
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string Contractor { get; set; }
        public string Unit { get; set; }
    }
}

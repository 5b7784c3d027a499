/*
 * Response and history shapes for material entries: lists of owners and units, plus one record
 * pairing a name with its owner, contractor and unit.
 */
namespace JalvaTro.Data.Models.Day
{
    public class GetMaterialEntryOwnersResponse
    {
        public string[] Owners { get; set; }
    }

    public class GetMaterialEntryUnitsResponse
    {
        public string[] Units { get; set; }
    }

    public class MaterialEntryHistoryModel
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public string Contractor { get; set; }
        public string Unit { get; set; }
    }
}

/*
 * In-memory cost estimate item and its server lookup counterpart, which carry the same fields.
 * CostEstimateMapper copies each lookup model into an item.
 */
namespace JalvaTro.Data
{
    public class CostEstimateItem
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public int Level { get; set; }
        public CostEstimateItemTypes.RecordType RecordType { get; set; }
        public decimal? Order { get; set; }
        public string ItemType { get; set; }
        public int? Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// Returns Name unchanged, so a null Name yields null here, unlike the offline model, which
        /// returns an empty string.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    public class CostEstimateItemLookupResponseModel
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public int Level { get; set; }
        public CostEstimateItemTypes.RecordType RecordType { get; set; }
        public decimal? Order { get; set; }
        public string ItemType { get; set; }
        public int? Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
    }
}

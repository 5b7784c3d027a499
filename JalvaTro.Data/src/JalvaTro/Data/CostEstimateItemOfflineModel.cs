/*
 * SQLite row for a cost estimate item. Its primary key is the Id it already carries, not an
 * auto-incremented one, and DiaryId links it to a diary.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class CostEstimateItemOfflineModel
    {
        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }

        [PrimaryKey]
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

        public override string ToString()
        {
            // A null Name gives an empty string.
            return (this.Name ?? string.Empty).ToString();
        }
    }
}

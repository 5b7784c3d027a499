/*
 * PartnerHistoryOfflineModel stores one partner name per row in SQLite with an auto-incremented
 * key, linked to a diary through DiaryId. PartnerHistoryResponseModel holds one name.
 */
using JalvaTro.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GalroVan.Data
{
    public class PartnerHistoryOfflineModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The SQLiteNetExtensions attribute ties this column to DiaryOfflineModel for relationship
        /// loading.
        /// </summary>
        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }

        public string Partner { get; set; }
    }

    public class PartnerHistoryResponseModel
    {
        public string Partner { get; set; }
    }
}

/*
 * Stores one diary day as a SQLite row, keyed by a string Id and linked to DiaryOfflineModel
 * through DiaryId. DayMapper writes it from a Day and reads it back. Lock and DataState hold enum
 * values as bytes.
 */
using System;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Day;

namespace JalvaTro.Data.DbModels
{
    public class DayOfflineModel
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string PublicNote { get; set; }

        public string PrivateNote { get; set; }

        public byte DataState { get; set; }

        /// <summary>
        /// Starts at DateTime.MinValue, earlier than any real timestamp, until something assigns
        /// it.
        /// </summary>
        public DateTime LastFullRefresh { get; set; } = DateTime.MinValue;

        public EditState EditState { get; set; }

        public DateTime? LastSyncDateTime { get; set; }

        public byte Lock { get; set; }

        public DateTime Date { get; set; }

        public bool NonWorkingDay { get; set; }

        public bool HasAnyData { get; set; }

        public DateTime? TemporaryLockSince { get; set; }

        public string TemporaryLockedByUser { get; set; }

        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }
    }

}

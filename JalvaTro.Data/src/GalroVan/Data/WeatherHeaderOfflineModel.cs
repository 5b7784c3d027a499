/*
 * Offline SQLite row for one section's weather header on a day. Its WeatherEntries cascade through
 * every SQLiteNetExtensions operation.
 */
using JalvaTro.Data;
using JalvaTro.Data.Models;
using JalvaTro.Data.Classes;
using System;
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace GalroVan.Data
{
    public class WeatherHeaderOfflineModel : BaseOfflineSyncModel, IHaveIsAuthor
    {
        public int DayId { get; set; }

        [ForeignKey(typeof(Section))]
        public int SectionId { get; set; }

        public string Description { get; set; }

        public DateTime Date { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<WeatherEntryOfflineModel> WeatherEntries { get; set; }

        /// <summary>
        /// New rows count as authored by the current user unless it is set otherwise.
        /// </summary>
        public bool IsAuthor { get; set; } = true;
    }
}

using System;
using GalroVan.Data.Classes;

namespace JalvaTro.Data.Models.Day
{
    /// <summary>
    /// One diary day with its lock state, data flags, signatures and notes.
    /// </summary>
    public class DayResponseModel
    {
        public int DiaryId { get; set; }
        public DateTime Date { get; set; }
        public bool NonWorkingDay { get; set; }
        public LockInfo LockInfo { get; set; }
        /// <summary>
        /// Kept as the raw string the server sends.
        /// </summary>
        public string UpdatedAt { get; set; }
        /// <summary>
        /// Holds a boolean value indicating if the current day has any data (entries) of any section.
        /// </summary>
        public bool HasAnyData { get; set; }
        /// <summary>
        /// Holds, for each of the diary sections defined within the current diary of the day, whether the current day has at least one entry of that section.
        /// </summary>
        public DaySectionDataInfoResponseModel[] SectionsHasAnyData { get; set; }
        /// <summary>
        /// Daily report signatures.
        /// </summary>
        public SignatureResponseModel[] DailyReportSignatures { get; set; }
        /// <summary>
        /// Day public note
        /// </summary>
        public string PublicNote { get; set; }
        /// <summary>
        /// Day private note
        /// </summary>
        public string PrivateNote { get; set; }
    }
}

/*
 * Describes a diary user. Only the account id, names, email and phone are stored as columns; the
 * computed full name and every related list are marked Ignore and live only in memory.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using SQLite;

namespace JalvaTro.Data
{
    public class DiaryUser : BaseModel
    {
        public Guid AccountId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// sqlite-net Ignore keeps this property out of the table mapping, so it is never written
        /// or read as a column.
        /// </summary>
        [Ignore]
        public string FullName => string.Join(" ", LastName, FirstName);
        /// <summary>
        /// This and the following lists are all Ignore, so filling them has no effect on what is
        /// saved for the user.
        /// </summary>
        [Ignore]
        public List<Domain> Domains { get; set; }
        [Ignore]
        public List<Project> Projects { get; set; }
        [Ignore]
        public List<DiaryOfflineModel> Diaries { get; set; }
        [Ignore]
        public List<WeatherHeader> WeatherHeaders { get; set; }
        [Ignore]
        public List<LabourEntry> LabourEntries { get; set; }
        [Ignore]
        public List<MaterialEntry> MaterialEntries { get; set; }
        [Ignore]
        public List<PlantEntry> PlantEntries { get; set; }
        [Ignore]
        public List<WorkEntry> WorkEntries { get; set; }
        [Ignore]
        public List<OtherEntry> OtherEntries { get; set; }
        [Ignore]
        public List<EntryAttachment> EntryAttachments { get; set; }
    }
}

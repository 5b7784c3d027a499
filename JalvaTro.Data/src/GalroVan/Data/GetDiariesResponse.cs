/*
 * Holds the diary list response and the single-diary shape used inside it and in GetDiaryResponse.
 * DiaryResponseModel has no JsonProperty attributes, so Newtonsoft.Json matches its properties to
 * JSON keys by name, ignoring case. Its dates are partly DateTime and partly raw strings that
 * DiaryMapper parses later.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalroVan.Data
{
    public class DiaryResponseModel
    {
        public int ProjectId { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }
        
        public string ShortName { get; set; } 
        
        public string SubprojectNumber { get; set; }

        public string SubprojectName { get; set; }

        public string SubprojectShortName { get; set; }
        
        /// <summary>
        /// Int code that DiaryMapper casts to the DiaryType enum.
        /// </summary>
        public int DiaryType { get; set; }

        public string DiaryTypeName { get; set; }

        public System.DateTime CreatedAt { get; set; }

		public int SignatureCount { get; set; }

        /// <summary>
        /// EnableConVision, TemporaryLockInterval, FirstEntryDay and LastEntryDay are not read by
        /// DiaryMapper, so they never reach Diary.
        /// </summary>
        public bool EnableConVision { get; set; }
        
        public bool ConVision { get; set; }

		public int TemporaryLockInterval { get; set; }

        public string ResponsibleForDiaryCompanyName { get; set; }

        public int ResponsibleForDiaryCompanyId { get; set; }

        public int ConstructionPermitionType { get; set; }

        /// <summary>
        /// Kept as text; DiaryMapper.ParseDate turns it into a nullable DateTime, giving null when
        /// the text cannot be parsed.
        /// </summary>
        public string IssueDate { get; set; }

        public string ReferenceNumber { get; set; }

        public string LegalForceDate { get; set; }

        public string IssuedBy { get; set; }

        public System.DateTime DiaryStartDay { get; set; }

        public string DiaryEndDay { get; set; }

        public string FirstEntryDay { get; set; }

        public string LastEntryDay { get; set; }

        public string WorkingHours { get; set; }

        public double HoursDaily { get; set; }

        public int? ConVisionSiteId { get; set; }

        public string[] ConVisionContractor { get; set; }

        public bool RequireOtherEntriesLocked { get; set; }
        
        public int? ParentDiaryId { get; set; }
        
        /// <summary>
        /// Non-nullable: a missing key deserializes as 0.
        /// </summary>
        public int EntryPermissions { get; set; }
    }

    public class GetDiariesResponse
    {
        [JsonProperty(PropertyName = "items")]
        public IList<DiaryResponseModel> Items { get; set; }

        /// <summary>
        /// Nullable, unlike CanCreate, which becomes false when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "totalCount")]
        public int? TotalCount { get; set; }

        [JsonProperty(PropertyName = "canCreate")]
        public bool CanCreate { get; set; }
    }
}

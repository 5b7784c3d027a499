/*
 * Shape of one project in the server's JSON, deserialized by Json.NET through the JsonProperty
 * names. ProjectMapper copies it into a Project, parsing the date strings and casting the numeric
 * billing and finish-mode codes to enums.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class ProjectResponseModel
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "shortName")]
        public string ShortName { get; set; }

        [JsonProperty(PropertyName = "employerProjectNumber")]
        public string EmployerProjectNumber { get; set; }

        [JsonProperty(PropertyName = "contractorProjectNumber")]
        public string ContractorProjectNumber { get; set; }

        [JsonProperty(PropertyName = "employerCompanyName")]
        public string EmployerCompanyName { get; set; }

        [JsonProperty(PropertyName = "contractorCompanyName")]
        public string ContractorCompanyName { get; set; }

        [JsonProperty(PropertyName = "latitude")]
        public double? Latitude { get; set; }

        [JsonProperty(PropertyName = "longitude")]
        public double? Longitude { get; set; }

        [JsonProperty(PropertyName = "timeZone")]
        public string TimeZone { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        /// <summary>
        /// Sent as text. ProjectMapper parses it with DateTime.TryParse and turns anything
        /// unparseable into null.
        /// </summary>
        [JsonProperty(PropertyName = "projectStart")]
        public string ProjectStart { get; set; }

        [JsonProperty(PropertyName = "projectFinish")]
        public string ProjectFinish { get; set; }

        [JsonProperty(PropertyName = "status")]
        public int? Status { get; set; }

        /// <summary>
        /// Copied into Project only from this model. The offline model has no such field, so a
        /// Project loaded from storage keeps its existing count.
        /// </summary>
        [JsonProperty(PropertyName = "projectMembersCount")]
        public int ProjectMembersCount { get; set; }

        /// <summary>
        /// Numeric value cast to SytaliaActivityFinishMode when mapped.
        /// </summary>
        [JsonProperty(PropertyName = "sytaliaActivityFinishMode")]
        public int? SytaliaActivityFinishMode { get; set; }
        
        [JsonProperty(PropertyName = "sytaliaActivityFinishSetAt")]
        public string SytaliaActivityFinishSetAt { get; set; }
        
        /// <summary>
        /// Private setters are still filled during deserialization, because Json.NET writes
        /// non-public setters of properties marked with JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "sytaliaActivityFinishSetBy")]
        public string SytaliaActivityFinishSetBy { get; private set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "domainId")]
        public int DomainId { get; set; }

        [JsonProperty(PropertyName = "domainName")]
        public string DomainName { get; set; }

        [JsonProperty(PropertyName = "domainDisplayName")]
        public string DomainDisplayName { get; private set; }

        /// <summary>
        /// Must be present when mapped, because ProjectMapper reads .Value, which throws
        /// InvalidOperationException on null. The same holds for ProjectBillingModeExpiration.
        /// </summary>
        [JsonProperty(PropertyName = "billingMode")]
        public int? BillingMode { get; set; }

        [JsonProperty(PropertyName = "projectBillingModeExpiration")]
        public int? ProjectBillingModeExpiration { get; set; }

        /// <summary>
        /// Not read by ProjectMapper, so ProjectOfflineModel's field of the same name is never
        /// filled from here.
        /// </summary>
        [JsonProperty(PropertyName = "domainBillingModeExpiration")]
        public int? DomainBillingModeExpiration { get; set; }

        [JsonProperty(PropertyName = "domainOwnerName")]
        public string DomainOwnerName { get; private set; }

        [JsonProperty(PropertyName = "domainOwnerEmail")]
        public string DomainOwnerEmail { get; private set; }

        [JsonProperty(PropertyName = "projectOwnerName")]
        public string ProjectOwnerName { get; private set; }

        [JsonProperty(PropertyName = "projectOwnerEmail")]
        public string ProjectOwnerEmail { get; private set; }

        [JsonProperty(PropertyName = "entryPermissions")]
        public int? EntryPermissions { get; set; }

        /// <summary>
        /// Copied into Project as it stands, so a missing flag stays null rather than becoming
        /// false.
        /// </summary>
        [JsonProperty(PropertyName = "isDomainAdmin")]
        public bool? IsDomainAdmin { get; set; }

        [JsonProperty(PropertyName = "diariesModuleActive")]
        public bool DiariesModuleActive { get; set; }

        [JsonProperty(PropertyName = "diariesModuleActiveFromDate")]
        public DateTime? DiariesModuleActiveFromDate { get; set; }

        [JsonProperty(PropertyName = "ticketsModuleActive")]
        public bool TicketsModuleActive { get; set; }

        [JsonProperty(PropertyName = "ticketsModuleActiveFromDate")]
        public DateTime? TicketsModuleActiveFromDate { get; set; }

        [JsonProperty(PropertyName = "canCopy")]
        public bool CanCopy { get; set; }

        [JsonProperty(PropertyName = "hasPicture")]
        public bool HasPicture { get; set; }

        /// <summary>
        /// Not read by ProjectMapper, and neither are Language, Status, EntryPermissions or the two
        /// project numbers.
        /// </summary>
        [JsonProperty(PropertyName = "changes")]
        public List<string> Changes { get; set; }

        [JsonProperty(PropertyName = "mySolvedTicketsCount")]
        public int? MySolvedTicketsCount { get; set; }

        [JsonProperty(PropertyName = "myNotSolvedTicketsCount")]
        public int? MyNotSolvedTicketsCount { get; set; }

        [JsonProperty(PropertyName = "requireClientTime")]
        public bool RequireClientTime { get; set; }

        /// <summary>
        /// ProjectMapper copies this into a new list, so later changes to this list do not reach
        /// the Project. Null becomes an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "fileTypesBlackList")]
        public IList<string> FileTypesBlackList { get; set; }
    }
}

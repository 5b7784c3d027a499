/*
 * Flattened project record for offline storage. Enums are kept as ints and the file-type blacklist
 * as one comma-joined string, so every property is a simple value. ProjectMapper fills it from a
 * Project and reads it back into one.
 */
using System;
using JalvaTro.Data;

namespace GalroVan.Data
{
    public class ProjectOfflineModel : BaseOfflineModel
    {
        public int DomainId { get; set; }
        public int OwnerId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string DomainName { get; set; }

        public string DomainDisplayName { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public string TimeZone { get; set; }

        public string Location { get; set; }

        public string EmployerCompanyName { get; set; }

        public string ContractorCompanyName { get; set; }

        /// <summary>
        /// Holds a BillingEnum.BillingMode value as an int, and ProjectMapper casts it in both
        /// directions.
        /// </summary>
        public int ProjectBillingMode { get; set; }

        public int ProjectBillingModeExpiration { get; set; }

        /// <summary>
        /// ProjectMapper neither writes nor reads this field, nor OwnerId or CanCreateTicket.
        /// </summary>
        public int DomainBillingModeExpiration { get; set; }

        public DateTime? ProjectStart { get; set; }

        public DateTime? ProjectFinish { get; set; }

        public bool DiariesModuleActive { get; set; }

        public DateTime? DiariesModuleActiveFromDate { get; set; }

        public bool TicketsModuleActive { get; set; }

        public DateTime? TicketsModuleActiveFromDate { get; set; }

        public bool CanCopy { get; set; }

        public bool HasPicture { get;set; }
        public byte[] PreviewData { get; set; }
        
        public int? MySolvedTicketsCount { get; set; }

        public int? MyNotSolvedTicketsCount { get; set; }

        public bool? CanCreateTicket { get; set; }

        public BuildaryActivityFinishMode? SytaliaActivityFinishMode { get; set; }

        public string SytaliaActivityFinishSetAt { get; set; }
        
        public string SytaliaActivityFinishSetBy { get; set; }

        public bool RequireClientTime { get; set; }

        /// <summary>
        /// Comma-joined list such as "exe,bat". ProjectMapper splits it on commas, and null or
        /// whitespace reads back as an empty list.
        /// </summary>
        public string FileTypesBlackList { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GalroVan.Data;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    /// <summary>
    /// Project with its billing, module, domain and ticket details; ToString returns Name, so lists
    /// show the project name.
    /// </summary>
    public class Project : BaseSyncModel
    {
        private string _ShortName;
        public int DomainId { get; set; }
        public int OwnerId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Falls back to Name when no short name is set: a null or "" value makes the getter return
        /// Name.
        /// </summary>
        public string ShortName
        {
            get
            {
                if (!string.IsNullOrEmpty(_ShortName))
                {
                    return _ShortName;
                }
                return Name;
            }
            set
            {
                _ShortName = value;
                // Setting the short name raises a change notice; the other properties raise none.
                RaisePropertyChanged("ShortName");
            }
        }
        public string DomainName { get; set; }
        public string DomainDisplayName { get; set; }
        public string Location { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string TimeZone { get; set; }
        public string EmployerCompanyName { get; set; }
        public string ContractorCompanyName { get; set; }
        public BillingEnum.BillingMode ProjectBillingMode { get; set; }
        public BillingEnum.BillingModeExpiration ProjectBillingModeExpiration { get; set; }
        public BillingEnum.BillingModeExpiration DomainBillingModeExpiration { get; set; }
        public DateTime? ProjectStart { get; set; }
        public DateTime? ProjectFinish { get; set; }
        public bool HasPicture { get; set; }
        public byte[] PreviewData { get; set; }
        public bool DiariesModuleActive { get; set; }
        public DateTime? DiariesModuleActiveFromDate { get; set; }
        public bool TicketsModuleActive { get; set; }
        public DateTime? TicketsModuleActiveFromDate { get; set; }

        public List<ProjectMember> Members { get; set; }
        public List<DiaryOfflineModel> Diaries { get; set; }
        public List<OtherEntryCategory> OtherEntryCategories { get; set; }
        /// <summary>
        /// Null when the server has not said whether the user is a domain admin, which differs from
        /// false.
        /// </summary>
        public bool? IsDomainAdmin { get; set; }
        public string DomainOwnerName { get; set; }
        public string DomainOwnerEmail { get; set; }
        public string ProjectOwnerName { get; set; }
        public string ProjectOwnerEmail { get; set; }
        public int ProjectMembersCount { get; set; }
        public BuildaryActivityFinishMode? BuildaryActivityFinishMode { get; set; }
        public string BuildaryActivityFinishSetAt { get; set; }
        public string BuildaryActivityFinishSetBy { get; set; }
        /// <summary>
        /// Number of tickets currently assigned to the current user and that are marked as solved (by this user or (by any other user?)) for this project.
        /// </summary>
        public int? MySolvedTicketsCount { get; set; }
        /// <summary>
        /// Number of tickets currently assigned to the current user and that are marked as not solved in this project.
        /// </summary>
        public int? MyNotSolvedTicketsCount { get; set; }
        /// <summary>
        /// Indicates if the current user can create new tickets for the project. If false, the user is allowed to view tickets that he created or that are assigned to him, but he cannot view other tickets.
        /// </summary>
        public bool? CanCreateTicket { get; set; }
        /// <summary>
        /// Indicates if the current user is allowed to copy the current project.
        /// </summary>
        public bool CanCopy { get; set; }

        public bool RequireClientTime { get; set; }
        public List<string> FileTypesBlackList { get; set; }

        /// <summary>
        /// Returns null when Name is null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

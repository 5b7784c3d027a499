/*
 * Moves project data among three shapes: the server's ProjectResponseModel, the in-app Project and
 * the stored ProjectOfflineModel. Each overload writes into the caller's target and returns it, so
 * a new or an existing instance can be passed. Server data enters Project with its date strings
 * parsed and its numeric codes cast to enums. Project goes to storage with enums held as ints and
 * the blacklist joined with commas, and the offline-to-Project overload reverses both. A field
 * that a source lacks is left untouched on the target.
 */
using JalvaTro.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroVan.Data
{
    public class ProjectMapper
    {
        /// <summary>
        /// BillingMode and ProjectBillingModeExpiration must be non-null, because both are read
        /// with .Value, which throws InvalidOperationException on null.
        /// </summary>
        public static Project Map(Project target, ProjectResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.DomainId = source.DomainId;
            target.DomainName = source.DomainName;
            target.DomainDisplayName = source.DomainDisplayName;
            target.CreatedAt = source.CreatedAt;
            target.Latitude = source.Latitude;
            target.Longitude = source.Longitude;
            target.TimeZone = source.TimeZone;
            target.Location = source.Location;
            // Missing or unparseable dates become null instead of failing the whole map.
            target.ProjectStart = ParseDate(source.ProjectStart);
            target.ProjectFinish = ParseDate(source.ProjectFinish);
            target.HasPicture = source.HasPicture;
            target.EmployerCompanyName = source.EmployerCompanyName;
            target.ContractorCompanyName = source.ContractorCompanyName;
            target.ProjectBillingMode = (BillingEnum.BillingMode)source.BillingMode.Value;
            target.ProjectBillingModeExpiration = (BillingEnum.BillingModeExpiration)source.ProjectBillingModeExpiration.Value;
            target.MyNotSolvedTicketsCount = source.MyNotSolvedTicketsCount;
            target.MySolvedTicketsCount = source.MySolvedTicketsCount;
            target.ProjectMembersCount = source.ProjectMembersCount;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.DiariesModuleActiveFromDate = source.DiariesModuleActiveFromDate;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.TicketsModuleActiveFromDate = source.TicketsModuleActiveFromDate;
            target.IsDomainAdmin = source.IsDomainAdmin;
            target.DomainOwnerName = source.DomainOwnerName;
            target.DomainOwnerEmail = source.DomainOwnerEmail;
            target.ProjectOwnerName = source.ProjectOwnerName;
            target.ProjectOwnerEmail = source.ProjectOwnerEmail;
            // A null code stays null, and a non-null code is cast without checking that it names
            // an enum member.
            target.BuildaryActivityFinishMode = (BuildaryActivityFinishMode?)source.SytaliaActivityFinishMode;
            target.BuildaryActivityFinishSetAt  = source.SytaliaActivityFinishSetAt;
            target.BuildaryActivityFinishSetBy = source.SytaliaActivityFinishSetBy;
            target.CanCopy = source.CanCopy;
            target.RequireClientTime = source.RequireClientTime;
            // Copying into a new list keeps the Project's list separate from the response. A
            // missing list becomes an empty one, so Project never holds null here.
            if (source.FileTypesBlackList != null)
            {
                target.FileTypesBlackList = new List<string>(source.FileTypesBlackList);
            }
            else
            {
                target.FileTypesBlackList = new List<string>();
            }

            return target;
        }

        /// <summary>
        /// Offline storage has no fields for ProjectMembersCount, IsDomainAdmin or the owner names
        /// and emails, so those keep the target's current values.
        /// </summary>
        public static Project Map(Project target, ProjectOfflineModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.DomainId = source.DomainId;
            target.DomainName = source.DomainName;
            target.DomainDisplayName = source.DomainDisplayName;
            target.CreatedAt = source.CreatedAt;
            target.Latitude = source.Latitude;
            target.Longitude = source.Longitude;
            target.TimeZone = source.TimeZone;
            target.Location = source.Location;
            target.ProjectStart = source.ProjectStart;
            target.ProjectFinish = source.ProjectFinish;
            target.HasPicture = source.HasPicture;
            target.EmployerCompanyName = source.EmployerCompanyName;
            target.ContractorCompanyName = source.ContractorCompanyName;
            target.PreviewData = source.PreviewData;
            // The reverse overload saved this value from the Project's ServerResponseDateTime.
            target.LastLocalSyncDateTime = source.LastSyncDateTime;
            // The stored ints map back to the billing enums, and the reverse overload wrote them
            // from these same enums.
            target.ProjectBillingMode = (BillingEnum.BillingMode)source.ProjectBillingMode;
            target.ProjectBillingModeExpiration = (BillingEnum.BillingModeExpiration)source.ProjectBillingModeExpiration;
            target.MyNotSolvedTicketsCount = source.MyNotSolvedTicketsCount;
            target.MySolvedTicketsCount = source.MySolvedTicketsCount;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.DiariesModuleActiveFromDate = source.DiariesModuleActiveFromDate;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.CanCopy = source.CanCopy;
            target.TicketsModuleActiveFromDate = source.TicketsModuleActiveFromDate;
            target.BuildaryActivityFinishMode = source.SytaliaActivityFinishMode;
            target.BuildaryActivityFinishSetAt = source.SytaliaActivityFinishSetAt;
            target.BuildaryActivityFinishSetBy = source.SytaliaActivityFinishSetBy;
            target.RequireClientTime = source.RequireClientTime;
            // Reverses the comma join, so "exe,bat" gives [exe, bat]. Null, empty or
            // whitespace-only text gives an empty list.
            if (!string.IsNullOrWhiteSpace(source.FileTypesBlackList))
            {
                target.FileTypesBlackList = new List<string>(source.FileTypesBlackList.Split(',').ToList());
            }
            else
            {
                target.FileTypesBlackList = new List<string>();
            }

            return target;
        }

        /// <summary>
        /// Inverse of the offline-to-Project overload. The target keeps its own OwnerId,
        /// DomainBillingModeExpiration and CanCreateTicket.
        /// </summary>
        public static ProjectOfflineModel Map(ProjectOfflineModel target, Project source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ShortName = source.ShortName;
            target.DomainId = source.DomainId;
            target.DomainName = source.DomainName;
            target.DomainDisplayName = source.DomainDisplayName;
            target.CreatedAt = source.CreatedAt;
            target.Latitude = source.Latitude;
            target.Longitude = source.Longitude;
            target.TimeZone = source.TimeZone;
            target.Location = source.Location;
            target.ProjectStart = source.ProjectStart;
            target.ProjectFinish = source.ProjectFinish;
            target.HasPicture = source.HasPicture;
            target.EmployerCompanyName = source.EmployerCompanyName;
            target.ContractorCompanyName = source.ContractorCompanyName;
            target.PreviewData = source.PreviewData;
            // The sync time stored is the server's response time, not the time of this call.
            target.LastSyncDateTime = source.ServerResponseDateTime;
            target.ProjectBillingMode = (byte)source.ProjectBillingMode;
            target.ProjectBillingModeExpiration = (byte)source.ProjectBillingModeExpiration;
            target.MyNotSolvedTicketsCount = source.MyNotSolvedTicketsCount;
            target.MySolvedTicketsCount = source.MySolvedTicketsCount;
            target.DiariesModuleActive = source.DiariesModuleActive;
            target.DiariesModuleActiveFromDate = source.DiariesModuleActiveFromDate;
            target.TicketsModuleActive = source.TicketsModuleActive;
            target.TicketsModuleActiveFromDate = source.TicketsModuleActiveFromDate;
            target.SytaliaActivityFinishMode = source.BuildaryActivityFinishMode;
            target.SytaliaActivityFinishSetAt = source.BuildaryActivityFinishSetAt;
            target.SytaliaActivityFinishSetBy = source.BuildaryActivityFinishSetBy;
            target.CanCopy = source.CanCopy;
            target.RequireClientTime = source.RequireClientTime;
            // A null list leaves the target's existing string as it was. An empty list joins to an
            // empty string, which reads back as an empty list.
            if (source.FileTypesBlackList != null)
            {
                target.FileTypesBlackList = string.Join(",", source.FileTypesBlackList.Select(n => n.ToString()).ToArray());
            }

            return target;
        }

        /// <summary>
        /// Appends one new offline model per project to the given list and returns that same list.
        /// Entries already in the list stay.
        /// </summary>
        public static List<ProjectOfflineModel> Map(List<ProjectOfflineModel> target, List<Project> source)
        {
            foreach(var project in source)
            {
                target.Add(Map(new ProjectOfflineModel(), project));
            }

            return target;
        }

        /// <summary>
        /// Follows the same rules as MapperBase.ParseDate: null for null or unparseable text,
        /// parsed in the current culture.
        /// </summary>
        private static DateTime? ParseDate(string source)
        {
            DateTime? result = null;
            DateTime resultDate;

            if (DateTime.TryParse(source, out resultDate))
            {
                result = resultDate;
            }

            return result;
        }
    }
}

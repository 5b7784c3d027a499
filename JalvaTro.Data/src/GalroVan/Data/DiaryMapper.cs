/*
 * Converts diary data from the server response into the Diary model, and between Diary and its
 * offline storage model in both directions. It also maps a weather alert. The response arrives
 * with enums as plain ints and some dates as strings, so the first Map casts and parses them. The
 * two offline Maps copy almost field for field, storing EntryPermissions as a byte and turning it
 * back into the enum on load. Every Map writes into the target passed in and returns it.
 */
using System;
using JalvaTro.Data;
using JalvaTro.Data.Models.Diary;

namespace GalroVan.Data
{
    public class DiaryMapper
    {
        /// <summary>
        /// Int codes are cast straight to DiaryType, ConstructionPermitionType and EntryPermissions
        /// without range checks, so an unknown number becomes an enum value with no named member.
        /// IssueDate, LegalForceDate and DiaryEndDay go through ParseDate, while DiaryStartDay is
        /// already a DateTime.
        /// </summary>
        public static Diary Map(Diary target, DiaryResponseModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ProjectId = source.ProjectId;
            target.ShortName = source.ShortName;
            target.SubprojectNumber = source.SubprojectNumber;
            target.SubprojectName = source.SubprojectName;
            target.SubprojectShortName = source.SubprojectShortName;
			target.SignatureCount = source.SignatureCount;
            target.ConVision = source.ConVision;
            target.Type = (DiaryType)source.DiaryType;
            target.DiaryTypeName = source.DiaryTypeName;
            target.CreatedAt = source.CreatedAt;
            target.ResponsibleForDiaryCompanyId = source.ResponsibleForDiaryCompanyId;
            target.ResponsibleForDiaryCompanyName = source.ResponsibleForDiaryCompanyName;
            target.ConstructionPermitionType = (ConstructionPermitionType)source.ConstructionPermitionType;
            // A null, empty or unparseable string here yields null rather than an exception.
            target.IssueDate = ParseDate(source.IssueDate);
            target.ReferenceNumber = source.ReferenceNumber;
            target.LegalForceDate = ParseDate(source.LegalForceDate);
            target.IssuedBy = source.IssuedBy;
            target.DiaryStartDay = source.DiaryStartDay;
            target.DiaryEndDay = ParseDate(source.DiaryEndDay);
            target.WorkingHours = source.WorkingHours;
            target.HoursDaily = source.HoursDaily;
            target.ConVisionSiteId = source.ConVisionSiteId;
            // ConVisionContractor is set only here; neither offline Map copies it, so it is not
            // kept in offline storage.
            target.ConVisionContractor = source.ConVisionContractor;
            target.RequireOtherEntriesLocked = source.RequireOtherEntriesLocked;
            target.ParentDiaryId = source.ParentDiaryId;
            target.EntryPermissions = (EntryPermissions)source.EntryPermissions;

            return target;
        }

        /// <summary>
        /// EntryPermissions is narrowed to byte for storage, so only flag values that fit in a byte
        /// survive the round trip through the offline model.
        /// </summary>
        public static DiaryOfflineModel Map(DiaryOfflineModel target, Diary source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ProjectId = source.ProjectId;
            target.ShortName = source.ShortName;
            target.SubprojectNumber = source.SubprojectNumber;
            target.SubprojectName = source.SubprojectName;
            target.SubprojectShortName = source.SubprojectShortName;
            target.SignatureCount = source.SignatureCount;
            target.ConVision = source.ConVision;
            target.Type = source.Type;
            target.DiaryTypeName = source.DiaryTypeName;
            target.CreatedAt = source.CreatedAt;
            target.ResponsibleForDiaryCompanyId = source.ResponsibleForDiaryCompanyId;
            target.ResponsibleForDiaryCompanyName = source.ResponsibleForDiaryCompanyName;
            target.ConstructionPermitionType = source.ConstructionPermitionType;
            target.IssueDate = source.IssueDate;
            target.ReferenceNumber = source.ReferenceNumber;
            target.LegalForceDate = source.LegalForceDate;
            target.IssuedBy = source.IssuedBy;
            target.DiaryStartDay = source.DiaryStartDay;
            target.DiaryEndDay = source.DiaryEndDay;
            target.WorkingHours = source.WorkingHours;
            target.HoursDaily = source.HoursDaily;
            target.ConVisionSiteId = source.ConVisionSiteId;
            target.RequireOtherEntriesLocked = source.RequireOtherEntriesLocked;
            target.ParentDiaryId = source.ParentDiaryId;
            target.EntryPermissions = (byte)source.EntryPermissions;

            return target;
        }

        /// <summary>
        /// Mirrors the previous Map in reverse, casting the stored byte back to EntryPermissions;
        /// ConVisionContractor is left as the target had it.
        /// </summary>
        public static Diary Map(Diary target, DiaryOfflineModel source)
        {
            target.Id = source.Id;
            target.Name = source.Name;
            target.ProjectId = source.ProjectId;
            target.ShortName = source.ShortName;
            target.SubprojectNumber = source.SubprojectNumber;
            target.SubprojectName = source.SubprojectName;
            target.SubprojectShortName = source.SubprojectShortName;
            target.SignatureCount = source.SignatureCount;
            target.ConVision = source.ConVision;
            target.Type = source.Type;
            target.DiaryTypeName = source.DiaryTypeName;
            target.CreatedAt = source.CreatedAt;
            target.ResponsibleForDiaryCompanyId = source.ResponsibleForDiaryCompanyId;
            target.ResponsibleForDiaryCompanyName = source.ResponsibleForDiaryCompanyName;
            target.ConstructionPermitionType = source.ConstructionPermitionType;
            target.IssueDate = source.IssueDate;
            target.ReferenceNumber = source.ReferenceNumber;
            target.LegalForceDate = source.LegalForceDate;
            target.IssuedBy = source.IssuedBy;
            target.DiaryStartDay = source.DiaryStartDay;
            target.DiaryEndDay = source.DiaryEndDay;
            target.WorkingHours = source.WorkingHours;
            target.HoursDaily = source.HoursDaily;
            target.ConVisionSiteId = source.ConVisionSiteId;
            target.RequireOtherEntriesLocked = source.RequireOtherEntriesLocked;
            target.ParentDiaryId = source.ParentDiaryId;
            target.EntryPermissions = (EntryPermissions)source.EntryPermissions;
            return target;
        }

        /// <summary>
        /// Copies the alert fields one for one, with no conversion.
        /// </summary>
        public static WeatherAlert Map(WeatherAlert target, GetAlertsForecastAlert source)
        {
            target.Title = source.Title;
            target.Description = source.Description;
            target.Severity = source.Severity;
            target.IssuedAt = source.IssuedAt;
            target.Expires = source.Expires;
            target.Uri = source.Uri;
            return target;
        }

        /// <summary>
        /// DateTime.TryParse reads the text using the current culture; if it fails, or the input is
        /// null, result stays null. For example, text such as "n/a" gives null, while any string
        /// TryParse accepts gives that DateTime.
        /// </summary>
        private static DateTime? ParseDate(string source)
        {
            DateTime? result = null;
            DateTime temp;
            if (DateTime.TryParse(source, out temp))
            {
                result = temp;
            }
            return result;
        }
    }
}

/*
 * Defines a construction diary in two shapes. Diary is the in-app model, with its project, permit
 * data, working hours, permissions, authorised persons and sections as typed objects.
 * DiaryOfflineModel repeats most scalar fields for local SQLite storage and links sections and
 * authorised people through SQLiteNetExtensions relationship attributes. The two types do not
 * match one to one: the offline model stores EntryPermissions as an int and lacks
 * ConVisionContractor and PartnersHistoryList, so code moving data between them has to map those
 * members itself.
 */
using System;
using System.Collections.Generic;
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class Diary : BaseModel
    {
        public int ProjectId { get; set; }
        public Project Project { get; set; }
        /// <summary>
        /// Reads through Project, so Project must be set first; with Project null this getter
        /// throws NullReferenceException.
        /// </summary>
        public string ProjectName => Project.Name;
        public int OwnerId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string SubprojectNumber { get; set; }
        public string SubprojectName { get; set; }
        public string SubprojectShortName { get; set; }
        public bool ConVision { get; set; }
        public DiaryType Type { get; set; }
        public string DiaryTypeName { get; set; }
        public int ResponsibleForDiaryCompanyId { get; set; }
        public string ResponsibleForDiaryCompanyName { get; set; }
        public ConstructionPermitionType ConstructionPermitionType { get; set; }
        public DateTime? IssueDate { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime? LegalForceDate { get; set; }
        public string IssuedBy { get; set; }
        /// <summary>
        /// The start day is required, while DiaryEndDay is nullable, so a diary can exist with no
        /// end day set.
        /// </summary>
        public DateTime DiaryStartDay { get; set; }
        public DateTime? DiaryEndDay { get; set; }
        public string WorkingHours { get; set; }
        public double HoursDaily { get; set; }
        /// <summary>
        /// Starts at 1 on every new instance unless a value is assigned; DiaryOfflineModel uses the
        /// same default.
        /// </summary>
        public int SignatureCount { get; set; } = 1;
        public int? ConVisionSiteId { get; set; }
        /// <summary>
        /// DiaryOfflineModel has no matching property, so this array is not carried into the
        /// offline model.
        /// </summary>
        public string[] ConVisionContractor { get; set; }
        public bool RequireOtherEntriesLocked { get; set; }

        /// <summary>
        /// Optional, used to indicate that the current diary is a continuation of another diary (THE PARENT DIARY)
        /// </summary>
        public int? ParentDiaryId { get; set; }

        /// <summary>
        /// Typed here, but stored as a plain int in DiaryOfflineModel.EntryPermissions.
        /// </summary>
        public EntryPermissions EntryPermissions { get; set; }
        /// <summary>
        /// Named AuthorizedPeople and typed as AuthorizedPersonOfflineModel items in the offline
        /// model.
        /// </summary>
        public List<AuthorizedPerson> AuthorizedPersons { get; set; }
        /// <summary>
        /// A list of Section that also carries the diary and the current permission flags for
        /// making entries and administering.
        /// </summary>
        public DiarySections Sections { get; set; }

        /// <summary>
        /// List of unique companies (formatted as: '[Numerical Id of Company]: [Display Name of the company]') that in the diary entries as: Labour - Contractor, Work-Subcontractor, Materials - Owner
        /// </summary>
        public List<string> PartnersHistoryList { get; set; }
    }

    /// <summary>
    /// SQLite-stored form of a diary. Its children are held in cascading one-to-many lists of
    /// offline section and authorised-person rows.
    /// </summary>
    public class DiaryOfflineModel : BaseOfflineModel
    {
        [ForeignKey(typeof(GalroVan.Data.ProjectOfflineModel))]
        public int ProjectId { get; set; }
        [ManyToOne]
        public Project Project { get; set; }
        public int OwnerId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string SubprojectNumber { get; set; }
        public string SubprojectName { get; set; }
        public string SubprojectShortName { get; set; }
        public bool ConVision { get; set; }
        public DiaryType Type { get; set; }
        public string DiaryTypeName { get; set; }
        public int ResponsibleForDiaryCompanyId { get; set; }
        public string ResponsibleForDiaryCompanyName { get; set; }
        public ConstructionPermitionType ConstructionPermitionType { get; set; }
        public DateTime? IssueDate { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime? LegalForceDate { get; set; }
        public string IssuedBy { get; set; }
        public DateTime DiaryStartDay { get; set; }
        public DateTime? DiaryEndDay { get; set; }
        public string WorkingHours { get; set; }
        public double HoursDaily { get; set; }
        /// <summary>
        /// Defaults to 1, the same as Diary.SignatureCount.
        /// </summary>
        public int SignatureCount { get; set; } = 1;
        public int? ConVisionSiteId { get; set; }
        public bool RequireOtherEntriesLocked { get; set; }
        /// <summary>
        /// Optional, used to indicate that the current diary is a continuation of another diary (THE PARENT DIARY)
        /// </summary>
        public int? ParentDiaryId { get; set; }
        /// <summary>
        /// Holds the permissions as an int, whereas Diary holds the EntryPermissions type.
        /// </summary>
        public int EntryPermissions { get; set; }
        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions' recursive insert, read and delete
        /// operations include these sections together with the diary.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<SectionOfflineModel> Sections { get; set; }
        /// <summary>
        /// Cascades the same way as Sections, so authorised people are written and read with their
        /// diary.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<AuthorizedPersonOfflineModel> AuthorizedPeople { get; set; }
    }
}

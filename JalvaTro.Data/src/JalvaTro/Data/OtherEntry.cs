/*
 * General diary entry with lock state, attachments, drawing marks, location, a structure node and
 * a referenced earlier entry copied into flat fields. Computed members turn the attachment list
 * into a display count and expose UpdatedAt for display. A further member decides signing from the
 * lock flags, the author flag and the converted-report lock.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data.Models;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models.Day.EntryAttachments;
using Newtonsoft.Json;

namespace JalvaTro.Data
{
	public class OtherEntry : LockableEntry, IHaveIsAuthor, IEntryWithAttachments, IHaveHoursAfterLegalDeadline, JalvaTro.Data.Interfaces.IEntryWithDrawingMarks
	{
		public OtherEntry()
		{}

		public OtherEntry(int id)
		{
			Id = id;
		}

		public int OtherHeaderId { get; set; }

		public string Description { get; set; }

		public string Contractor { get; set; }

		public OtherHeader Header { get; set; }

		public int? CategoryId { get; set; }

		public string Specification { get; set; }

        public bool IsAuthor { get; set; }

		public string AuthorName { get; set; }

		public int AuthorId { get; set; }

		public DiaryUser Author { get; set; }

		public byte[] AuthorPicture { get; set; }

		public int? PatternOtherEntryId { get; set; }

		public ObservableCollection<EntryAttachment> Attachments { get; set; }

		public string CategoryName { get; set; }

		public OtherEntry ReferencedOtherEntry { get; set; }

		public int? ReferencedOtherEntryId { get; set; }

		public string ReferencedAuthorName { get; set; }

		public string ReferencedAuthorEmail { get; set; }

		public string ReferencedAuthorPersonRoleName { get; set; }

		public DateTime? ReferencedOtherEntryDate { get; set; }

		public string ReferencedDescription { get; set; }

		public int? CopiedEntryId { get; set; }

		public bool CanChange { get; set; }

		public bool LockedByAuthorizedConvertedReport { get; set; }

		public int NotificationsCount { get; set; }

		public EntryLocation Location { get; set; }

		public Drawing Drawing { get; set; }

		public int? DrawingId { get; set; }

		public int? StructureNodeId { get; set; }

		public string StructureNodeName { get; set; }

		public string StructureNodeFullName { get; set; }

		public ObservableCollection<IDrawingMark> Marks { get; set; }

		/// <summary>
		/// A null Description shows as an empty string.
		/// </summary>
		public override string ToString()
		{
			return (Description ?? string.Empty).ToString();
		}

		/// <summary>
		/// Returns the count as text, or an empty string when Attachments is null. An empty list
		/// therefore shows "0", while no list shows nothing.
		/// </summary>
		public string AttachmentsCount
		{
			get
			{
				if (Attachments != null)
				{
					return Attachments.Count.ToString();
				}

				return "";
			}
		}

		/// <summary>
		/// Shows UpdatedAt from the base model.
		/// </summary>
		public DateTime CreatedAtDisplayTime
		{
			get { return UpdatedAt; }
		}

		/// <summary>
		/// The checks run in order. A converted-report lock always blocks, and a Changing flag then
		/// allows anyone. Otherwise only the author may sign, and only when Lock is None or
		/// includes UserLock. Example: Lock = UserLock with IsAuthor false falls through to false.
		/// </summary>
		public bool CanSignOtherEntry
		{ 
			get
			{
				if (this.LockedByAuthorizedConvertedReport)
				{
					return false;
				}

				if (this.Lock.HasFlag(Lock.Changing))
				{
					return true;
				}

				if (this.Lock == Lock.None && this.IsAuthor)
				{
					return true;
				}

				if (this.Lock.HasFlag(Lock.UserLock) && this.IsAuthor)
				{
					return true;
				}

				return false;
			}
		}
	}
}

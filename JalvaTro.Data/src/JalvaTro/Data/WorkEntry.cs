/*
 * Work item of a day's work section, with quantity, unit, linked ticket count, location, drawing
 * and marks, a cost estimate item and a structure node. Computed members give the attachment count
 * as text and UpdatedAt for display.
 */
using System;
using System.Collections.ObjectModel;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Data.Classes;
using JalvaTro.Data.Models.Day.EntryAttachments;
using Newtonsoft.Json;
using SQLite;

namespace JalvaTro.Data
{
	public class WorkEntry : BaseEditableSyncModel, IHaveIsAuthor, IEntryWithAttachments, IHaveHoursAfterLegalDeadline, JalvaTro.Data.Interfaces.IEntryWithDrawingMarks
	{
		public WorkEntry()
		{ }

		public WorkEntry(int id)
		{
			Id = id;
		}

		public int WorkHeaderId { get; set; }

		public string Description { get; set; }

		public string Contractor { get; set; }

		public double? Quantity { get; set; }

		public string Unit { get; set; }

        public bool IsAuthor { get; set; }

		public int AuthorId { get; set; }

		public string AuthorName { get; set; }

		public int LinkedTicketsCount { get; set; }

		public bool CanChange { get; set; }

		public WorkHeader Header { get; set; }

		public EntryLocation Location { get; set; }

		public Drawing Drawing { get; set; }

		public int? DrawingId { get; set; }

		public int? CostEstimateItemId { get; set; }

		public string CostEstimateItemName { get; set; }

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
		/// SQLite's Ignore keeps the attachment list out of any table this type maps to.
		/// </summary>
		[Ignore]
		public ObservableCollection<EntryAttachment> Attachments { get; set; }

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
    }
}

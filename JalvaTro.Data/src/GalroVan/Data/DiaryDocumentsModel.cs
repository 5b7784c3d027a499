/*
 * A page of diary documents with a creation permission flag and a total count held separately from
 * the list.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;

namespace GalroVan.Data
{
	public class DiaryDocumentsModel
	{
		public bool CanCreate { get; set; }

		public int TotalCount { get; set; }

        public List<DiaryDocument> Items { get; set; }
    }
}

/*
 * Holds the lookup lists (document types, forms, partner names) for one diary of one project.
 */
using System.Collections.Generic;

namespace GalroVan.Data
{
    public class DiaryDocumentLookups
    {
        public int ProjectId { get; set; }

        public int DiaryId { get; set; }

        public List<LookupItemViewModel<int>> DocumentTypes { get; set; }

        public List<LookupItemViewModel<int>> DocumentForms { get; set; }

        public IEnumerable<string> Partners { get; set; }
    }
}

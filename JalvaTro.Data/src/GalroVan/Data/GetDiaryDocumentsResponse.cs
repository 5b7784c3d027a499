/*
 * Holds a page of diary documents together with its total count and a create flag.
 */
namespace GalroVan.Data
{
    public class GetDiaryDocumentsResponse
    {
        public bool CanCreate { get; set; }

        public int TotalCount { get; set; }

        public DiaryDocumentResponseModel[] Items { get; set; }
    }
}

/*
 * Request to copy a source day's entries for the given section ids, optionally with attachments,
 * using an author option code.
 */
namespace JalvaTro.Data.Models.Day
{
    public class DuplicateDayEntriesRequestModel
    {
        public int[] SectionIds { get; set; }
        public string SourceDate { get; set; }
        public bool CopyWithAttachments { get; set; }
        public int CopyEntriesAuthorOption { get; set; }
    }
}

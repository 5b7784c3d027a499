/*
 * Exposes an integer Id and an observable collection of its attachments.
 */
using System.Collections.ObjectModel;

namespace JalvaTro.Data.Models.Day.EntryAttachments
{
    public interface IEntryWithAttachments
    {
        int Id { get; }
        ObservableCollection<EntryAttachment> Attachments { get; }
    }
}

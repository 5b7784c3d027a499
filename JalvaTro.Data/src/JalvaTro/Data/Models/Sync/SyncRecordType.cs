/*
 * Distinguishes whether a sync record concerns an entry or a header.
 */
namespace JalvaTro.Data.Models.Sync
{
    public enum SyncRecordType
    {
        Entry,
        Header
    }
}

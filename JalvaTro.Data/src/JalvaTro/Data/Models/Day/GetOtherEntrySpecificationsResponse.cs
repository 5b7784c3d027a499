/*
 * Response wrapper holding the specification strings for other entries.
 */
namespace JalvaTro.Data.Models.Day
{
    public class GetOtherEntrySpecificationsResponse
    {
        public string[] Specifications { get; set; }
    }
}

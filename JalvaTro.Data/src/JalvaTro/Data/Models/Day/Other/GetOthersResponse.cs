/*
 * Wraps the other-entry header with a flag for whether tickets can be created.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetOthersResponse
	{
        public OtherHeaderResponseModel OtherHeader { get; set; }
        public bool CanCreateTickets { get; set; }
    }
}

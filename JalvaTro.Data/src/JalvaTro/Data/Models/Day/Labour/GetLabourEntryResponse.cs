/*
 * Wraps a single labour entry under the lowercase property labourEntry.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class GetLabourEntryResponse
	{
        public LabourEntryResponseModel labourEntry { get; set; }
	}
}

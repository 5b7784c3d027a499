/*
 * Wraps the labour header, which holds the entries for one section and date.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class GetLaboursResponse
	{
        public LabourHeaderResponseModel LabourHeader { get; set; }
	}
}

/*
 * Wraps the profession names for labour entries as one array.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class GetLabourEntryProfessionsResponse
	{
        public string[] Professions { get; set; }
	}
}

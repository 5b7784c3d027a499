/*
 * Wraps the unit names for work entries as one array.
 */
namespace JalvaTro.Data.Models.Day
{
	public class GetWorkEntryUnitsResponse
	{
        public string[] Units { get; set; }
	}
}

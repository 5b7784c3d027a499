/*
 * One contractor to import, given by identification number and name.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class ConVisionContractorRequestModel
	{
        public string IdentificationNumber { get; set; }
        public string Name { get; set; }
	}
}

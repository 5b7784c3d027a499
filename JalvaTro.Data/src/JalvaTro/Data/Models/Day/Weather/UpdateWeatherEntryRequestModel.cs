/*
 * A weather entry to update: the create fields plus the entry's Id.
 */
namespace JalvaTro.Data.Models.Day.Weather
{
	public class UpdateWeatherEntryRequestModel : CreateWeatherEntryRequestModel
	{
        public int Id { get; set; }
	}
}

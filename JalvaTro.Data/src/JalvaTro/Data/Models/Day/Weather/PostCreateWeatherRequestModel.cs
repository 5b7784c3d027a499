/*
 * Creates a day's weather from one description plus the entries to add.
 */
namespace JalvaTro.Data.Models.Day.Weather
{
	public class PostCreateWeatherRequestModel
	{
        public string Description { get; set; }
        public CreateWeatherEntryRequestModel[] WeatherEntries { get; set; }
    }
}

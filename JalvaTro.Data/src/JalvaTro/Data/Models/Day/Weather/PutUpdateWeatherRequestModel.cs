/*
 * Updates a day's weather from a description plus entries that each carry an Id.
 */
namespace JalvaTro.Data.Models.Day.Weather
{
	public class PutUpdateWeatherRequestModel
	{
        public string Description { get; set; }
        public UpdateWeatherEntryRequestModel[] WeatherEntries { get; set; }
	}
}

/*
 * Wraps the weather history items together with a description string.
 */
namespace JalvaTro.Data.Models.Day.Weather
{
	public class GetWeatherHistoryResponse
	{
	    public WeatherHistoryResponseModel[] Items { get; set; }
        public string Description { get; set; }
	}
}

/*
 * Wraps the weather header, which holds the entries for one section and date.
 */
namespace JalvaTro.Data.Models.Day.Weather
{
	public class GetWeatherResponse
	{
        public WeatherHeaderResponseModel Weather { get; set; }
	}
}

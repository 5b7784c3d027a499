/*
 * Response wrapper holding an array of day models.
 */
namespace JalvaTro.Data.Models.Day
{
    public class GetDaysResponse
    {
        public DayResponseModel[] Items { get; set; }
    }
}

/*
 * Requests setting the non-working flag over a FromDate to ToDate range, with both dates carried
 * as strings.
 */
namespace JalvaTro.Data.Models.Day
{
    public class SetNonWorkingDayRequestModel
    {
        public string FromDate { get; set; }

        public string ToDate { get; set; }

        public bool NonWorkingDay { get; set; }
    }
}

/*
 * Carries a day's public and private notes as two strings.
 */
namespace JalvaTro.Data.Models.Day
{
    public class SetUpdateDayNotesRequestModel
    {
        public string PublicNote { get; set; }
        public string PrivateNote { get; set; }

    }
}

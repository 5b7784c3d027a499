/*
 * Request body carrying only a header description text.
 */
namespace JalvaTro.Data.Models.Day
{
    public class HeaderDescriptionRequestModel
    {
        public string Description { get; set; }
    }
}

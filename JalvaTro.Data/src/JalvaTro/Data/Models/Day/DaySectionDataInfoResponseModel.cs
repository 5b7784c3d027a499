namespace JalvaTro.Data.Models.Day
{
    /// <summary>
    /// Section data flag as returned within DayResponseModel.
    /// </summary>
    public class DaySectionDataInfoResponseModel
    {
        /// <summary>
        /// Section id.
        /// </summary>
        public int SectionId { get; set; }
        /// <summary>
        /// Section type.
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Indicates whether or not the section has any data.
        /// </summary>
        public bool HasAnyData { get; set; }
    }
}

using System;
using GalroVan.Data.Classes;

namespace JalvaTro.Data.Models.Day
{
    /// <summary>
    /// Flags whether a day has data in a section; it has the same shape as
    /// DaySectionDataInfoResponseModel.
    /// </summary>
    public class DaySectionDataInfo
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

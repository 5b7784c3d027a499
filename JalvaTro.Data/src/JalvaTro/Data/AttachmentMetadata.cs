using GalroVan.Data;
using System;

namespace JalvaTro.Data
{
    /// <summary>
    /// File metadata shared by attachment types.
    /// </summary>
    public class AttachmentMetadata : BaseModel
    {
        /// <summary>
        /// Name/Title of file
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Size in bytes
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Original file last updated date/time
        /// </summary>
        public DateTime FileUpdatedAt { get; set; }

        /// <summary>
        /// Set when storage returns that file is an image, false if not or if information not available (retrieved before feature implemented)
        /// </summary>
        public bool IsImage { get; set; }

        /// <summary>
        /// Set when storage confirms thumbnail file is generated and is available
        /// </summary>
        public bool PreviewAvailable { get; set; }

        /// <summary>
        /// MIME type as reported for the file.
        /// </summary>
        public string MimeType { get; set; }
    }
}

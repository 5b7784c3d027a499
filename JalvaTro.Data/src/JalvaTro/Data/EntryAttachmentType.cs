namespace JalvaTro.Data
{
    /// <summary>
    /// Stored as a byte; 0 is a plain attachment, the other values are reports.
    /// </summary>
    public enum EntryAttachmentType : byte
    {
        /// <summary>
        /// Attachment
        /// </summary>
        Attachment = 0,


        /// <summary>
        /// PDF report
        /// </summary>
        GeneratedPdfReport = 1,        

        /// <summary>
        /// Converted and authorized report
        /// </summary>
        AuthorizedConvertedReport = 2
    }
}

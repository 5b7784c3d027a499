namespace GalroVan.Data.Models
{
    /// <summary>
    /// Numbering starts at 1, so 0 is not a valid document type.
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// Base document type
        /// </summary>
        BasicDocument = 1,

        /// <summary>
        /// Project documentation type
        /// </summary>
        ProjectDocumentation = 2,

        /// <summary>
        /// Test and measurment type
        /// </summary>
        TestAndMeasurement = 3,

        /// <summary>
        /// Other type
        /// </summary>
        Other = 4
    }
}

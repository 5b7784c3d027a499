namespace GalroVan.Data.Models
{
    /// <summary>
    /// Texted document form enum
    /// </summary>
    public enum DocumentForm : byte
    {
        /// <summary>
        /// Undefined document form
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// List of documents
        /// </summary>
        List = 1,

        /// <summary>
        /// Digital form of document
        /// </summary>
        Digital = 2
    }
}

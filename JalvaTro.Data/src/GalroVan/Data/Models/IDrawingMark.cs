namespace GalroVan.Data.Models
{
    /// <summary>
    /// Common drawing mark
    /// </summary>
    public interface IDrawingMark
    {
        /// <summary>
        /// Left pixel of mark
        /// </summary>
        float Left { get; set; }

        /// <summary>
        /// Top pixel of mark
        /// </summary>
        float Top { get; set; }
    }
}

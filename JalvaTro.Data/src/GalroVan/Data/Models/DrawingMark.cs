/*
 * Plain IDrawingMark implementation that holds a Top and a Left position.
 */
namespace GalroVan.Data.Models
{
    public class DrawingMark : IDrawingMark
    {
        public float Top { get; set; }
        public float Left { get; set; }
    }
}

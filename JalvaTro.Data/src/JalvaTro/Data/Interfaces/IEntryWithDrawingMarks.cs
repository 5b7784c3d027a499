using System.Collections.ObjectModel;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Interfaces
{
    /// <summary>
    /// Entry with drawing marks
    /// </summary>
    public interface IEntryWithDrawingMarks
    {
        /// <summary>
        /// Drawing object
        /// </summary>
        Drawing Drawing { get; set; }

        /// <summary>
        /// List of drawing marks
        /// </summary>
        ObservableCollection<IDrawingMark> Marks { get; set; }
    }
}

/*
 * Carries a collection of drawing marks and a flag telling whether they were edited.
 */
using GalroVan.Data.Models;
using System.Collections.ObjectModel;

namespace JalvaTro.Core.ViewModels.Drawings
{
    public class DrawingViewModelResult
    {
        public ObservableCollection<IDrawingMark> Marks { get; set; }
        public bool Edited { get; set; }
    }
}

/*
 * Carries a project, an optional drawing, its marks, a start position and edit flags into
 * DrawingViewModel as its navigation parameter.
 */
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using JalvaTro.Data.Interfaces;
using System.Collections.ObjectModel;
using System.Drawing;

namespace GalroVan.Core.ViewModels
{
    public class EntryWithDrawingPosition : IEntryWithDrawingMarks
    {
        public JalvaTro.Data.Project Project { get; set; }
        /// <summary>
        /// When null, DrawingViewModel skips loading and shows no drawing.
        /// </summary>
        public Drawing Drawing { get; set; }

        public ObservableCollection<IDrawingMark> Marks { get; set; }

        public PointF Point { get; set; }

        public bool CanEdit { get; set; }

        public EditState EditState { get; set; }
    }
}

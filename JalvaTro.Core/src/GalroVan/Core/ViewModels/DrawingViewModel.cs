/*
 * Shows the drawing attached to an entry and reports on close whether the entry's marks were
 * changed. Prepare stores the navigation parameter and copies each mark's Top and Left into a
 * snapshot. Initialize then loads the drawing once through the drawing service behind a loading
 * overlay, and GetTile later reads single tiles from local storage. Closing compares the snapshot
 * with the entry's current marks, for new entries only, and returns the marks with an Edited flag.
 * Prepare must run before Initialize and the close command, since both read Entry.
 */
using System.Drawing;
using System.Threading.Tasks;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Models;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using JalvaTro.Core.ViewModels.Drawings;
using System.Collections.ObjectModel;
using GalroVan.Core.OfflineDataProvider;
using Acr.UserDialogs;
using GalroVan.Data.Classes;

namespace GalroVan.Core.ViewModels
{
    public class DrawingViewModel : BaseViewModel<EntryWithDrawingPosition, DrawingViewModelResult>
    {
        #region Properties

        IDrawingService DrawingService;

        public PointF Point { get; set; }
        /// <summary>
        /// The point the view centres on; raised by name from CenerToPoint.
        /// </summary>
        public PointF CenterPosition => Point;
        public Drawing Drawing { get; set; }
        private bool Loaded { get; set; } = false;

        public bool Edited { get; set; } = false;

        public EntryWithDrawingPosition Entry { get; set; }
        /// <summary>
        /// Snapshot of the marks when the view opened, built from new Mark objects, so later moves
        /// of the entry's marks leave it unchanged.
        /// </summary>
        private ObservableCollection<IDrawingMark> orginalMarks;

        public bool CanEdit => true;

        #endregion
        private IDeltaUserDialogService deltaUserDialogService;

        #region Constructor

        public DrawingViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDrawingService drawingService, IDeltaUserDialogService deltaUserDialogService) : base(navigationService, logProvider)
        {
            DrawingService = drawingService;


            DrawingCloseCommandAsync = new MvxAsyncCommand(DrawingClose);
            this.deltaUserDialogService = deltaUserDialogService;
        }

        #endregion Constructor

        #region Prepare/Initialize

        public string ViewTitle
        {
            get
            {
                return "";
            }
        }

        public override void Prepare(EntryWithDrawingPosition parameter)
        {
            base.Prepare();
            Entry = parameter;
            orginalMarks = new ObservableCollection<IDrawingMark>();
            // Entry.Marks must be non-null here; only Top and Left are copied, so closing can
            // detect position changes only.
            foreach (var mark in Entry.Marks)
            {
                orginalMarks.Add(new Mark(mark.Top, mark.Left));
            }
            Point = parameter.Point;
        }

        public override async Task Initialize()
        {
            await GetDrawing(Entry);
            await base.Initialize();
        }
        #endregion Prepare/Initialize

        #region Request

        public async Task<Drawing> GetDrawing(EntryWithDrawingPosition parameter, bool ForceRefresh = false)
        {
            // Loads only on the first call unless ForceRefresh is set; otherwise the cached
            // Drawing is returned unchanged.
            if (!Loaded || ForceRefresh)
            {
                if (parameter.Drawing != null)
                {
                    deltaUserDialogService.ShowLoading(maskType: MaskType.Black);
                    try
                    {
                        // Online the drawing, and its tiles unless all are stored, are fetched and
                        // stored; offline a drawing or tile not stored raises NotFoundOfflineException.
                        var drawing = await DrawingService.GetDrawingAsync(parameter.Project.Id, parameter.Drawing.Id, JalvaTro.Data.RequiredDataSource.ServerFirst);
                        // Only when some local data is missing are tiles fetched one by one,
                        // indices 0 to TilesCount - 1, so GetTile can later read them from Local;
                        // for example, TilesCount 4 requests 0, 1, 2, 3.
                        if (!await DrawingService.HasAllLocalData(drawing))
                            for (int i = 0; i < drawing.TilesCount; i++)
                                await DrawingService.GetDrawingTileAsync(drawing.ProjectId, drawing.Id, i, JalvaTro.Data.RequiredDataSource.ServerFirst);
                        Drawing = drawing;
                    }
                    catch (NotFoundOfflineException)
                    {
                        deltaUserDialogService.HideLoading();

                        await deltaUserDialogService.AlertAsync("Výkres není uložen pro práci offline*");
                        // On an offline miss, the view gets a null Drawing after the alert rather
                        // than an exception.
                        Drawing = null;
                    }

                    deltaUserDialogService.HideLoading();
                    await RaisePropertyChanged(() => Drawing);
                }
                else
                {
                    // With no drawing on the entry, Drawing is cleared and the change is still
                    // raised so the view updates.
                    Drawing = null;
                    await RaisePropertyChanged(() => Drawing);
                }
            }
            return Drawing;
        }


        public async Task<byte[]> GetTile(int index, Drawing drawing = null)
        {
            if (drawing == null)
            {
                drawing = Drawing;
            }
            // Reads the Local source only, so it depends on GetDrawing having stored the tiles;
            // with no drawing passed, Drawing must already be set.
            return await DrawingService.GetDrawingTileAsync(drawing.ProjectId, drawing.Id, index, JalvaTro.Data.RequiredDataSource.Local);
        }

        public void CenerToPoint()
        {
            // Raising CenterPosition makes the view reread Point, which Prepare set from the
            // navigation parameter.
            RaisePropertyChanged("CenterPosition");
        }
        #endregion Request

        #region Commands

        public IMvxAsyncCommand DrawingCloseCommandAsync { get; private set; }
        private async Task DrawingClose()
        {
            // Edited is recomputed only for new entries; for others it keeps its current value.
            if (this.Entry.EditState == EditState.New)
            {
                // A different count counts as an edit; with equal counts, marks are compared
                // pairwise by index, so the same positions in another order also set Edited, e.g.
                // swapping (Top 10, Left 5) and (Top 20, Left 8) mismatches at index 0.
                if (orginalMarks.Count != this.Entry.Marks.Count)
                {
                    Edited = true;
                }
                else
                {
                    for (int i = 0; i < orginalMarks.Count; i++)
                    {
                        if (orginalMarks[i].Left != Entry.Marks[i].Left ||
                            orginalMarks[i].Top != Entry.Marks[i].Top)
                        {
                            Edited = true;
                            break;
                        }
                    }
                }
            }
            // The caller receives the entry's live Marks collection, not the snapshot.
            await NavigationService.Close(
                   this, new DrawingViewModelResult
                   {
                       Marks = this.Entry.Marks,
                       Edited = this.Edited
                   });


        }
        #endregion Commands

    }

}

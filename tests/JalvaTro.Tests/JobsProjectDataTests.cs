/*
 * Covers data that belongs to a project rather than a diary: refusing to open a project whose
 * billing has expired, choosing a structure node for a new work entry, and picking, viewing and
 * marking a drawing for one. DialogCount and DialogsSince read the shared dialog record under its
 * lock, so a test can take a baseline and look only at the messages shown after it. Both
 * work-entry tests reach their detail screen through JobsDocumentTests' helpers and cancel it in
 * finally.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using GalroVan.Core.Classes;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Billing;
using System.Drawing;
using Android.Views;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Data;
using MvvmCross;
using Xunit;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsProjectDataTests
    {
        readonly AppFixture app;

        public JobsProjectDataTests(AppFixture app) { this.app = app; }

        static int DialogCount() { lock (UserDialogs.Shown) return UserDialogs.Shown.Count; }

        /// <summary>
        /// Returns the messages shown after the first count entries, in the order they were shown.
        /// </summary>
        static string[] DialogsSince(int count) { lock (UserDialogs.Shown) return UserDialogs.Shown.Skip(count).Select(d => d.Message).ToArray(); }

        /// <summary>
        /// Selecting the expired project must show the billing_trialExpired message, leave the
        /// diary-list view model as it was and open no billing screen.
        /// </summary>
        [Fact]
        public async Task AProjectWhoseBillingExpiredIsNotOpenedAndTheAlertNamesTheReason()
        {
            await app.OnUiThread();
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == "Old Warehouse") == true);
            var projects = app.Shown<ProjectsListViewModel>();
            // Captured before the selection. Assert.Same also passes when both values are null, so
            // the check only shows that no new diary list appeared.
            var diaryList = app.Shown<DiaryListViewModel>();
            var dialogs = DialogCount();

            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Name == "Old Warehouse"));

            Assert.Contains(CoreResourceManager.GetResourceString("billing_trialExpired"), DialogsSince(dialogs));
            Assert.Same(diaryList, app.Shown<DiaryListViewModel>());
            Assert.Null(app.Shown<BillingViewModel>());
        }

        [Fact]
        public async Task TheProjectsNodeTreeIsShownAndANodeIsChosenForAWorkEntry()
        {
            await app.OnUiThread();
            await JobsDocumentTests.OpenDiary(app);
            var work = await JobsDocumentTests.SectionPage<WorkDailyLogViewModel>(app);
            // On the work page, the base action opens the detail screen of a new work entry.
            var detail = await JobsDocumentTests.Opened<WorkDetailViewModel>(app, () => work.BaseActionCommand.ExecuteAsync());
            // The work entry's screen fetches the project's nodes and stores them as it opens; the tree reads the stored ones.
            await AppFixture.WaitUntil(() => detail.InitializeTask.IsCompleted);
            try
            {
                // The tree must have a single root with exactly two children, in this order.
                var tree = await JobsDocumentTests.Opened<StructureNodesTreeViewModel>(app, () => detail.SelectStructureNodeCommand.ExecuteAsync());
                await AppFixture.WaitUntil(() => tree.StructureNodesTree?.Count > 0);
                var root = Assert.Single(tree.StructureNodesTree);
                Assert.Equal("Building A", root.StructureNode.Name);
                Assert.Equal(new[] { "Ground floor", "First floor" }, root.SubFolder.Select(n => n.StructureNode.Name));

                // Choosing the second child must set the entry's node name to the path from the
                // root, joined with " / ".
                await tree.StructureNodeSelectedCommand.ExecuteAsync(root.SubFolder[1].StructureNode);
                await AppFixture.WaitUntil(() => detail.StructureNodeName != null);
                Assert.Equal("Building A / First floor", detail.StructureNodeName);
            }
            finally
            {
                // Closes the detail screen even when an assertion failed.
                await detail.DoButtonCancelClick();
            }
        }
    
        [Fact]
        public async Task TheProjectsDrawingsAreListedOneOpensFromItsStoredTilesAndAMarkIsSetOnAWorkEntry()
        {
            await app.OnUiThread();
            await JobsDocumentTests.OpenDiary(app);
            var work = await JobsDocumentTests.SectionPage<WorkDailyLogViewModel>(app);
            var detail = await JobsDocumentTests.Opened<WorkDetailViewModel>(app, () => work.BaseActionCommand.ExecuteAsync());
            try
            {
                Task adding = null;
                // The adding task is kept and awaited only after a drawing has been chosen, which
                // is when the detail screen records it.
                var drawings = await JobsDocumentTests.Opened<DrawingsListViewModel>(app, () => adding = detail.AddDrawingCommand.ExecuteAsync());
                // The wait also needs the loading indicator to be gone before the previews are
                // read.
                await AppFixture.WaitUntil(() => drawings.PreviewItems?.Count > 0 && !UserDialogs.IsLoading);
                Assert.Equal(new[] { "Ground floor plan", "First floor plan" }, drawings.PreviewItems.Select(d => d.Drawing.Caption));
                // Each preview's bytes must equal the server's Png image.
                Assert.All(drawings.PreviewItems, d => Assert.Equal(ApiServer.ApiServerHost.Png, d.ImageByteArray));
                var plan = drawings.PreviewItems[0].Drawing;
                await drawings.DrawingSelectedCommand.ExecuteAsync(drawings.PreviewItems[0]);
                await adding;
                Assert.True(detail.HasDrawing);
                Assert.Equal(plan.Id, detail._Entry.DrawingId);

                Task showing = null;
                // The position is passed as a fraction of the drawing, here its centre.
                var viewer = await JobsDocumentTests.Opened<DrawingViewModel>(app, () => showing = detail.ShowDrawingAtPositionCommand.ExecuteAsync(new PointF(0.5f, 0.5f)));
                await AppFixture.WaitUntil(() => viewer.Drawing != null);
                // The viewer reads its stored tiles; tile 5 is the server's.
                Assert.Equal(await Mvx.IoCProvider.Resolve<IDrawingApiService>().GetDrawingTileAsync(plan.ProjectId, plan.Id, 5), await viewer.GetTile(5));

                // a long press on the drawing sets a mark there
                var view = (Activity)app.Presenter.Shown.Last(v => v.ViewModel == viewer).View;
                var surface = view.FindViewById<JalvaTro.Droid.AlbetiaControls.DeltaDrawingView.DeltaDrawingView>(JalvaTro.Droid.Resource.Id.drawingView);
                // Laying the surface out at 400 by 300 gives it bounds, so the touch at (200, 150)
                // falls at its centre.
                surface.Layout(0, 0, 400, 300);
                surface.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 200, 150, 0));
                // The mark must appear while the touch is still down; the Up event below is sent
                // 600 ms after the Down.
                await AppFixture.WaitUntil(() => viewer.Entry.Marks.Count == 1);
                surface.OnTouchEvent(MotionEvent.Obtain(0, 600, MotionEventActions.Up, 200, 150, 0));
                await viewer.DrawingCloseCommandAsync.ExecuteAsync();
                await showing;
                var mark = Assert.Single(detail._Entry.Marks);
                // The mark's Left must be the touch's x minus CanvasPosX, both truncated to int.
                // With CanvasPosX at 20, for example, Left would be 180.
                Assert.Equal((int)(200 - surface.CanvasPosX), (int)mark.Left);
            }
            finally
            {
                await detail.DoButtonCancelClick();
            }
        }
    }
}

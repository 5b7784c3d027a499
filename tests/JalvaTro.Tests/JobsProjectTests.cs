using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using GalroVan.Core.Classes;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Billing;
using Plugin.InAppBilling;
using Xunit;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsProjectTests
    {
        readonly AppFixture app;

        public JobsProjectTests(AppFixture app) { this.app = app; }

        static int DialogCount() { lock (UserDialogs.Shown) return UserDialogs.Shown.Count; }

        static string[] DialogsSince(int count) { lock (UserDialogs.Shown) return UserDialogs.Shown.Skip(count).Select(d => d.Message).ToArray(); }

        [Fact]
        public async Task AProjectWhoseBillingExpiredIsNotOpenedAndTheAlertNamesTheReason()
        {
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == "Old Warehouse") == true);
            var projects = app.Shown<ProjectsListViewModel>();
            var diaryList = app.Shown<DiaryListViewModel>();
            var dialogs = DialogCount();

            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Name == "Old Warehouse"));

            Assert.Contains(CoreResourceManager.GetResourceString("billing_trialExpired"), DialogsSince(dialogs));
            Assert.Same(diaryList, app.Shown<DiaryListViewModel>());
            Assert.Null(app.Shown<BillingViewModel>());
            Assert.False(CrossInAppBilling.PurchasesSucceed);
            Assert.Empty(CrossInAppBilling.Owned.SelectMany(o => o.Value));
        }

        [Fact]
        public async Task TheProjectsNodeTreeIsShownAndANodeIsChosenForAWorkEntry()
        {
            await JobsDocumentTests.OpenDiary(app);
            var work = await JobsDocumentTests.SectionPage<WorkDailyLogViewModel>(app);
            var detail = await JobsDocumentTests.Opened<WorkDetailViewModel>(app, () => work.BaseActionCommand.ExecuteAsync());
            try
            {
                var tree = await JobsDocumentTests.Opened<StructureNodesTreeViewModel>(app, () => detail.SelectStructureNodeCommand.ExecuteAsync());
                await AppFixture.WaitUntil(() => tree.StructureNodesTree?.Count > 0);
                var root = Assert.Single(tree.StructureNodesTree);
                Assert.Equal("Building A", root.StructureNode.Name);
                Assert.Equal(new[] { "Ground floor", "First floor" }, root.SubFolder.Select(n => n.StructureNode.Name));

                await tree.StructureNodeSelectedCommand.ExecuteAsync(root.SubFolder[1].StructureNode);
                await AppFixture.WaitUntil(() => detail.StructureNodeName != null);
                Assert.Equal("Building A / First floor", detail.StructureNodeName);
            }
            finally
            {
                await detail.DoButtonCancelClick();
            }
        }
    }
}

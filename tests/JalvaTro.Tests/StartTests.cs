/*
 * Drives the app through the shared fixture: it checks the main and menu view models at startup,
 * signs in, runs project selection, then polls until the projects list is filled and checks for a
 * known project.
 */
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so they never use the fixture at the
    /// same time.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public async Task TheAppStartsOnHomeAndANewUserSignsInAndSeesTheProjects()
        {
            await app.OnUiThread();
            Assert.NotNull(app.Shown<MainViewModel>());
            Assert.NotNull(app.Shown<MenuViewModel>());
            var home = await app.SignedInHome();

            await home.SelectProjectCommand.ExecuteAsync();
            // Null-conditionals keep this condition false until the list view model and its
            // collection both exist.
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Count > 0);
            var names = app.Shown<ProjectsListViewModel>().FilteredProjects.Select(p => p.Name).ToList();
            Assert.Contains("Riverside Apartments", names);
            Assert.NotNull(await app.Home());
        }
    }
}

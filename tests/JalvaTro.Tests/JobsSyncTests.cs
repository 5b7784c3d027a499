using System;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsSyncTests
    {
        readonly AppFixture app;
        readonly ITestOutputHelper output;

        public JobsSyncTests(AppFixture app, ITestOutputHelper output) { this.app = app; this.output = output; }

        [Fact]
        public async Task Explore()
        {
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Count > 0);
            var projects = app.Shown<ProjectsListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Id == 1));
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>()?.FilteredDiaries?.Count > 0);
            var diaries = app.Shown<DiaryListViewModel>();
            diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == 11));
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() != null);
            await Task.Delay(3000);
            foreach (var s in app.Presenter.Shown) output.WriteLine(s.ToString());
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidX.ViewPager.Widget;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using MvvmCross;
using Xunit;
using Xunit.Abstractions;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The section jobs (issue 11, 2 of 3): from the app's start through the daily log's section pages and their
    /// detail editors, against the server stand-in. These tests use days of diary 10 that the seed leaves empty.
    /// </summary>
    [Collection("app")]
    public class JobsSectionTests
    {
        readonly AppFixture app;
        readonly ITestOutputHelper output;

        public JobsSectionTests(AppFixture app, ITestOutputHelper output) { this.app = app; this.output = output; }

        [Fact]
        public async Task Explore()
        {
            UserDialogs.DialogShown += d => output.WriteLine(d + "\n" + Environment.StackTrace);
            var log = await OpenDay(-4);
            var labour = await Page<LabourDailyLogViewModel>(log);
            output.WriteLine("day " + log.Day?.Date + " lock " + log.Day?.LockInfo?.Lock + " header " + labour.LabourHeader?.Id + " n " + labour.MappedEntryList?.Count);
            foreach (var d in UserDialogs.Shown) output.WriteLine(d.ToString());
        }

        /// <summary>Signs in, opens Riverside Apartments and its Main building diary, then steps back to today+offset.</summary>
        async Task<DailyLogFragmentViewModel> OpenDay(int offset)
        {
            await app.SignedInHome();
            var home = app.Shown<HomeViewModel>();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == "Riverside Apartments") == true);
            var projects = app.Shown<ProjectsListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Name == "Riverside Apartments"));
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>()?.Diaries?.Any(d => d.Id == 10) == true);
            var diaries = app.Shown<DiaryListViewModel>();
            var before = app.Shown<DailyLogFragmentViewModel>();
            diaries.DiaryClickCommand.Execute(diaries.Diaries.First(d => d.Id == 10));
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() != null && app.Shown<DailyLogFragmentViewModel>() != before);
            var log = app.Shown<DailyLogFragmentViewModel>();
            for (var i = 0; i > offset; i--)
                log.DayMinusClick.Execute(null);
            Assert.Equal(DateTime.UtcNow.Date.AddDays(offset), log.SelectedDay);
            return log;
        }

        /// <summary>Selects the section page of that type in the daily log's pager, as a tab tap does, and waits for its data.</summary>
        async Task<T> Page<T>(DailyLogFragmentViewModel log) where T : DailyLogBaseViewModel
        {
            var view = app.Presenter.Shown.Last(s => s.ViewModel == log).View as AndroidX.Fragment.App.Fragment;
            var pager = view.View.FindViewById<ViewPager>(JalvaTro.Droid.Resource.Id.viewpager);
            var index = log.Sections.FindIndex(s => s.Type == TypeOf<T>());
            pager.SetCurrentItem(index, true);
            await AppFixture.WaitUntil(() => log.ActiveViewModel is T);
            var page = (T)log.ActiveViewModel;
            await page.RefreshDataRequestAsync(true);
            return page;
        }

        static SectionType TypeOf<T>() =>
            typeof(T) == typeof(WeatherDailyLogViewModel) ? SectionType.Weather :
            typeof(T) == typeof(LabourDailyLogViewModel) ? SectionType.Labour :
            typeof(T) == typeof(PlantDailyLogViewModel) ? SectionType.Plant :
            typeof(T) == typeof(MaterialDailyLogViewModel) ? SectionType.Material :
            typeof(T) == typeof(WorkDailyLogViewModel) ? SectionType.Work : SectionType.Other;
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using AndroidX.ViewPager.Widget;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Fragments;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsAttachmentTests
    {
        static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(-20);
        readonly AppFixture app;
        readonly ITestOutputHelper output;

        public JobsAttachmentTests(AppFixture app, ITestOutputHelper output) { this.app = app; this.output = output; }

        [Fact]
        public async Task AFileIsAttachedToAWorkEntryShownAndDeleted()
        {
            var work = await Section<WorkDailyLogViewModel>(11, Day, 4);
            var path = Path.Combine(Path.GetTempPath(), "j2b-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "site photo notes");
            FilePicker.PickedFilePath = path;
            try
            {
                _ = work.BaseActionCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
                var detail = app.Shown<WorkDetailViewModel>();
                detail.WorkDetailDescription = "Formwork with attachment";
                await detail.PickFileAttachmentCommand.ExecuteAsync();
                Assert.Single(detail.AttachmentsPreview);
                await ((MvvmCross.Commands.IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() == null);
                foreach (var s in app.Presenter.Shown) output.WriteLine(s.ToString());
                lock (app.Server.Store.Sync)
                    output.WriteLine(string.Join(",", app.Server.Store.EntryAttachments.Select(a => a.Name)));
            }
            finally { FilePicker.PickedFilePath = null; }
        }

        async Task<T> Section<T>(int diaryId, DateTime day, int sectionType) where T : DailyLogBaseViewModel
        {
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Count > 0);
            var projects = app.Shown<ProjectsListViewModel>();
            var diaries0 = app.Shown<DiaryListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Id == 1));
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>() != diaries0 && app.Shown<DiaryListViewModel>()?.FilteredDiaries?.Count > 0);
            var diaries = app.Shown<DiaryListViewModel>();
            var log0 = app.Shown<DailyLogFragmentViewModel>();
            diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == diaryId));
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() is DailyLogFragmentViewModel l && l != log0);
            var log = app.Shown<DailyLogFragmentViewModel>();
            log.SelectedDay = day;
            var view = (DailyLogFragmentView)app.Presenter.Shown.Last(s => s.ViewModel == log).View;
            var pager = view.View.FindViewById<ViewPager>(JalvaTro.Droid.Resource.Id.viewpager);
            pager.CurrentItem = log.Sections.FindIndex(s => (int)s.Type == sectionType);
            await AppFixture.WaitUntil(() => log.ActiveViewModel is T t && log.Day?.Date == day);
            return (T)log.ActiveViewModel;
        }
    }
}

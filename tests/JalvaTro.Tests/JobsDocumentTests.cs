/*
 * Drives the diary documents screens end to end through their view models and Android views,
 * checking the results against the in-process server's store. OpenDiary, SectionPage and Opened
 * are helpers the other test classes also call. OpenDiary walks from the signed-in home through
 * the projects and diary lists. SectionPage makes one daily-log section page current in its pager.
 * Opened starts a navigating command without awaiting it, then waits for a new view model of the
 * wanted type to be shown. Each test restores the store data, picker path or dialog answers it
 * changed in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.ViewModels;
using GalroVan.Data.Models;
using JalvaTro.Core.ViewModels;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The "app" collection makes these tests share one AppFixture instance with the other classes
    /// in it, and keeps them from running in parallel with those classes.
    /// </summary>
    [Collection("app")]
    public class JobsDocumentTests
    {
        /// <summary>
        /// The shared fixture: its server store, shown screens and dialog record carry over from
        /// test to test, so whatever a test adds it must take away again.
        /// </summary>
        readonly AppFixture app;

        public JobsDocumentTests(AppFixture app) { this.app = app; }

        /// <summary>Home, the project chosen in the projects list, its diary opened through the list's own commands.</summary>
        internal static async Task<DailyLogFragmentViewModel> OpenDiary(AppFixture app, string project = "Riverside Apartments", string diary = "Main building")
        {
            // Every step goes through the screens' own commands, so navigation and loading run as
            // they do for a user.
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            // The projects list loads asynchronously. The == true turns the null-propagated result
            // into false while the screen or its filtered list is still missing.
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == project) == true);
            var projects = app.Shown<ProjectsListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Name == project));
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>()?.FilteredDiaries?.Any(d => d.Name == diary) == true);
            var diaries = app.Shown<DiaryListViewModel>();
            // The daily log shown before the click, possibly left over from an earlier test, so
            // the wait below accepts only a newly shown one.
            var before = app.Shown<DailyLogFragmentViewModel>();
            // The command runs through Execute rather than ExecuteAsync, so nothing here waits for
            // the navigation; the wait on the next line covers that.
            diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Name == diary));
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() is var log && log != null && log != before);
            return app.Shown<DailyLogFragmentViewModel>();
        }

        /// <summary>The daily log's page of that section type, made current in its view pager as a tap on its tab does.</summary>
        internal static async Task<T> SectionPage<T>(AppFixture app) where T : DailyLogBaseViewModel
        {
            // Assigned inside the wait predicate, so the predicate's last successful run leaves it
            // pointing at the adapter that held the wanted page.
            JalvaTro.Droid.Fragments.DeltaMvxFragmentPagerAdapter adapter = null;
            // On each poll this finds the most recently shown daily-log screen, its fragment's
            // view pager and that pager's adapter. It succeeds only once the adapter holds a
            // fragment whose view model is T. A missing link at any step yields null, and so
            // false.
            await AppFixture.WaitUntil(() => (adapter = app.Presenter.Shown.LastOrDefault(s => s.ViewModel is DailyLogFragmentViewModel)?.View is AndroidX.Fragment.App.Fragment f
                ? f.View?.FindViewById<AndroidX.ViewPager.Widget.ViewPager>(JalvaTro.Droid.Resource.Id.viewpager)?.Adapter as JalvaTro.Droid.Fragments.DeltaMvxFragmentPagerAdapter : null)
                ?.Fragments.Any(i => i.ViewModel is T) == true);
            // The pager is looked up again by the same path, because the predicate kept only the
            // adapter.
            var pager = ((AndroidX.Fragment.App.Fragment)app.Presenter.Shown.Last(s => s.ViewModel is DailyLogFragmentViewModel).View).View.FindViewById<AndroidX.ViewPager.Widget.ViewPager>(JalvaTro.Droid.Resource.Id.viewpager);
            // FindIndex and First below use the same test, so the page made current and the view
            // model returned are the same fragment's.
            pager.CurrentItem = adapter.Fragments.FindIndex(i => i.ViewModel is T);
            return (T)adapter.Fragments.First(i => i.ViewModel is T).ViewModel;
        }

        /// <summary>Starts a command that opens a screen and waits for that screen (a new one of its type).</summary>
        internal static async Task<T> Opened<T>(AppFixture app, Func<Task> open) where T : class, IMvxViewModel
        {
            // The instance of T already shown, if any, so the wait needs a different one.
            var before = app.Shown<T>();
            // The command's task is discarded and not awaited. Callers that need it assign it
            // inside the lambda and await it only after closing the opened screen, as the edit and
            // drawing tests do.
            _ = open();
            await AppFixture.WaitUntil(() => app.Shown<T>() is var vm && vm != null && vm != before);
            return app.Shown<T>();
        }

        /// <summary>
        /// Opens the default diary, then the documents list through the menu's command, and returns
        /// once the list reports Loaded.
        /// </summary>
        async Task<DiaryDocumentsListViewModel> DocumentsList()
        {
            await OpenDiary(app);
            var list = await Opened<DiaryDocumentsListViewModel>(app, () => app.Shown<MenuViewModel>().DiaryDocumetsCommand.ExecuteAsync());
            await AppFixture.WaitUntil(() => list.Loaded);
            return list;
        }

        /// <summary>
        /// Creates one document for each DocumentType value, each with the same picked file
        /// attached. It then checks their order under type headers, edits one, deletes them all and
        /// confirms the server no longer holds them.
        /// </summary>
        [Fact]
        public async Task ADocumentOfEachKindIsCreatedWithAnAttachmentEditedListedByTypeAndDeleted()
        {
            // Every test starts with this call before it touches view models or Android views.
            await app.OnUiThread();
            var list = await DocumentsList();
            Assert.True(list.CanCreate);
            var view = (Android.App.Activity)app.Presenter.Shown.Last(v => v.ViewModel == list).View;
            // With CanCreate true, the list's activity must show its floating action menu; the
            // read-only test expects Gone.
            Assert.Equal(Android.Views.ViewStates.Visible, view.FindViewById<Android.Views.View>(JalvaTro.Droid.Resource.Id.fab_menu).Visibility);
            // A fresh Guid in the name keeps repeated runs from sharing a file. Its text is
            // compared below with the attachment bytes the server stored.
            var file = Path.Combine(Path.GetTempPath(), "jobs3-doc-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "attached text");
            // The path the picker hands back when AddAttachmentCommand asks for a file; it is
            // cleared in finally.
            FilePicker.PickedFilePath = file;
            // Six hex characters of a new Guid, for example "jobs3 1a2b3c", mark this run's
            // documents, so the checks and the cleanup touch only them.
            var tag = "jobs3 " + Guid.NewGuid().ToString("N").Substring(0, 6);
            try
            {
                // Enum.GetValues returns the values in ascending order of their underlying
                // numbers, and the ordering check below relies on that.
                foreach (var type in Enum.GetValues(typeof(DocumentType)).Cast<DocumentType>())
                {
                    var doc = await Opened<DiaryDocumentViewModel>(app, () => list.AddDiaryDocumentCommand.ExecuteAsync(type));
                    // The subject is the tag plus the type's name, for example "jobs3 1a2b3c
                    // Other", so the wait can find this exact document.
                    doc.Subject = tag + " " + type;
                    await doc.AddAttachmentCommand.ExecuteAsync();
                    // The single picked file must be the only attachment.
                    Assert.Single(doc.Attachments);
                    await doc.ButtonOKCommand.ExecuteAsync();
                    // Saving reloads the list, so the wait needs both a finished load and the new
                    // subject.
                    await AppFixture.WaitUntil(() => list.Loaded && list.DiaryDocuments.Any(d => d.Subject == tag + " " + type));
                }
                // Header rows are excluded, leaving only the documents this run created.
                var mine = list.DiaryDocuments.Where(d => !d.IsHeaderViewItem && d.Subject.StartsWith(tag)).ToList();
                // Assert.Equal compares the two sequences element by element, so the listed
                // documents must appear in enum order, one for each type.
                Assert.Equal(Enum.GetValues(typeof(DocumentType)).Cast<DocumentType>(), mine.Select(d => d.Type));
                Assert.All(mine, d => Assert.Equal("attached text", System.Text.Encoding.UTF8.GetString(app.Server.Store.DocumentAttachments.Single(a => a.OwnerId == d.Id).Data)));
                // a header before each type, the type's documents after it
                var rows = list.DiaryDocuments.ToList();
                // For each document, the last header among the rows above it must carry the
                // document's type. If no header precedes it, Last throws and the test fails.
                Assert.All(mine, d => Assert.True(rows.Take(rows.IndexOf(d)).Last(r => r.IsHeaderViewItem).Type == d.Type));

                Task selected = null;
                // The command's task is kept in selected and awaited only once OK has closed the
                // editor.
                var edited = await Opened<DiaryDocumentViewModel>(app, () => selected = list.DocumentSelectedCommand.ExecuteAsync(mine[0]));
                edited.Subject = tag + " edited";
                await edited.ButtonOKCommand.ExecuteAsync();
                await selected;
                await AppFixture.WaitUntil(() => list.Loaded && list.DiaryDocuments.Any(d => d.Subject == tag + " edited"));

                // Confirm dialogs now answer yes, so each delete goes ahead.
                UserDialogs.ConfirmAnswer = true;
                // The list is copied first, because every delete reloads DiaryDocuments while the
                // loop is still running.
                foreach (var d in list.DiaryDocuments.Where(d => !d.IsHeaderViewItem && d.Subject.StartsWith(tag)).ToList())
                {
                    await list.DeleteDocumentCommand.ExecuteAsync(d);
                    // The wait ends once no non-header row carries the deleted Id.
                    await AppFixture.WaitUntil(() => list.Loaded && list.DiaryDocuments.All(x => x.Id != d.Id || x.IsHeaderViewItem));
                }
                // The deletes must also have reached the server's store, not just the list.
                Assert.DoesNotContain(app.Server.Store.Documents, d => d.Subject?.StartsWith(tag) == true);
            }
            finally
            {
                // The cleanup runs even when an assertion fails. It clears the picker, removes the
                // temp file and drops any tagged documents still left in the store.
                FilePicker.PickedFilePath = null;
                File.Delete(file);
                app.Server.Store.Documents.RemoveAll(d => d.Subject?.StartsWith(tag) == true);
            }
        }
    
        /// <summary>
        /// Seeds one document in diary 10 and marks that diary read-only for documents in the
        /// store. The list must then report CanCreate false, hide the action menu, and ignore a
        /// delete without showing any dialog.
        /// </summary>
        [Fact]
        public async Task WhenTheServerSaysCanCreateFalseAddingIsHiddenAndDeletingRefused()
        {
            await app.OnUiThread();
            var s = app.Server.Store;
            // NextId supplies an Id the store has not handed out yet, so the lookups below find
            // only this document.
            var doc = new GalroVan.Data.DiaryDocumentResponseModel { DiaryId = 10, Id = s.NextId(), Type = 1, ItemNumber = 900, Subject = "jobs3 read-only", AuthorId = 1 };
            // Both changes are made under s.Sync, the lock the other tests also take around store
            // changes.
            lock (s.Sync) { s.Documents.Add(doc); s.DocumentsReadOnlyDiaries.Add(10); }
            try
            {
                var list = await DocumentsList();
                await AppFixture.WaitUntil(() => list.DiaryDocuments.Any(d => d.Id == doc.Id));
                Assert.False(list.CanCreate);
                var view = (Android.App.Activity)app.Presenter.Shown.Last(v => v.ViewModel == list).View;
                Assert.Equal(Android.Views.ViewStates.Gone, view.FindViewById<Android.Views.View>(JalvaTro.Droid.Resource.Id.fab_menu).Visibility);

                // The dialog count before the delete. An equal count afterwards shows that neither
                // a confirm nor an error was shown.
                var dialogs = UserDialogs.Shown.Count;
                await list.DeleteDocumentCommand.ExecuteAsync(list.DiaryDocuments.First(d => d.Id == doc.Id));
                Assert.Contains(doc, s.Documents);
                Assert.Equal(dialogs, UserDialogs.Shown.Count);
            }
            finally
            {
                // The same lock undoes both changes, so later tests see diary 10 writable again.
                lock (s.Sync) { s.Documents.Remove(doc); s.DocumentsReadOnlyDiaries.Remove(10); }
            }
        }
    
        /// <summary>
        /// Saves a new document with no subject. The server's validation message must appear, and
        /// the editor must stay open until a confirmed second OK drops the changes without adding
        /// anything to the store.
        /// </summary>
        [Fact]
        public async Task ADocumentTheServerRefusesShowsItsMessageStaysOpenUntilTheChangesAreDropped()
        {
            await app.OnUiThread();
            var list = await DocumentsList();
            // The store's document count before the attempt; it must be the same afterwards.
            var count = app.Server.Store.Documents.Count;
            var doc = await Opened<DiaryDocumentViewModel>(app, () => list.AddDiaryDocumentCommand.ExecuteAsync(DocumentType.Other));
            var dialogs = UserDialogs.Shown.Count;
            try
            {
                // When the confirm that follows the refused save is answered no, the editor stays
                // open. Answered yes below, the changes are dropped and the editor closes.
                UserDialogs.ConfirmAnswer = false;
                await doc.ButtonOKCommand.ExecuteAsync();
                // Only the dialogs shown since the baseline are searched, and the record is read
                // under its own lock.
                lock (UserDialogs.Shown)
                    Assert.Contains(UserDialogs.Shown.Skip(dialogs), d => d.Message.Contains("The Subject field is required."));
                // The exact same editor instance must still be the one shown.
                Assert.Same(doc, app.Shown<DiaryDocumentViewModel>());

                UserDialogs.ConfirmAnswer = true;
                await doc.ButtonOKCommand.ExecuteAsync();
                // Closing is complete once another screen, or none, is the DiaryDocumentViewModel
                // shown.
                await AppFixture.WaitUntil(() => app.Shown<DiaryDocumentViewModel>() != doc);
                Assert.Equal(count, app.Server.Store.Documents.Count);
            }
            finally
            {
                // Restores the yes answer, which the delete steps in the first test depend on.
                UserDialogs.ConfirmAnswer = true;
            }
        }
    }
}

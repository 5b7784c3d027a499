/*
 * Runs each section page of a diary's daily log through its editing jobs against the server's
 * store: weather rows and their import, labour, plant and material entries with autocomplete
 * lookups, work entries with a cost estimate item and a structure node, other entries with
 * categories and replies, saving while offline, and leaving other authors' entries alone. JobSteps
 * supplies the chain each test follows: OpenDay signs in, picks a project and diary and steps back
 * to a day, Page selects a section page and waits for its data, Detail opens an editor and hands
 * back the command's task, and Ok presses the editor's OK button. Assertions read the server's
 * records through ServerEntries and ServerHeader, both taken under the store's Sync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidX.ViewPager.Widget;
using ApiServer;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.Connectivity;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The section jobs: from the app's start through the daily log's section pages and their
    /// detail editors, against the server stand-in. These tests use days of diary 10 that the seed leaves empty.
    /// </summary>
    [Collection("app")]
    public class JobsSectionTests
    {
        readonly AppFixture app;
        public JobsSectionTests(AppFixture app) { this.app = app; }

        [Fact]
        public async Task AWeatherHeaderIsCreatedAndEditedAndImportFillsADay()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var weather = await app.Page<WeatherDailyLogViewModel>(log);
            // The section id is kept for reading the server's records of this section.
            var section = weather.Section.Id;
            // An empty day still lists weather rows for the hours 7, 12 and 17.
            Assert.Equal(new[] { 7, 12, 17 }, weather.EntryList.Select(e => e.Time));

            // Opens the editor for the second row, the 12 o'clock one; closed ends once the editor
            // has closed.
            var (detail, closed) = await app.Detail<WeatherDetailViewModel>(() => weather.ItemClickedCommand.ExecuteAsync(weather.EntryList[1]));
            detail.WeatherDetailTemperature = 11.5;
            // Picks the third weather type in the editor's list.
            detail.SelectedType = detail.WeatherTypeList[2];
            await JobSteps.Ok(detail);
            await closed;
            // Once the editor has closed, the first save has created the day's header on the
            // server with the 12 o'clock temperature.
            var header = app.ServerHeader(section, log.SelectedDay);
            Assert.Equal(11.5, (double)header.WeatherEntries.Single(e => (int)e["time"] == 12)["temperature"]);

            (detail, closed) = await app.Detail<WeatherDetailViewModel>(() => weather.ItemClickedCommand.ExecuteAsync(weather.EntryList.Single(e => e.Time == 17)));
            detail.WeatherDetailTemperature = -2;
            await JobSteps.Ok(detail);
            await closed;
            // The second save updates the same header instead of creating another one.
            Assert.Equal(header.Id, app.ServerHeader(section, log.SelectedDay).Id);
            // header is the record read before the second save, so this check passes only if the
            // server changed that record in place.
            Assert.Equal(-2, (double)header.WeatherEntries.Single(e => (int)e["time"] == 17)["temperature"]);
            // The page keeps the 12 o'clock value after the other row's save.
            Assert.Equal(11.5, weather.EntryList.Single(e => e.Time == 12).Temperature);

            // The next day, three back, has no weather header yet.
            log.DayPlusClick.Execute(null);
            // Waits for the page to reload and for the loading dialog to go away.
            await AppFixture.WaitUntil(() => weather.Loaded && !UserDialogs.IsLoading);
            Assert.Null(app.ServerHeader(section, log.SelectedDay));
            // On a day with no header, BaseActionCommand imports weather: the server then has a
            // header with entries and every row shows a temperature.
            await weather.BaseActionCommand.ExecuteAsync();
            Assert.NotEmpty(app.ServerHeader(section, log.SelectedDay).WeatherEntries);
            Assert.All(weather.EntryList, e => Assert.NotNull(e.Temperature));
        }

        [Fact]
        public async Task LabourEntriesAreAddedEditedAndDeletedWithLookupsAndHistory()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            var date = log.SelectedDay;

            // BaseActionCommand on the labour page opens an empty entry editor.
            var (detail, closed) = await app.Detail<LabourDetailViewModel>(() => labour.BaseActionCommand.ExecuteAsync());
            // The hint is set inside the wait's condition, so it is set again on every poll until
            // the profession suggestions include Carpenter.
            await AppFixture.WaitUntil(() => { detail.CurrentTextHint2 = "Car"; return detail.AutoCompleteSuggestions2.Any(t => t.Text == "Carpenter"); });
            detail.CurrentTextHintLabourEntry = "Petr";
            // Typing part of a name must offer a matching name suggestion.
            await AppFixture.WaitUntil(() => detail.AutoCompleteSuggestionsLabourEntry.Any(h => h.Name == "Petr Dvorak"));
            // An empty name is refused: OK leaves the editor open and nothing reaches the server.
            detail.LabourDetailName = "";
            await JobSteps.Ok(detail);
            Assert.False(closed.IsCompleted);
            Assert.Empty(app.ServerEntries(labour.Section.Id, date));
            detail.LabourDetailName = "Jana Kralova";
            detail.LabourDetailProfession = "Carpenter";
            // With a name and a profession the save goes through and the editor closes.
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<LabourDetailViewModel>(() => labour.BaseActionCommand.ExecuteAsync());
            detail.LabourDetailName = "Josef Novy";
            // A second entry, with 4 hours, to be edited below.
            detail.LabourDetailHours = 4;
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<LabourDetailViewModel>(() => labour.ItemClickedCommand.ExecuteAsync(labour.MappedEntryList.First(i => i.TextField1 == "Josef Novy")));
            // Reopening the saved entry shows its stored hours, so the editor is filled from the
            // entry.
            Assert.Equal(4, detail.LabourDetailHours);
            detail.LabourDetailQuantity = 3;
            await JobSteps.Ok(detail);
            await closed;

            await Task.Delay(100); // a long press comes after the page is back (its view listens 10 ms after resuming)
            // The filter narrows MappedEntryList to the first entry before the long press selects
            // it.
            labour.FilterQuery = "Jana";
            labour.ItemLongClickedCommand.Execute(labour.MappedEntryList.First(i => i.TextField1 == "Jana Kralova"));
            // DeleteSelected returns how many entries it removed, one here.
            Assert.Equal(1, await labour.DeleteSelected(labour.GetSelectedIdList().ToList()));
            // A delete under a filter leaves the list once the filter is cleared.
            labour.FilterQuery = null;
            Assert.Equal(new[] { "Josef Novy" }, labour.MappedEntryList.Select(i => i.TextField1));

            // The list deletes locally first; the section's next refresh sends the delete to the server.
            await labour.ForceRefreshCommand.ExecuteAsync();
            // After the refresh the list still shows only the second entry.
            Assert.Equal(new[] { "Josef Novy" }, labour.MappedEntryList.Select(i => i.TextField1));
            // Assert.Single checks that exactly one entry is left on the server and returns it.
            var left = Assert.Single(app.ServerEntries(labour.Section.Id, date));
            Assert.Equal("Josef Novy", (string)left.Data["name"]);
            // The quantity set in the edit reached the server on that same entry.
            Assert.Equal(3, (double)left.Data["quantity"]);
        }

        [Fact]
        public async Task PlantEntriesAreAddedEditedAndDeletedWithCrewsAndHistory()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var plant = await app.Page<PlantDailyLogViewModel>(log);
            var date = log.SelectedDay;

            // The plant page follows the same steps as the labour page, with crews in place of
            // professions.
            var (detail, closed) = await app.Detail<PlantDetailViewModel>(() => plant.BaseActionCommand.ExecuteAsync());
            // Polls with the hint set on every try until crew suggestions include Crew B.
            await AppFixture.WaitUntil(() => { detail.CurrentTextHint2 = "Crew"; return detail.AutoCompleteSuggestions2.Any(t => t.Text == "Crew B"); });
            detail.CurrentTextHintPlantEntry = "Exc";
            await AppFixture.WaitUntil(() => detail.AutoCompleteSuggestionsPlantEntry.Any(h => h.Name == "Excavator CAT 320"));
            // A nameless entry is kept out again: the editor stays open and the server gets
            // nothing.
            detail.PlantDetailName = "";
            await JobSteps.Ok(detail);
            Assert.False(closed.IsCompleted);
            Assert.Empty(app.ServerEntries(plant.Section.Id, date));
            detail.PlantDetailName = "Crane Liebherr";
            detail.PlantDetailCrew = "Crew B";
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<PlantDetailViewModel>(() => plant.BaseActionCommand.ExecuteAsync());
            // A second entry with only a name, which is deleted below.
            detail.PlantDetailName = "Dumper";
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<PlantDetailViewModel>(() => plant.ItemClickedCommand.ExecuteAsync(plant.MappedEntryList.First(i => i.TextField1 == "Crane Liebherr")));
            // The crew saved at creation is read back into the editor.
            Assert.Equal("Crew B", detail.PlantDetailCrew);
            detail.PlantDetailHours = 5;
            await JobSteps.Ok(detail);
            await closed;

            await Task.Delay(100); // a long press comes after the page is back (its view listens 10 ms after resuming)
            // No filter is set here, so the long press selects straight from the full list.
            plant.ItemLongClickedCommand.Execute(plant.MappedEntryList.First(i => i.TextField1 == "Dumper"));
            Assert.Equal(1, await plant.DeleteSelected(plant.GetSelectedIdList().ToList()));
            // This refresh sends the local delete to the server.
            await plant.ForceRefreshCommand.ExecuteAsync();

            Assert.Equal(new[] { "Crane Liebherr" }, plant.MappedEntryList.Select(i => i.TextField1));
            var left = Assert.Single(app.ServerEntries(plant.Section.Id, date));
            // The remaining server entry keeps its crew and has the 5 hours of the edit.
            Assert.Equal("Crew B", (string)left.Data["crew"]);
            Assert.Equal(5, (double)left.Data["hours"]);
        }

        [Fact]
        public async Task MaterialEntriesAreAddedEditedAndDeletedWithUnitsAndHistory()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var material = await app.Page<MaterialDailyLogViewModel>(log);
            var date = log.SelectedDay;

            var (detail, closed) = await app.Detail<MaterialDetailViewModel>(() => material.BaseActionCommand.ExecuteAsync());
            // The unit hint "m" must bring up m3 among the unit suggestions.
            await AppFixture.WaitUntil(() => { detail.CurrentTextHint3 = "m"; return detail.AutoCompleteSuggestions3.Any(t => t.Text == "m3"); });
            detail.CurrentTextHintMaterialEntry = "Conc";
            await AppFixture.WaitUntil(() => detail.AutoCompleteSuggestionsMaterialEntry.Any(h => h.Name == "Concrete C25/30"));
            detail.MaterialDetailName = "";
            await JobSteps.Ok(detail);
            Assert.False(closed.IsCompleted);
            Assert.Empty(app.ServerEntries(material.Section.Id, date));
            // The first entry has unit t and quantity 2.
            detail.MaterialDetailName = "Sand";
            detail.MaterialDetailUnit = "t";
            detail.MaterialDetailQuantity = 2;
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<MaterialDetailViewModel>(() => material.BaseActionCommand.ExecuteAsync());
            detail.MaterialDetailName = "Gravel";
            await JobSteps.Ok(detail);
            await closed;

            (detail, closed) = await app.Detail<MaterialDetailViewModel>(() => material.ItemClickedCommand.ExecuteAsync(material.MappedEntryList.First(i => i.TextField1 == "Sand")));
            Assert.Equal("t", detail.MaterialDetailUnit);
            detail.MaterialDetailUnit = "m3";
            await JobSteps.Ok(detail);
            await closed;

            await Task.Delay(100); // a long press comes after the page is back (its view listens 10 ms after resuming)
            material.ItemLongClickedCommand.Execute(material.MappedEntryList.First(i => i.TextField1 == "Gravel"));
            Assert.Equal(1, await material.DeleteSelected(material.GetSelectedIdList().ToList()));
            await material.ForceRefreshCommand.ExecuteAsync();

            Assert.Equal(new[] { "Sand" }, material.MappedEntryList.Select(i => i.TextField1));
            var left = Assert.Single(app.ServerEntries(material.Section.Id, date));
            Assert.Equal("m3", (string)left.Data["unit"]);
            // The quantity 2 set at creation survives the unit change.
            Assert.Equal(2, (double)left.Data["quantity"]);
        }

        [Fact]
        public async Task AWorkEntryWithUnitCostEstimateItemAndStructureNodeIsAddedAndEdited()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var work = await app.Page<WorkDailyLogViewModel>(log);

            var (detail, closed) = await app.Detail<WorkDetailViewModel>(() => work.BaseActionCommand.ExecuteAsync());
            // A work entry gets a description, a unit and quantity, a cost estimate item and a
            // structure node.
            detail.WorkDetailDescription = "Walls plastered";
            await AppFixture.WaitUntil(() => { detail.CurrentTextHint2 = "m"; return detail.AutoCompleteSuggestions2.Any(t => t.Text == "m2"); });
            detail.WorkDetailUnit = "m2";
            detail.WorkDetailQuantity = 40;
            // Cost estimate suggestions are polled for the same way, until Concrete slab is
            // offered.
            await AppFixture.WaitUntil(() => { detail.CurrentTextHintCostEstimateItem = "Conc"; return detail.AutoCompleteSuggestionsCostEstimateItem.Any(c => c.Name == "Concrete slab"); });
            // The view's autocomplete binding sets the chosen item.
            typeof(WorkDetailViewModel).GetProperty(nameof(WorkDetailViewModel.SelectedObjectCostEstimateItem))
                .SetValue(detail, detail.AutoCompleteSuggestionsCostEstimateItem.First(c => c.Name == "Concrete slab"));
            // Detail also serves the structure node tree: picked is the select command's task,
            // which ends once a node is chosen and the tree closes.
            var (tree, picked) = await app.Detail<StructureNodesTreeViewModel>(() => detail.SelectStructureNodeCommand.ExecuteAsync());
            // Waits until the tree has loaded node 2.
            await AppFixture.WaitUntil(() => tree.StructureNodes?.Any(n => n.Id == 2) == true);
            await tree.StructureNodeSelectedCommand.ExecuteAsync(tree.StructureNodes.First(n => n.Id == 2));
            await picked;
            // The chosen node's name is shown as a path of its levels.
            Assert.Equal("Building A / Ground floor", detail.StructureNodeName);
            await JobSteps.Ok(detail);
            await closed;

            var entry = Assert.Single(app.ServerEntries(work.Section.Id, log.SelectedDay));
            // The server entry carries cost estimate item id 3 and structure node id 2 from the
            // two choices.
            Assert.Equal(("Walls plastered", "m2", 3, 2), ((string)entry.Data["description"], (string)entry.Data["unit"], (int)entry.Data["costEstimateItemId"], (int)entry.Data["structureNodeId"]));

            (detail, closed) = await app.Detail<WorkDetailViewModel>(() => work.ItemClickedCommand.ExecuteAsync(work.MappedEntryList.Single(i => i.TextField1 == "Walls plastered")));
            // Reopening the entry shows the saved unit m2.
            Assert.Equal("m2", detail.WorkDetailUnit);
            detail.WorkDetailQuantity = 45;
            // An update refused offline keeps the entry in the day's list and the screen open.
            CrossConnectivity.SetConnected(false);
            // Connectivity is set back in finally even if Ok throws.
            try { await JobSteps.Ok(detail); }
            finally { CrossConnectivity.SetConnected(true); }
            Assert.False(closed.IsCompleted);
            Assert.Contains(work.WorkHeader.WorkEntries, e => e.Description == "Walls plastered");
            // Online again, the same OK succeeds and closes the editor.
            await JobSteps.Ok(detail);
            await closed;
            entry = Assert.Single(app.ServerEntries(work.Section.Id, log.SelectedDay));
            // Quantity 45 reached the server while the item and node ids stayed as they were.
            Assert.Equal((45.0, 3, 2), ((double)entry.Data["quantity"], (int)entry.Data["costEstimateItemId"], (int)entry.Data["structureNodeId"]));
        }

        [Fact]
        public async Task AnOtherEntryWithCategoryIsCreatedRepliedToAndDeleted()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-4);
            var other = await app.Page<OtherDailyLogViewModel>(log);
            var section = other.Section.Id;

            var (detail, closed) = await app.Detail<OtherDetailViewModel>(() => other.BaseActionCommand.ExecuteAsync());
            // Waits until the category list has loaded and contains Quality.
            await AppFixture.WaitUntil(() => detail.OtherEntryCategoryList?.Any(c => c.Name == "Quality") == true);
            detail.SelectedCategory = detail.OtherEntryCategoryList.First(c => c.Name == "Quality");
            detail.OtherDetailDescription = "Scaffold checked";
            await JobSteps.Ok(detail);
            await closed;
            var entry = Assert.Single(app.ServerEntries(section, log.SelectedDay));
            // Quality is category 2 in the store.
            Assert.Equal(2, (int)entry.Data["categoryId"]);

            // A reply goes to the first unlocked day from today (stored locally, sent by that day's refresh).
            var (reply, replied) = await app.Detail<OtherDetailReactViewModel>(() => other.ItemOtherEntryReactCommand.ExecuteAsync(other.MappedEntryList.Single(i => i.Id == entry.Id)));
            // The reply's date is today's local date; this test uses DateTime.Now here, not
            // UtcNow.
            await AppFixture.WaitUntil(() => reply.DateToSave.Date == DateTime.Now.Date);
            reply.OtherDetailDescription = "Scaffold fixed";
            await JobSteps.Ok(reply);
            await replied;
            // Today's page is opened and refreshed so the locally stored reply is sent.
            log.TodayClick.Execute(null);
            await AppFixture.WaitUntil(() => other.Loaded && !UserDialogs.IsLoading);
            await other.ForceRefreshCommand.ExecuteAsync();
            // The reply is the one entry on today's server day whose referencedOtherEntryId points
            // at the original.
            var answer = Assert.Single(app.ServerEntries(section, DateTime.Now.Date), e => (int?)e.Data["referencedOtherEntryId"] == entry.Id);
            // The reply keeps the original's category 2.
            Assert.Equal(("Scaffold fixed", 2), ((string)answer.Data["description"], (int)answer.Data["categoryId"]));

            // Deletes the reply from today's page.
            await other.ItemOtherEntryDeleteCommand.ExecuteAsync(other.MappedEntryList.Single(i => i.Id == answer.Id));
            // Four steps back from today return to the day of the original entry, four days back.
            for (var i = 0; i < 4; i++)
                log.DayMinusClick.Execute(null);
            await AppFixture.WaitUntil(() => other.Loaded && !UserDialogs.IsLoading);
            await other.ItemOtherEntryDeleteCommand.ExecuteAsync(other.MappedEntryList.Single(i => i.Id == entry.Id));
            // That day's section has no entries left, and the reply is gone from today too.
            Assert.Empty(app.ServerEntries(section, log.SelectedDay));
            Assert.DoesNotContain(app.ServerEntries(section, DateTime.Now.Date), e => e.Id == answer.Id);
        }

        [Fact]
        public async Task AnEntryAddedOfflineIsKeptLocallyAndSentByTheRefreshBackOnline()
        {
            await app.OnUiThread();
            // Three days back, another day of diary 10.
            var log = await app.OpenDay(-3);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            // Server count before, so the offline save can be shown not to reach it.
            var before = app.ServerEntries(labour.Section.Id, log.SelectedDay).Count;
            try
            {
                // With connectivity off, the save is kept only locally.
                CrossConnectivity.SetConnected(false);
                var (detail, closed) = await app.Detail<LabourDetailViewModel>(() => labour.BaseActionCommand.ExecuteAsync());
                detail.LabourDetailName = "Karel Offline";
                await JobSteps.Ok(detail);
                await closed;
                var local = labour.MappedEntryList.Single(i => i.TextField1 == "Karel Offline");
                // A locally created entry has a negative id and LocalChanges set until it is sent.
                Assert.True(local.Id < 0 && local.LocalChanges);
                Assert.Equal(before, app.ServerEntries(labour.Section.Id, log.SelectedDay).Count);
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
            }
            // The refresh after reconnecting sends the kept entry.
            await labour.ForceRefreshCommand.ExecuteAsync();
            var sent = Assert.Single(app.ServerEntries(labour.Section.Id, log.SelectedDay), e => (string)e.Data["name"] == "Karel Offline");
            var shown = labour.MappedEntryList.Single(i => i.TextField1 == "Karel Offline");
            // The shown entry now has the server's id and no local changes left.
            Assert.Equal((sent.Id, false), (shown.Id, shown.LocalChanges));
        }

        [Fact]
        public async Task EntriesOfAnotherAuthorAreNotDeleted()
        {
            await app.OnUiThread();
            // Yesterday has entries written by other authors.
            var log = await app.OpenDay(-1);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            // The first labour entry whose IsAuthor is false.
            var foreign = labour.LabourHeader.LabourEntries.First(e => !e.IsAuthor).Id;
            await Task.Delay(100); // a long press comes after the page is back (its view listens 10 ms after resuming)
            labour.ItemLongClickedCommand.Execute(labour.MappedEntryList.Single(i => i.Id == foreign));
            // DeleteSelected reports zero removed, so another author's labour entry is left.
            Assert.Equal(0, await labour.DeleteSelected(labour.GetSelectedIdList().ToList()));

            var other = await app.Page<OtherDailyLogViewModel>(log);
            var foreignOther = other.OtherHeader.OtherEntries.First(e => !e.IsAuthor).Id;
            // A delete of another author's other entry is attempted too.
            await other.ItemOtherEntryDeleteCommand.ExecuteAsync(other.MappedEntryList.Single(i => i.Id == foreignOther));

            await labour.ForceRefreshCommand.ExecuteAsync();
            // After the refresh both entries are still on the server, and the other entry is still
            // listed.
            Assert.Contains(app.ServerEntries(labour.Section.Id, log.SelectedDay), e => e.Id == foreign);
            Assert.Contains(app.ServerEntries(other.Section.Id, log.SelectedDay), e => e.Id == foreignOther);
            Assert.Contains(other.MappedEntryList, i => i.Id == foreignOther);
        }

        [Fact]
        public async Task WeatherIsNotImportedForAProjectWithoutCoordinates()
        {
            await app.OnUiThread();
            // Opens diary 20 of Bridge Repair, whose project has no coordinates.
            var log = await app.OpenDay(-4, "Bridge Repair", 20);
            var weather = await app.Page<WeatherDailyLogViewModel>(log);
            // Dialogs already shown are counted so only those shown by the import are searched.
            var shown = UserDialogs.Shown.Count;
            await weather.BaseActionCommand.ExecuteAsync();
            Assert.Contains(UserDialogs.Shown.Skip(shown).ToList(), d => d.Message == JalvaTro.Core.Properties.Resources.ResourceManager.GetString("weather_NoGpsCoordinates"));
            // No header is created and every row stays without a temperature.
            Assert.Null(app.ServerHeader(weather.Section.Id, log.SelectedDay));
            Assert.All(weather.EntryList, e => Assert.Null(e.Temperature));
        }
    }

    /// <summary>Steps of the job tests: the start to a day of the daily log, its pages and detail editors.</summary>
    static class JobSteps
    {
        /// <summary>Signs in, opens the project (Riverside Apartments) and its diary (10, Main building), then steps back to today+offset.</summary>
        internal static async Task<DailyLogFragmentViewModel> OpenDay(this AppFixture app, int offset, string project = "Riverside Apartments", int diary = 10)
        {
            // Starts from the signed-in home and goes through the project list each time.
            await app.SignedInHome();
            var home = app.Shown<HomeViewModel>();
            await home.SelectProjectCommand.ExecuteAsync();
            // Waits until the project list names this project; the ?. chain keeps the wait polling
            // while the list is null.
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == project) == true);
            var projects = app.Shown<ProjectsListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Name == project));
            // Waits until the diary list holds the diary with this id.
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>()?.Diaries?.Any(d => d.Id == diary) == true);
            var diaries = app.Shown<DiaryListViewModel>();
            // Kept so the wait below finds the newly opened log rather than one left from before.
            var before = app.Shown<DailyLogFragmentViewModel>();
            diaries.DiaryClickCommand.Execute(diaries.Diaries.First(d => d.Id == diary));
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() != null && app.Shown<DailyLogFragmentViewModel>() != before);
            var log = app.Shown<DailyLogFragmentViewModel>();
            // One click per day back: offset -4 gives four clicks, and an offset of zero stays on
            // today.
            for (var i = 0; i > offset; i--)
                log.DayMinusClick.Execute(null);
            // Checks that every click moved the selected day.
            Assert.Equal(DateTime.UtcNow.Date.AddDays(offset), log.SelectedDay);
            return log;
        }

        /// <summary>Selects the section page of that type in the daily log's pager, as a tab tap does, and waits for its data.</summary>
        internal static async Task<T> Page<T>(this AppFixture app, DailyLogFragmentViewModel log) where T : DailyLogBaseViewModel
        {
            // The fragment the presenter last showed for this daily log.
            var view = app.Presenter.Shown.Last(s => s.ViewModel == log).View as AndroidX.Fragment.App.Fragment;
            // The screen is up: the fragment resumed, its items in the activity's options menu.
            await AppFixture.WaitUntil(() => view.IsResumed && view.Activity?.OptionsMenu?.FindItem(JalvaTro.Droid.Resource.Id.Copy_Details) != null);
            // The section pages live in this view's pager.
            var pager = view.View.FindViewById<ViewPager>(JalvaTro.Droid.Resource.Id.viewpager);
            // The page's index in the diary's section order, looked up by section type.
            var index = log.Sections.FindIndex(s => s.Type == TypeOf<T>());
            // The pager's first page is selected by the first scroll report of a laid-out pager, which the stand-in
            // does not send: the test taps another tab first, as a user coming back to the page would.
            if (pager.CurrentItem == index)
                pager.SetCurrentItem(index + 1, true);
            // After another page was selected, selecting this index is a real change, so it is
            // reported.
            pager.SetCurrentItem(index, true);
            await AppFixture.WaitUntil(() => log.ActiveViewModel is T);
            var page = (T)log.ActiveViewModel;
            // Returns only once the page has loaded and the loading dialog has gone.
            await AppFixture.WaitUntil(() => page.Loaded && !UserDialogs.IsLoading);
            return page;
        }

        /// <summary>Runs the detail editor's OK button, as its view does.</summary>
        internal static Task Ok(IMvxViewModel detail) => ((IMvxAsyncCommand)detail.GetType().GetProperty("ButtonOKClick").GetValue(detail)).ExecuteAsync();

        /// <summary>Opens a detail editor through the app's own command; gives the editor the presenter shows and the
        /// command's task, which ends when the editor closes.</summary>
        internal static async Task<(T, Task)> Detail<T>(this AppFixture app, Func<Task> open) where T : class, IMvxViewModel
        {
            // Kept so the wait can tell the new editor from one shown before.
            var before = app.Shown<T>();
            // The command is started but not awaited; its task is returned as closed.
            var closed = open();
            await AppFixture.WaitUntil(() => app.Shown<T>() != null && app.Shown<T>() != before);
            return (app.Shown<T>(), closed);
        }

        /// <summary>
        /// Copies the matching entries into a new list while the lock is held; dates are compared
        /// by calendar day only.
        /// </summary>
        internal static List<EntryRec> ServerEntries(this AppFixture app, int sectionId, DateTime date)
        {
            lock (app.Server.Store.Sync)
                return app.Server.Store.Entries.Where(e => e.SectionId == sectionId && e.Date.Date == date.Date).ToList();
        }

        /// <summary>
        /// Null when the section has no header on that day.
        /// </summary>
        internal static HeaderRec ServerHeader(this AppFixture app, int sectionId, DateTime date)
        {
            lock (app.Server.Store.Sync)
                return app.Server.Store.Headers.FirstOrDefault(h => h.SectionId == sectionId && h.Date.Date == date.Date);
        }

        /// <summary>
        /// Maps a section page view model type to its SectionType; any type not listed falls
        /// through to Other.
        /// </summary>
        static SectionType TypeOf<T>() =>
            typeof(T) == typeof(WeatherDailyLogViewModel) ? SectionType.Weather :
            typeof(T) == typeof(LabourDailyLogViewModel) ? SectionType.Labour :
            typeof(T) == typeof(PlantDailyLogViewModel) ? SectionType.Plant :
            typeof(T) == typeof(MaterialDailyLogViewModel) ? SectionType.Material :
            typeof(T) == typeof(WorkDailyLogViewModel) ? SectionType.Work : SectionType.Other;
    }
}

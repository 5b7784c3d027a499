/*
 * Drives the project list screen. On initialization it checks the user's trial-project state, then
 * fetches the project list from the server and wraps each project in a ProjectViewItem. It keeps
 * that full set and shows a filtered copy that follows the search text. Selecting an item either
 * toggles its selection in multiselect mode or, after billing checks, makes it the current project
 * in the shared JalvaTroState and navigates to its diary list; on iOS a blocked project leads to
 * billing options instead. ViewAppeared handles a pending start request held in StartAppState by
 * loading that project from the server and running the same selection command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels.Projects;
using JalvaTro.Core;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Billing;
using JalvaTro.Data;
using static JalvaTro.Data.BillingEnum;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;
namespace GalroVan.Core.ViewModels
{
    public class ProjectsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Full unfiltered list built by InitializeAsync. The search filter always starts from this
        /// set, and it stays null until the first load returns a list.
        /// </summary>
        private MvxObservableCollection<ProjectViewItem> _completeList;
        IProjectService projectService;
        IUserService userService;
        IDomainService domainService;
        IDeltaUserDialogService deltaUserDialogService;
        MvxSubscriptionToken SubscriptionToken;
        MvxSubscriptionToken connectivitySubscriptionToken;
        /// <summary>
        /// Carries a pending request to open a specific project; ViewAppeared reads it and clears
        /// it.
        /// </summary>
        StartAppState startAppState;
        public IProjectService ProjectDataService => projectService;
        ISettings settings;

        /// <summary>
        /// Stores the services and shared state objects and builds the commands. No data is loaded
        /// here; that happens in Initialize.
        /// </summary>
        public ProjectsListViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider,
            IDeltaUserDialogService deltaUserDialogService, IProjectService projectService,
            JalvaTroState jalvaTroState, StartAppState startAppState,
            ISettings settings, IUserService userService, IDomainService domainService) : base(navigationService, logProvider)
        {
            this.projectService = projectService;
            this.deltaUserDialogService = deltaUserDialogService;


            this.settings = settings;
            this.userService = userService;
            this.domainService = domainService;

            RefreshProjectsCommand = new MvxCommand(RefreshProjects);
            ProjectSelectedCommand = new MvxAsyncCommand<ProjectViewItem>(ProjectSelected);
            SychronizeSelectedProjectsCommand = new MvxAsyncCommand<List<Project>>(SychronizeSelectedProjects);
            SetMultiselectModeCommand = new MvxCommand<ProjectViewItem>(RunSetMultiselectMode);
            this.jalvaTroState = jalvaTroState;
            this.startAppState = startAppState;
        }

        /// <summary>
        /// Clears the current project from shared state before the list shows, so a project chosen
        /// earlier does not stay current while the user is on the list.
        /// </summary>
        public override void Prepare()
        {
            jalvaTroState.ProjectImageLoaded = false;
            jalvaTroState.Project = null;
            base.Prepare();
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            Log.Trace("ProjectList ViewAppeared ------ " + startAppState.ResolveIntentRequest + " " + startAppState.ProjectId);
            // The flag is cleared before any await, so a later ViewAppeared, such as on returning
            // from the diary list, does not open the same project again.
            if (startAppState.ResolveIntentRequest)
            {
                startAppState.ResolveIntentRequest = false;
                if (startAppState.ProjectId != 0)
                {
                    // Loads only when the requested project differs from the current one; for
                    // example, ProjectId 12 with current project 12 does nothing.
                    if (jalvaTroState.Project == null || startAppState.ProjectId != jalvaTroState.Project.Id)
                    {
                        try
                        {
                            Log.Trace("NAvigate Project to ------ " + startAppState.ProjectId);
                            deltaUserDialogService.ShowLoading(null, MaskType.Black);
                            // The project is fetched directly from the server, so this works
                            // whether or not the list has finished loading.
                            var project = await projectService.GetProjectAsync(startAppState.ProjectId, RequiredDataSource.Server);

                            if (project.HasPicture)
                            {
                                project.PreviewData = await projectService.GetProjectPrewiewAsync(project, true, RequiredDataSource.Server);
                            }

                            deltaUserDialogService.HideLoading();
                            // Goes through ProjectSelectedCommand so the billing checks, the
                            // shared-state update and the navigation match a tap in the list. If
                            // multiselect mode is on, this only toggles the item's selection.
                            await ProjectSelectedCommand.ExecuteAsync(new ProjectViewItem(project, this));
                        }

                        catch (NotFoundException e)
                        {
                            // Both handlers hide the overlay and show the exception as an alert;
                            // the project is not opened.
                            deltaUserDialogService.HideLoading();
                            await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(e, "");
                        }

                        catch (Exception ex)
                        {
                            deltaUserDialogService.HideLoading();
                            await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex, "");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Waits for the base and then for the full load, so initialization completes only after
        /// the list request has finished or failed.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            await InitializeAsync();
        }

        /// <summary>
        /// Shared by Initialize and the refresh command. GetUserDataAsync runs first, so any server
        /// change it makes is done before the list is requested.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                await GetUserDataAsync();
                deltaUserDialogService.ShowLoading(null, MaskType.Black);
                Projects = await projectService.GetProjectsAsync("id", true, RequiredDataSource.Server);
                // If the server returns null, _completeList keeps its earlier contents, so a
                // refresh that yields nothing leaves the last loaded list in place.
                if (Projects != null)
                {
                    // Items are collected in a new collection and swapped in at once, so a bound
                    // view never sees a half-filled list.
                    var tmp = new MvxObservableCollection<ProjectViewItem>();
                    foreach (Project item in Projects)
                    {
                        tmp.Add(new ProjectViewItem(item, this));
                    }
                    _completeList = tmp;
                }

                // With no search text the full list is shown. Otherwise the stored text is
                // assigned back to SearchString, which runs the filter again on the newly loaded
                // list and raises the change notifications.
                if (string.IsNullOrEmpty(SearchString))
                    FilteredProjects = _completeList;
                else
                    SearchString = _searchString;

            }
            catch (JalvaTro.Core.ApiService.NotResponseException ex)
            {
                deltaUserDialogService.HideLoading();
                // Offers a retry. Confirming calls InitializeAsync again, which repeats both the
                // trial check and the list load; declining leaves the previous list.
                var resul = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_NotResponseException"),
                                GetResourceString("sync_ServerError"),
                            GetResourceString("common_TryAgain"), null);
                if (resul)
                {
                    await InitializeAsync();
                }

            }
            catch (UnauthorizedException ex)
            {
                // GetUserDataAsync rethrows this exception type, so an authorization failure
                // during the trial check ends up here and the list is not fetched.
                deltaUserDialogService.HideLoading();
                await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
            }
            catch (Exception ex)
            {
                deltaUserDialogService.HideLoading();
                await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
            }
            finally
            {
                // Runs on every path, including after a nested retry, so the overlay is hidden.
                // Notifications for LoadProjectsTask and RefreshShow are raised after each load,
                // whether it succeeded or failed.
                deltaUserDialogService.HideLoading();
                await RaisePropertyChanged(() => LoadProjectsTask);
                await RaisePropertyChanged(() => RefreshShow);
            }
        }


        /// <summary>
        /// Loads previews from local storage, one item at a time in list order, for items that have
        /// a picture. A failed preview sets HasPicture to false on that item and shows a toast
        /// naming the project; the loop then continues with the next item.
        /// </summary>
        private async Task GetProjectPreviews(MvxObservableCollection<ProjectViewItem> projects)
        {

            if (projects != null)
            {
                foreach (var project in projects)
                {
                    if (project.HasPicture)
                    {
                        try
                        {
                            project.PreviewData = await projectService.GetProjectPrewiewAsync(project, true, RequiredDataSource.Local);
                        }
                        catch (Exception ex)
                        {
                            project.HasPicture = false;
                            await deltaUserDialogService.ToastAsync($"{GetResourceString("project_PreviewLoadinError")} {project.ShortName}");
                        }
                    }

                }
            }

        }
        /// <summary>
        /// Asks the user service for the trial project state and stores the returned user id in
        /// settings. When the state is false, the user is told first and then the state is set to
        /// true behind a loading overlay. Unauthorized errors propagate to InitializeAsync; any
        /// other error is only logged, so the list still loads.
        /// </summary>
        private async Task GetUserDataAsync()
        {
            try
            {
                var response = await userService.GetTrialProjectState("", false);
                if (response != null)
                {
                    // The user id is saved whether or not the trial state needs changing.
                    settings.AddOrUpdateValue(GlobalSettings.UserIdKey, response.UserId);
                    if (!response.TrialProjectState)
                    {
                        deltaUserDialogService.ShowLoading(null, MaskType.Black);
                        Log.Debug("GetTrialProjectState");
                        await deltaUserDialogService.AlertAsync(GetResourceString("project_CreateDemoProjectMessage"));
                        deltaUserDialogService.ShowLoading(GetResourceString("project_CreatingDemoProject"), MaskType.Black);
                        await userService.SetTrialProjectState(true);
                        deltaUserDialogService.HideLoading();
                    }


                }
            }
            catch (UnauthorizedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                Log.Debug(ex.Message);

            }
        }

        public MvxNotifyTask LoadProjectsTask { get; private set; }
        public bool RefreshShow { get; set; }

        public IMvxCommand RefreshProjectsCommand { get; private set; }
        /// <summary>
        /// Wraps the load in MvxNotifyTask so a bound view can follow its progress. Unlike
        /// Initialize, the caller does not wait for it to finish.
        /// </summary>
        private void RefreshProjects()
        {
            LoadProjectsTask = MvxNotifyTask.Create(InitializeAsync);
            RaisePropertyChanged(() => LoadProjectsTask);
        }
        private MvxObservableCollection<ProjectViewItem> _filteredProjects;
        public MvxObservableCollection<ProjectViewItem> FilteredProjects
        {
            get => _filteredProjects;
            set => SetProperty(ref _filteredProjects, value);
        }

        private bool multiselectMode;
        public bool MultiselectMode
        {
            get => multiselectMode;
            set
            {
                // The comparison keeps MultiselectModeChanged from running when the value is set
                // to what it already is.
                if (multiselectMode != value)
                {
                    SetProperty(ref multiselectMode, value);
                    MultiselectModeChanged();
                }
            }

        }

        /// <summary>
        /// Pushes the mode to every item currently shown, and leaving multiselect mode also clears
        /// the selection of each shown item. Items hidden by the search filter are not updated.
        /// </summary>
        protected void MultiselectModeChanged()
        {
            if (_filteredProjects != null)
            {
                foreach (var project in _filteredProjects)
                {
                    project.MultiselectMode = MultiselectMode;
                    if (!MultiselectMode)
                    {
                        project.Selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Number of selected items in the shown list; each item raises the change when its
        /// selection changes.
        /// </summary>
        public int SelectedCount
        {
            // A null filtered list counts as 0.
            get { return _filteredProjects?.Count(p => p.Selected) ?? 0; }
        }

        public IMvxCommand<ProjectViewItem> SetMultiselectModeCommand { get; private set; }

        /// <summary>
        /// Turns multiselect mode on, which updates every shown item, then toggles the given item.
        /// On the first use an unselected item becomes selected; if the mode was already on, the
        /// item's selection simply flips.
        /// </summary>
        private void RunSetMultiselectMode(ProjectViewItem selectedProject)
        {
            MultiselectMode = true;
            selectedProject.Selected = !selectedProject.Selected;
        }

        public IMvxAsyncCommand<List<Project>> SychronizeSelectedProjectsCommand { get; private set; }

        public async Task SychronizeSelectedProjects(List<Project> selectedProjects)
        {
            // Hands the chosen projects to SyncProjectsViewModel and waits for the navigation.
            await NavigationService.Navigate<SyncProjectsViewModel,List<Project>>(selectedProjects);
        }

        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                // Stored before filtering so InitializeAsync can apply it again after a reload.
                _searchString = value;

                // Null or empty text shows the full list. If the list has not loaded yet, a
                // non-empty search leaves the filtered list as it was.
                if (string.IsNullOrEmpty(value))
                    _filteredProjects = _completeList;
                else if (_completeList != null)
                {
                    // Both sides are upper-cased, then searched as a substring with the invariant
                    // culture and IgnoreNonSpace, which also disregards diacritics, so "cafe"
                    // matches a name "Café". A project matches when the text occurs in its
                    // ShortName, Name or DomainDisplayName.
                    var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                    // Written to the field directly, bypassing SetProperty, so the two
                    // RaisePropertyChanged calls below notify the view. The new collection holds
                    // the same item objects as _completeList, so their selection state carries
                    // over between searches.
                    _filteredProjects =
                        new MvxObservableCollection<ProjectViewItem>(_completeList
                            .Where(p =>
                                            compareInfo.IndexOf(p.ShortName.ToUpper(), value.ToUpper(),
                                                CompareOptions.IgnoreNonSpace) > -1 ||
                                            compareInfo.IndexOf(p.Name.ToUpper(), value.ToUpper(),
                                                CompareOptions.IgnoreNonSpace) > -1 ||
                                            compareInfo.IndexOf(p.DomainDisplayName.ToUpper(), value.ToUpper(),
                                                CompareOptions.IgnoreNonSpace) > -1).ToList());
                }

                RaisePropertyChanged(() => SearchString);
                RaisePropertyChanged(() => FilteredProjects);
            }
        }



        private List<Project> _projects;
        public List<Project> Projects
        {
            get => _projects;
            set => SetProperty(ref _projects, value);
        }

        public IMvxAsyncCommand<ProjectViewItem> ProjectSelectedCommand { get; private set; }
        JalvaTro.Core.Classes.JalvaTroState jalvaTroState { get; set; }
        /// <summary>
        /// In multiselect mode a tap only toggles selection. Otherwise the loop runs once and
        /// repeats only when a ServerException alert is confirmed with the retry button.
        /// </summary>
        private async Task ProjectSelected(ProjectViewItem selectedProject)
        {

            if (MultiselectMode)
            {
                selectedProject.Selected = !selectedProject.Selected;
            }
            else
            {
                var retry = false;
                do
                {
                    retry = false;
                    try
                    {


                        // The billing warning is shown only on platforms other than iOS. It
                        // informs the user but does not block the selection.
                        if (BillingStatusHelper.CheckBillingWarning(selectedProject.ProjectBillingMode, selectedProject.ProjectBillingModeExpiration) && DeviceInfo.Platform != DevicePlatform.iOS)
                        {
                            await deltaUserDialogService.AlertAsync(BillingStatusHelper.ProjectBillingWarningMessgae(selectedProject.ProjectBillingMode, selectedProject.ProjectBillingModeExpiration));
                        }

                        if (!BillingStatusHelper.ProjectAccesDenied(selectedProject.ProjectBillingMode, selectedProject.ProjectBillingModeExpiration))
                        {
                            deltaUserDialogService.ShowLoading(null, MaskType.Black);

                            // The shared state is switched to this project before its categories
                            // load, so views reading JalvaTroState see the new project.
                            jalvaTroState.ProjectImageLoaded = false;
                            // The shared state is switched to this project before its categories
                            // load, so views that read JalvaTroState already see the new project.
                            jalvaTroState.Project = selectedProject;
                            jalvaTroState.Project.OtherEntryCategories = await projectService.GetOtherEntriesCategoriesAsync(jalvaTroState.Project, RequiredDataSource.Server);
                            if (jalvaTroState.Project.HasPicture)
                            {
                                jalvaTroState.Project.PreviewData = await projectService.GetProjectPrewiewAsync(jalvaTroState.Project, true, RequiredDataSource.Local);
                            }

                            // After the property notification, DeltaDataUpdatedMessage with
                            // "SelectedProject" tells messenger subscribers that the current
                            // project has changed.
                            await RaisePropertyChanged("JalvaTroState");
                            deltaUserDialogService.HideLoading();
                            MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "SelectedProject"));

                            await NavigationService.Navigate<DiaryListViewModel, DiaryListParams>(new DiaryListParams(selectedProject, true));

                        }
                        else
                        {
                            // When access is denied, only iOS offers a way forward; on other
                            // platforms the method ends with no further action.
                            if (DeviceInfo.Platform == DevicePlatform.iOS)
                            {
                                deltaUserDialogService.HideLoading();
                                // A user who is not a domain admin sees the domain owner's name
                                // and email, and the method returns. A null IsDomainAdmin skips
                                // this check.
                                if (selectedProject.IsDomainAdmin.HasValue)
                                {
                                    if (!selectedProject.IsDomainAdmin.Value)
                                    {
                                        await deltaUserDialogService.AlertAsync($"{GetResourceString("billing_NotDomainAdmin")}\n{selectedProject.DomainOwnerName}\n{selectedProject.DomainOwnerEmail}");
                                        return;
                                    }
                                }

                                // A project with more than one member, for example 3, shows the
                                // "more users" message with 3 filled in, and the method returns.
                                if (selectedProject.ProjectMembersCount > 1)
                                {
                                    await deltaUserDialogService.AlertAsync(string.Format(GetResourceString("billing_MoreUsers"), $"{(selectedProject.ProjectMembersCount)}"));
                                    return;
                                }

                                // Expired domain billing opens the billing information page in the
                                // browser; unexpired billing offers an action sheet instead.
                                var result = selectedProject.DomainBillingModeExpiration;
                                if (result != BillingModeExpiration.Unexpired)
                                {
                                    await Browser.OpenAsync(JalvaTroCompanySettings.BillingInformationUrl, BrowserLaunchMode.SystemPreferred);
                                }
                                else
                                {

                                    var action = await UserDialogs.Instance.ActionSheetAsync(GetResourceString("billing_MenuTitle"), GetResourceString("common_Cancel"), GetResourceString("billing_PayIndividualSubscription"), null, GetResourceString("billing_PayInformation"));
                                    // The returned text is compared with the same resource strings
                                    // used to build the sheet, so choosing cancel matches neither
                                    // branch and nothing happens.
                                    if (action == GetResourceString("billing_PayIndividualSubscription"))
                                    {
                                        await NavigationService.Navigate<BillingViewModel, Project, Project>(selectedProject);
                                        // After the billing screen returns, the list is reloaded
                                        // so the project's billing state is current. Execute does
                                        // not wait for that load to finish.
                                        RefreshProjectsCommand.Execute();
                                    }
                                    else
                                    if (action == GetResourceString("billing_PayInformation"))
                                    {
                                        await Browser.OpenAsync(JalvaTroCompanySettings.BillingInformationUrl, BrowserLaunchMode.SystemPreferred);
                                    }

                                }
                            }
                        }
                    }



                    catch (ServerException ex)
                    {

                        // Only ServerException is caught here; other exceptions leave the command.
                        // Confirming sets retry, which repeats the whole selection, including the
                        // billing checks.
                        if (await new ExceptionAlertHelper(deltaUserDialogService).ShowConfirmAlertAsync(ex, GetResourceString("common_TryAgain")))
                            retry = true;
                    }

                } while (retry);
            }

        }
    }
}

/*
 * Presents one project as a bindable list row: it copies a source project's fields onto itself and
 * adds row-only state for the more toggle, selection and multiselect mode. Selection changes are
 * pushed to the owning ProjectsListViewModel so its SelectedCount refreshes. The string indexer
 * exposes localized resource text to bindings, and LoadPreview fetches the preview image on demand
 * through the project service taken from the view model.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Data;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace GalroVan.Core.ViewModels.Projects
{
    public class ProjectViewItem : Project
    {
        ProjectsListViewModel viewModel;
        Project project;
        public IProjectService ProjectDataService;
        bool selected;
        bool multiselectMode;
        /// <summary>
        /// Leaves viewModel and ProjectDataService null, so Selected needs an instance built with
        /// the two-argument constructor, and LoadPreview needs that or ProjectDataService set
        /// afterwards.
        /// </summary>
        public ProjectViewItem()
        {
            MoreClickCommand = new MvxCommand(MoreClick);
            IsMore = false;
        }
        public ProjectViewItem(Project project, ProjectsListViewModel vm) : this()
        {
            viewModel = vm;
            this.project = project;
            ProjectDataService = vm.ProjectDataService;
            Map(project);
        }
        /// <summary>
        /// Returns this for chaining; it doesn't update the stored project field.
        /// </summary>
        public ProjectViewItem Map(Project source)
        {
            Id = source.Id;
            Name = source.Name;
            ShortName = source.ShortName;
            DomainId = source.DomainId;
            DomainName = source.DomainName;
            DomainDisplayName = source.DomainDisplayName;
            CreatedAt = source.CreatedAt;
            Latitude = source.Latitude;
            Longitude = source.Longitude;
            Location = source.Location;
            TimeZone = source.TimeZone;
            HasPicture = source.HasPicture;
            PreviewData = source.PreviewData;
            ProjectStart = source.ProjectStart;
            ProjectFinish = source.ProjectFinish;
            EmployerCompanyName = source.EmployerCompanyName;
            ContractorCompanyName = source.ContractorCompanyName;
            ProjectBillingMode = source.ProjectBillingMode;
            ProjectBillingModeExpiration = source.ProjectBillingModeExpiration;
            DomainBillingModeExpiration = source.DomainBillingModeExpiration;
            DiariesModuleActive = source.DiariesModuleActive;
            DiariesModuleActiveFromDate = source.DiariesModuleActiveFromDate;
            TicketsModuleActive = source.TicketsModuleActive;
            TicketsModuleActiveFromDate = source.TicketsModuleActiveFromDate;
            IsDomainAdmin = source.IsDomainAdmin;
            DomainOwnerName = source.DomainOwnerName;
            DomainOwnerEmail = source.DomainOwnerEmail;
            ProjectOwnerName = source.ProjectOwnerName;
            ProjectOwnerEmail = source.ProjectOwnerEmail;
            ProjectMembersCount = source.ProjectMembersCount;
            BuildaryActivityFinishMode = source.BuildaryActivityFinishMode;
            BuildaryActivityFinishSetAt = source.BuildaryActivityFinishSetAt;
            BuildaryActivityFinishSetBy = source.BuildaryActivityFinishSetBy;
            MyNotSolvedTicketsCount = source.MyNotSolvedTicketsCount;
            MySolvedTicketsCount = source.MySolvedTicketsCount;
            CanCreateTicket = source.CanCreateTicket;
            FileTypesBlackList = source.FileTypesBlackList;
            return this;
        }

        /// <summary>
        /// Binding a key returns its text from the app resources, or null when the key is missing,
        /// as ResourceManager.GetString does.
        /// </summary>
        public string this[string index]
        {
            get
            {
                return JalvaTro.Core.Properties.Resources.ResourceManager.GetString(index);
            }
        }

        public IMvxCommand MoreClickCommand { get; private set; }
        /// <summary>
        /// IsMore's own setter raises nothing, so the toggle notifies explicitly; assigning IsMore
        /// directly won't update bound views.
        /// </summary>
        void MoreClick()
        {
            IsMore = !IsMore;
            RaisePropertyChanged(nameof(IsMore));
        }

        public bool IsMore { get; set; }


        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                RaisePropertyChanged(nameof(Selected));
                // Also notifies the owning list so its SelectedCount binding recomputes; this
                // needs viewModel set, and it fires even when the value didn't change.
                viewModel.RaisePropertyChanged(nameof(viewModel.SelectedCount));
            }
        }

        public bool MultiselectMode
        {
            get
            {
                return multiselectMode;
            }
            set
            {
                multiselectMode = value;
                RaisePropertyChanged(nameof(MultiselectMode));
            }
        }
        /// <summary>
        /// Fetches only when the project has a picture and none is cached, preferring the local
        /// copy, so repeated calls after a successful load do nothing.
        /// </summary>
        public async Task LoadPreview()
        {
            if (HasPicture && PreviewData == null)
            {
                PreviewData = await ProjectDataService.GetProjectPrewiewAsync(this, true, RequiredDataSource.LocalFirst);
            }
        }
    }
}

/*
 * Lets the user pick a structure node of a project from a tree and returns the chosen node as the
 * navigation result. Prepare stores the Project. Initialize loads the project's nodes through
 * RefreshNodes, turns the flat list into a nested tree, and handles load failures with retry
 * prompts, alerts and closing the view. StructureNodesToTree and FindParent build the hierarchy in
 * one pass over the flat list, and both item commands close the view with the tapped node.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Services;
using JalvaTro.Data;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public class StructureNodesTreeViewModel : BaseViewModel<Project, StructureNode>
    {
        /// <summary>
        /// Set by Prepare; RefreshNodes reads Project.Id, so Prepare must run before Initialize.
        /// </summary>
        private Project Project;
        private IStructureNodeService StructureNodeService;
        private JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService;

        public MvvmCross.ViewModels.MvxObservableCollection<StructureNode> StructureNodes { get; set; }

        public MvvmCross.ViewModels.MvxObservableCollection<TreeStructureNode> StructureNodesTree { get; set; }

        /// <summary>
        /// Flag a view can bind to while the first load runs; the auto-property does not notify, so
        /// Initialize raises the change itself after each assignment.
        /// </summary>
        public bool PreviewLoading { get; set; }

        public StructureNodesTreeViewModel (IMvxNavigationService navigationService,
            IMvxLogProvider logProvider, JalvaTro.Core.Services.IDeltaUserDialogService deltaUserDialogService,
            IStructureNodeService structureNodeService) : base(navigationService, logProvider)
        {
            this.StructureNodeService = structureNodeService;
            this.deltaUserDialogService = deltaUserDialogService;

            RefreshTicketsCommand = new MvxAsyncCommand(RefreshNodes);
            StructureNodeSelectedCommand = new MvxAsyncCommand<StructureNode>(StructureNodeSelected);
            StructureNodeCloseCommand = new MvxAsyncCommand<StructureNode>(StructureNodeClose);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
        }

        public override async Task Initialize()
        {
            try
            {
                // The loop reruns the load only when the user accepts the retry prompt after a
                // NotResponseException; every other path either completes or throws.
                var tryAgain = false;

                do
                {
                    // RefreshNodes also shows and hides the loading indicator, and its finally
                    // hides it before the notifications below run.
                    deltaUserDialogService.ShowLoading();
                    tryAgain = false;

                    try
                    {
                        PreviewLoading = true;
                        await RaisePropertyChanged(() => PreviewLoading);

                        await RefreshNodes();
                        PreviewLoading = false;
                        await RaisePropertyChanged(() => PreviewLoading);
                        await RaisePropertyChanged(() => StructureNodes);
                        await RaisePropertyChanged(() => StructureNodesTree);
                    }
                    catch (NotResponseException e)
                    {
                        // Each catch hides loading before any dialog; a true answer here loops
                        // back and shows loading again.
                        deltaUserDialogService.HideLoading();
                        tryAgain = await deltaUserDialogService.ConfirmAsync(
                            GetResourceString("sync_TaskCancelledException"),
                            GetResourceString("sync_ServerError"),
                            GetResourceString("common_TryAgain"));

                        if (!tryAgain)
                        {
                            // Declining closes the view before rethrowing, so the caller of
                            // Initialize still sees the failure.
                            await NavigationService.Close(this);
                            throw e;
                        }
                    }
                    catch (NotFoundOfflineException e)
                    {
                        // Missing data, whether offline or from the API, is shown as an alert,
                        // then the view closes and the exception propagates.
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService)
                             .ShowAlertAsync(e);

                        await NavigationService.Close(this);
                        throw e;
                    }
                    catch (ApiService.NotFoundException e)
                    {
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService)
                            .ShowAlertAsync(e);

                        await NavigationService.Close(this);
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is alerted and rethrown, but unlike the cases above,
                        // the view is not closed here.
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService)
                             .ShowAlertAsync(e);

                        throw e;
                    }
                } while (tryAgain);
            }
            finally
            {
                deltaUserDialogService.HideLoading();
            }
        }

        public override void Prepare(Project parameter)
        {
            Project = parameter;
        }

        public MvvmCross.ViewModels.MvxNotifyTask LoadTicketsTask { get; private set; }

        public IMvxAsyncCommand RefreshTicketsCommand { get; private set; }

        private async Task RefreshNodes()
        {
            try
            {
                deltaUserDialogService.ShowLoading();
                var structureNodes = await this.StructureNodeService.GetStructureNodesAsync(Project.Id, RequiredDataSource.LocalFirst);

                // Both collections are replaced, not updated in place, so views bound to the old
                // instances need the property notifications that Initialize raises afterwards.
                StructureNodes = new MvvmCross.ViewModels.MvxObservableCollection<StructureNode>(structureNodes);
                StructureNodesTree = StructureNodesToTree(StructureNodes);
                    
                // Raises a change notification named RefreshStructureNodes for listeners keyed on
                // that name.
                await RaisePropertyChanged("RefreshStructureNodes");
            }
            finally
            {
                deltaUserDialogService.HideLoading();
            }
        }

        public IMvxAsyncCommand<StructureNode> StructureNodeSelectedCommand { get; private set; }
        private async Task StructureNodeSelected(StructureNode structureNode)
        {
            await NavigationService.Close(this, structureNode);
        }

        public IMvxAsyncCommand<StructureNode> StructureNodeCloseCommand { get; private set; }
        private async Task StructureNodeClose(StructureNode structureNode)
        {
            await NavigationService.Close(this, structureNode);
        }

        /// <summary>
        /// Builds the tree in a single pass: nodes without a ParentId become roots, and the rest
        /// are attached under a parent found among nodes already placed. Parents must come before
        /// their children in the input, or FindParent returns null and the SubFolder access throws.
        /// For example, A (Id 1), B (Id 2, parent 1) and C (Id 3, parent 2) give root A with B in
        /// its SubFolder and C in B's SubFolder.
        /// </summary>
        public MvxObservableCollection<TreeStructureNode> StructureNodesToTree(MvxObservableCollection<StructureNode> structureNodes)
        {
            MvxObservableCollection<TreeStructureNode> mvxTree = new MvxObservableCollection<TreeStructureNode>();

            foreach (StructureNode node in structureNodes)
            {
                TreeStructureNode child = new TreeStructureNode
                {
                    StructureNode = node
                };

                if (!node.ParentId.HasValue)
                {
                    mvxTree.Add(child);
                }
                else
                {
                    TreeStructureNode parent = FindParent(mvxTree, node.ParentId.Value);

                    // SubFolder is created lazily, so leaf nodes keep a null SubFolder.
                    if (parent.SubFolder == null)
                    {
                        parent.SubFolder = new System.Collections.ObjectModel.ObservableCollection<TreeStructureNode>();
                    }

                    parent.SubFolder.Add(child);
                }
            }

            return mvxTree;
        }

        /// <summary>
        /// Depth-first search: checks each node, then its whole subtree, before the next sibling,
        /// and returns the first node whose Id matches, or null when none does.
        /// </summary>
        private TreeStructureNode FindParent(System.Collections.ObjectModel.ObservableCollection<TreeStructureNode> structureNodes, int parentId)
        {
            foreach (TreeStructureNode node in structureNodes)
            {
                if (node.StructureNode.Id == parentId)
                {
                    return node;
                }
                if (node.SubFolder != null)
                {
                    TreeStructureNode parent = FindParent(node.SubFolder, parentId);
                    if (parent != null) 
                    {
                        return parent;
                    }
                }
            }
            return null;
        }
    }
}

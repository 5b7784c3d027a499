/*
 * Shows a project's drawings as preview images and hands the one the user picks back to the view
 * model that opened it. Navigation calls Prepare with a Drawing carrying the project and an
 * optional structure node, and Initialize then loads the drawing list from the server and builds
 * one preview item per drawing. A server timeout lets the user retry the whole load, not-found
 * errors close the view after an alert, and any other error is shown and then propagated. Picking
 * a preview closes the view with that drawing as its result, while the close button closes it
 * without a result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using GalroVan.Data;
using JalvaTro.Data;
using GalroVan.Core.Services;
using GalroVan.Data.Models;
using JalvaTro.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Helpers;
using JalvaTro.Core.ApiService;


namespace JalvaTro.Core.ViewModels
{
    public partial class DrawingsListViewModel
        : BaseViewModel<Drawing, Drawing>
    {
        /// <summary>
        /// Filled by Initialize from the server call and walked to build PreviewItems.
        /// </summary>
        List<DrawingListViewModel> _drawings;
        public bool PreviewLoading { get; set; }
        public MvxObservableCollection<DrawingPreviewViewItem> PreviewItems { get; set; }

        private IDrawingService DrawingService;
        private Project project;
        /// <summary>
        /// May be null; it is passed unchanged to the drawing lookup.
        /// </summary>
        private int? structureNodeId;

        private IDeltaUserDialogService deltaUserDialogService;

        public DrawingsListViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, IDrawingService drawingService)
            : base(navigationService, logProvider)
        {
            DrawingService = drawingService;
            this.deltaUserDialogService = deltaUserDialogService;
            DrawingSelectedCommand = new MvxAsyncCommand<DrawingPreviewViewItem>(DrawingSelected);
            RefreshDrawingsCommand = new MvxCommand(RefreshDrawings);
        }

        /// <summary>
        /// Only these two values are kept, and Initialize reads both, so this must run first; a
        /// parameter without a project makes Initialize fail on project.Id.
        /// </summary>
        public override void Prepare(Drawing parameter)
        {
            project = parameter.Project;
            structureNodeId = parameter.StructureNodeId;
        }

        public override async Task Initialize()
        {
            var tryAgain = false;
            // Repeats only when the user confirms a retry after a server timeout; every other path
            // ends after one pass.
            do
            {
                // Every catch hides this indicator first, so it never stays over an alert or the
                // retry prompt.
                deltaUserDialogService.ShowLoading(null, Acr.UserDialogs.MaskType.Black);
                tryAgain = false;
                try
                {
                    // The list itself always comes from the server; only the previews may come
                    // from local storage.
                    _drawings = await DrawingService.GetDrawingsAsync(project.Id, RequiredDataSource.Server, structureNodeId);
                    var previewItems = new MvxObservableCollection<DrawingPreviewViewItem>();
                    // Raised before the loop so the view can show preview loading while each
                    // missing preview is fetched.
                    PreviewLoading = true;
                    await RaisePropertyChanged(nameof(PreviewLoading));
                    foreach (Drawing item in _drawings)
                    {
                        byte[] bitmap;
                        // Preview bytes already delivered with the drawing are used; only when
                        // they are null or empty is local storage asked instead, and a preview not
                        // stored yet is fetched from the server and stored.
                        if (item.PreviewData != null && item.PreviewData.Length > 0)
                        {
                            bitmap = item.PreviewData;
                        }
                        else
                        {
                            bitmap = await DrawingService.GetDrawingPrewiewAsync(item.ProjectId, item.Id, RequiredDataSource.LocalFirst);
                        }
                        var viewItem = new DrawingPreviewViewItem
                        {
                            Drawing = item,
                            ImageByteArray = bitmap
                        };
                        previewItems.Add(viewItem);
                    }
                    // The filled collection is swapped in whole, so the view gets one PreviewItems
                    // change after every preview is ready instead of one per item.
                    PreviewItems = previewItems;
                    PreviewLoading = false;
                    await RaisePropertyChanged(nameof(PreviewLoading));
                    await RaisePropertyChanged(nameof(PreviewItems));
                    deltaUserDialogService.HideLoading();
                    // Reached only on success; a failed attempt skips the base initialization.
                    await base.Initialize();
                }

                catch (NotResponseException)
                {
                    deltaUserDialogService.HideLoading();
                    // Confirming runs a full new attempt, including the loading indicator;
                    // declining leaves the view open without previews from this attempt.
                    tryAgain = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_TaskCancelledException"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                }
                catch (NotFoundOfflineException ex)
                {
                    deltaUserDialogService.HideLoading();
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    // Not-found errors are not retried; the alert is shown and the view closes
                    // without a result.
                    await NavigationService.Close(this);
                }
                catch (NotFoundException ex)
                {
                    deltaUserDialogService.HideLoading();
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    await NavigationService.Close(this);
                }
                catch (Exception ex)
                {
                    deltaUserDialogService.HideLoading();
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    // Any other error is shown and then propagated to the caller of Initialize,
                    // with no retry.
                    throw ex;
                }
            } while (tryAgain);
        }

        public ICommand ButtonCloseClick => new MvxCommand(async () => await DoButtonCloseClickAsync());

        public async Task DoButtonCloseClickAsync()
        {
            // Clears any indicator still showing before the view closes.
            deltaUserDialogService.HideLoading();
            await NavigationService.Close(this);
        }

        public IMvxAsyncCommand<DrawingPreviewViewItem> DrawingSelectedCommand { get; private set; }

        private async Task DrawingSelected(DrawingPreviewViewItem selectedDrawing)
        {
            deltaUserDialogService.HideLoading();
            // The selected item's drawing becomes this view model's result, returned to whoever
            // navigated here.
            await NavigationService.Close(this, selectedDrawing.Drawing);
        }

        public MvxNotifyTask LoadDrawingsTask { get; private set; }
        public IMvxCommand RefreshDrawingsCommand { get; private set; }
    }

    /// <summary>
    /// Pairs a drawing with its preview bytes, taken from the drawing itself or from the preview
    /// lookup when the drawing has none.
    /// </summary>
    public class DrawingPreviewViewItem
    {
        public byte[] ImageByteArray { get; set; }
        public Drawing Drawing { get; set; }
    }
}

/*
 * Fetches a drawing preview for an entry through the drawing service and publishes it on the
 * Preview property, with a loading flag set around the fetch. When the server does not respond,
 * the user can choose to retry, which repeats the do-while loop. Other known errors show a toast
 * or alert and leave the preview null, and any other exception is shown and then rethrown. The
 * context menu list is built lazily on first read, and both of its items use DeleteDrawingCommand,
 * which only raises a property-changed notification.
 */
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using JalvaTro.Data.Interfaces;

namespace GalroVan.Core.ViewModels
{
    /// <summary>
    /// Loads the drawing preview for an entry, storing it for offline use, and offers a context menu
    /// for the drawing.
    /// </summary>
    public class DrawingPreviewViewModel : MvxViewModel
    {
        private IDrawingService DrawingService { get; set; }
        protected IDeltaUserDialogService DeltaUserDialogService { get; set; }
        /// <summary>
        /// Project must be set before GetDrawingPreviewWithMarks runs, because its Id is read
        /// there; the delete command is created once here and shared by both menu items.
        /// </summary>
        public DrawingPreviewViewModel(Project project, IDrawingService drawingService, IDeltaUserDialogService deltaUserDialogService)
        {
            Project = project;
            DrawingService = drawingService;
            DeltaUserDialogService = deltaUserDialogService;

            DeleteDrawingCommand = new MvxAsyncCommand(DeleteDrawing);
        }

        public Project Project { get; set; }
        /// <summary>
        /// Returns the preview bytes, or null after a handled error, and stores the same value in
        /// Preview with a change notification so bound views refresh.
        /// </summary>
        public async Task<byte[]> GetDrawingPreviewWithMarks(IEntryWithDrawingMarks entry)
        {
            PreviewLoading = true;
            byte[] preview = null;
            // tryAgain drives the do-while loop and is reset at the start of each pass, so only a
            // confirmed retry after a no-response error loops again.
            bool tryAgain = false;
            do
            {
                tryAgain = false;
                try
                {
                    // Needs Project and entry.Drawing to be non-null; otherwise the
                    // NullReferenceException is caught by the last handler and rethrown. Online
                    // the preview is fetched and stored; offline the stored one is read.
                    preview = await DrawingService.GetDrawingPrewiewAsync(Project.Id, entry.Drawing.Id, RequiredDataSource.ServerFirst);
                }
                catch (NotResponseException)
                {
                    // ConfirmAsync returns true when the user taps the TryAgain button, which
                    // repeats the request; false leaves preview null and ends the loop.
                    tryAgain = await DeltaUserDialogService.ConfirmAsync($"{CoreResourceManager.GetResourceString("drawing_PreviewLoadinError")} \n{CoreResourceManager.GetResourceString("sync_NotResponseException")}", CoreResourceManager.GetResourceString("sync_ServerError"), CoreResourceManager.GetResourceString("common_TryAgain"));
                    if (!tryAgain)
                    {
                        preview = null;
                        PreviewLoading = false;
                    }
                    
                }
                catch (NotFoundOfflineException)
                {
                    // Offline with no stored preview, only a toast is shown rather than a dialog,
                    // and the method returns null.
                    await DeltaUserDialogService.ToastAsync(CoreResourceManager.GetResourceString("drawing_PreviewNotFoundOffline"));
                    preview = null;
                    PreviewLoading = false;
                }
                catch (NotFoundException ex)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(ex);
                    preview = null;
                    PreviewLoading = false;
                }
                catch (InvalidRequestException ex)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService, true).ShowAlertAsync(ex);
                    preview = null;
                    PreviewLoading = false;
                }
                catch (InternalServerErrorException ex)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService, true).ShowAlertAsync(ex);
                    preview = null;
                    PreviewLoading = false;
                }
                catch (Exception e)
                {
                    // Unknown errors are shown and then rethrown, so the caller gets the exception
                    // and Preview keeps its previous value.
                    await new ExceptionAlertHelper(DeltaUserDialogService).ShowAlertAsync(e);
                    PreviewLoading = false;
                    throw e;
                }
            } while (tryAgain);
            // Reached on every exit that does not throw, so the loading flag is cleared after a
            // successful fetch as well.
            PreviewLoading = false;
            
            Preview = preview;
            await this.RaisePropertyChanged(() => Preview);
            return preview;
        }
        /// <summary>
        /// These are plain auto-properties that raise no change notification when set; only Preview
        /// gets one, and it is raised explicitly in GetDrawingPreviewWithMarks.
        /// </summary>
        public bool PreviewLoading { get; set; } = false;
        public byte[] Preview { get; set; } = null;


        /// <summary>
        /// Backing list for ContextMenuItems, created on first read and then reused.
        /// </summary>
        private List<GalroVan.Core.Classes.MyMenuItem> _ContextMenuItems;
        public List<GalroVan.Core.Classes.MyMenuItem> ContextMenuItems
        {
            get
            {
                
                if (_ContextMenuItems == null)
                {
                    _ContextMenuItems = new List<GalroVan.Core.Classes.MyMenuItem>();
                        
                    // The two items have Ids 0 and 1 and both sit in group 0; both are bound to
                    // DeleteDrawingCommand.
                    _ContextMenuItems.Add(new MyMenuItem()
                    {
                        Caption = CoreResourceManager.GetResourceString("dailyLog_DownloadPreview"),
                        Command = DeleteDrawingCommand,
                        Id = 0,
                        GroupId = 0,
                        Icon = "download"
                    });
                    _ContextMenuItems.Add(new MyMenuItem()
                    {
                        Caption = CoreResourceManager.GetResourceString("common_Delete"),
                        Command = DeleteDrawingCommand,
                        Id = 1,
                        GroupId = 0,
                        Icon = "download"
                    });
                }
                return _ContextMenuItems;
            }
        }

        public IMvxAsyncCommand DeleteDrawingCommand { get; private set; }
        /// <summary>
        /// Only raises a change notification named HasDrawing; no service is called.
        /// </summary>
        private async Task DeleteDrawing()
        {
            await this.RaisePropertyChanged("HasDrawing");
        }
    }
}

/*
 * Reads, uploads and deletes entry attachments through either the remote API service or the
 * offline store, chosen per call by RequiredDataSource using the same Server, Local, LocalFirst
 * and ServerFirst modes. Read methods write the fetched bytes onto the passed EntryAttachment
 * (Data or Preview), and the server paths persist that attachment with StoreEntryAttachment.
 * PostAttachmentAsync replaces the local record with one under the server-assigned id.
 * SyncAttachmentsToServer walks a collection and calls PostAttachmentAsync or
 * DeleteAttachmentAsync in Server mode according to each item's EditState, then removes deleted
 * items from the collection.
 */
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalroVan.Data.Models;
using GalroVan.Data.Classes;

namespace GalroVan.Core.Services.Implementations
{
    public class EntryAttachmentService : IEntryAttachmentService
    {
        private readonly IEntryAttachmentApiService EntryAttachmentApiService;
        private readonly IEntryAttachmentOfflineService EntryAttachmentOfflineService;
        private ConnectivityService connectivityService;

        public EntryAttachmentService(IEntryAttachmentApiService attachmentApiService, IEntryAttachmentOfflineService attachmentOfflineService, ConnectivityService connectivityService)
        {
            EntryAttachmentApiService = attachmentApiService;
            EntryAttachmentOfflineService = attachmentOfflineService;
            this.connectivityService = connectivityService;
        }

        /// <summary>
        /// Each branch wraps the bytes in a new EntryAttachmentPreview on attachment.Preview,
        /// except the disconnected ServerFirst branch, which returns the bytes and leaves Preview
        /// unchanged.
        /// </summary>
        public async Task<Byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Byte[] data = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!connectivityService.IsConnected())
                        throw new NotConnectedException();

                    data = await EntryAttachmentApiService.GetAttachmentPrewiewAsync(attachment);
                    // Preview is set before StoreEntryAttachment, so the attachment passed to the
                    // store already carries the new preview.
                    attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };
                    await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    break;

                case RequiredDataSource.Local:
                    data = await EntryAttachmentOfflineService.GetAttachmentPrewiewAsync(attachment);
                    attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await EntryAttachmentOfflineService.GetAttachmentPrewiewAsync(attachment);
                        attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };
                    }
                    catch (Exception e)
                    {
                        // Any exception from the offline read leads here, with no connectivity
                        // check before the API call, unlike GetAttachmentDataAsync.
                        data = await EntryAttachmentApiService.GetAttachmentPrewiewAsync(attachment);
                        attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (connectivityService.IsConnected())
                    {
                        data = await EntryAttachmentApiService.GetAttachmentPrewiewAsync(attachment);
                        attachment.Preview = new EntryAttachmentPreview(attachment) { Data = data };
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    else
                    {
                        data = await EntryAttachmentOfflineService.GetAttachmentPrewiewAsync(attachment);
                    }
                    break;
            }
            return data;
        }

        public async Task<Byte[]> GetAttachmentDataAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // Supplies an empty CancellationToken, so the download cannot be cancelled through
            // this overload.
            return await GetAttachmentDataAsync(attachment, default(CancellationToken), requiredServerData);
        }

        /// <summary>
        /// The token is passed only to the API downloads; offline reads and StoreEntryAttachment do
        /// not receive it.
        /// </summary>
        public async Task<Byte[]> GetAttachmentDataAsync(EntryAttachment attachment, CancellationToken cancellationToken, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            Byte[] data = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!connectivityService.IsConnected())
                        throw new NotConnectedException();

                    data = await EntryAttachmentApiService.GetAttachmentDataAsync(attachment, cancellationToken);
                    attachment.Data = data;
                    await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    break;

                case RequiredDataSource.Local:
                    data = await EntryAttachmentOfflineService.GetAttachmentDataAsync(attachment);
                    attachment.Data = data;
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await EntryAttachmentOfflineService.GetAttachmentDataAsync(attachment);
                        // A cached copy shorter than attachment.Size counts as a miss. For
                        // example, with Size 2048 and 1000 bytes cached, the exception sends
                        // control to the catch and the file is downloaded again. A null result
                        // also lands in the catch, because reading data.Length throws.
                        if(data.Length < attachment.Size)
                        {
                            throw new Exception();
                        }
                        attachment.Data = data;
                    }
                    catch
                    {
                        // When disconnected, the cache miss is reported as
                        // NotFoundOfflineException instead of attempting the download.
                        if (!connectivityService.IsConnected())
                            throw new NotFoundOfflineException();

                        data = await EntryAttachmentApiService.GetAttachmentDataAsync(attachment, cancellationToken);
                        attachment.Data = data;
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (connectivityService.IsConnected())
                    {
                        data = await EntryAttachmentApiService.GetAttachmentDataAsync(attachment, cancellationToken);
                        attachment.Data = data;
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    else
                    {
                        data = await EntryAttachmentOfflineService.GetAttachmentDataAsync(attachment);
                        attachment.Data = data;
                    }
                    break;
            }
            return data;
        }

        /// <summary>
        /// Returns the attachment's id after saving: the server-assigned id when posted, otherwise
        /// whatever StoreEntryAttachment returns.
        /// </summary>
        public async Task<Int32> PostAttachmentAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            // An attachment with no bytes is removed from the offline store and rejected before
            // any upload is attempted.
            if (attachment.Data == null || attachment.Data.Length == 0)
            {
                await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                throw new NoAttahcmentDataExceptoion();
            }


            // An EntryId below zero forces Local, whatever mode was requested. For example, a
            // Server call with EntryId -3 skips the connectivity check and only stores the
            // attachment offline.
            if (attachment.EntryId < 0)
                requiredServerData = RequiredDataSource.Local;

            Int32 id = attachment.Id;
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!connectivityService.IsConnected())
                        throw new NotConnectedException();

                    id = await EntryAttachmentApiService.PostAttachmentAsync(attachment);
                    // The local record is deleted while the attachment still carries its previous
                    // Id. Only then are the server id and EditState.Unchanged assigned, and the
                    // attachment is stored again.
                    await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                    attachment.Id = id;
                    attachment.EditState = EditState.Unchanged;
                    await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    break;

                case RequiredDataSource.Local:
                    // EditState is left as it was, so the attachment is not marked Unchanged.
                    id = await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        id = await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    catch (Exception e)
                    {
                        // Reached only when the local store throws; the attachment is then posted
                        // and re-stored as in Server mode.
                        id = await EntryAttachmentApiService.PostAttachmentAsync(attachment);
                        await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                        attachment.Id = id;
                        attachment.EditState = EditState.Unchanged;
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (connectivityService.IsConnected())
                    {
                        id = await EntryAttachmentApiService.PostAttachmentAsync(attachment);
                        await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                        attachment.Id = id;
                        attachment.EditState = EditState.Unchanged;
                        await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    else
                    {
                        id = await EntryAttachmentOfflineService.StoreEntryAttachment(attachment);
                    }
                    break;
            }
            return id;
        }

        /// <summary>
        /// Server-side deletes also remove the local record. Local deletes use
        /// SyncDeleteAttachmentAsync rather than DeleteAttachmentAsync and do not contact the
        /// server.
        /// </summary>
        public async Task DeleteAttachmentAsync(EntryAttachment attachment, RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst)
        {
            switch (requiredServerData)
            {
                case RequiredDataSource.Server:
                    if (!connectivityService.IsConnected())
                        throw new NotConnectedException();

                    await EntryAttachmentApiService.DeleteAttachmentAsync(attachment);
                    await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                    break;

                case RequiredDataSource.Local:
                    await EntryAttachmentOfflineService.SyncDeleteAttachmentAsync(attachment);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        await EntryAttachmentOfflineService.SyncDeleteAttachmentAsync(attachment);
                    }
                    catch (Exception e)
                    {
                        // Any exception from SyncDeleteAttachmentAsync sends control here, where a
                        // server delete is attempted with no connectivity check.
                        await EntryAttachmentApiService.DeleteAttachmentAsync(attachment);
                        await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (connectivityService.IsConnected())
                    {
                        try
                        {
                            await EntryAttachmentApiService.DeleteAttachmentAsync(attachment);
                            await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                        }
                        catch (NotFoundException e)
                        {
                            // A NotFoundException from the server still removes the local record.
                            // Other exceptions propagate and leave the local record in place.
                            await EntryAttachmentOfflineService.DeleteAttachmentAsync(attachment);
                        }
                    }
                    else
                    {
                        await EntryAttachmentOfflineService.SyncDeleteAttachmentAsync(attachment);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true if at least one new attachment failed to upload.
        /// </summary>
        public async Task<Boolean> SyncAttachmentsToServer(ObservableCollection<EntryAttachment> attachments, Int32 entryId, Section section)
        {
            Boolean SaveAttachmentError = false;

            // Items are processed by descending Id; for example, ids 12, -1 and -4 are handled in
            // that order. Items whose EditState is neither New nor Deleted are skipped.
            foreach (EntryAttachment attachment in attachments.OrderByDescending(o => o.Id))
            {
                if (attachment.EditState == EditState.New)
                {
                    try
                    {
                        // EntryId and Section are assigned before posting. Because
                        // PostAttachmentAsync switches to Local for an EntryId below zero, a
                        // negative entryId here stores the attachment offline instead of uploading
                        // it.
                        attachment.EntryId = entryId;
                        attachment.Section = section;
                        attachment.Id = await this.PostAttachmentAsync(attachment, RequiredDataSource.Server);
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded through App Center Crashes.TrackError and the
                        // loop continues with the next attachment.
                        SaveAttachmentError = true;
                        Crashes.TrackError(ex);
                    }
                }
                else if (attachment.EditState == EditState.Deleted)
                {
                    try
                    {
                        attachment.Section = section;
                        // A NotFoundException is ignored. Any other exception escapes the method,
                        // which stops the loop and skips the removal step below.
                        await this.DeleteAttachmentAsync(attachment, RequiredDataSource.Server);
                    }
                    catch (NotFoundException ex)
                    { }
                }
            }

            // ToList takes a snapshot first, because removing items from the ObservableCollection
            // while enumerating it lazily would throw InvalidOperationException.
            foreach (var attachment in attachments.Where(p => p.EditState == EditState.Deleted).ToList())
            {
                attachments.Remove(attachment);
            }

            return SaveAttachmentError;
        }
    }
    /// <summary>
    /// Thrown by PostAttachmentAsync when the attachment has null or empty Data, after its local
    /// record has been deleted.
    /// </summary>
    public class NoAttahcmentDataExceptoion : Exception
    {
        public NoAttahcmentDataExceptoion() { }
    }
}

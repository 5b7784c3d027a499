/*
 * Keeps entry attachments in the local offline store: it reads their preview or full bytes by id,
 * saves them, and handles deletes during sync. Reads throw NotFoundOfflineException when no usable
 * bytes are stored. Saving reuses those reads to keep bytes already on the device when the
 * incoming attachment lacks them. SyncDeleteAttachmentAsync chooses between removing the row and
 * storing it marked Deleted.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GalroVan.Core.Classes;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.OfflineDataProvider.Repository;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;

using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace GalroVan.Core.Services.Implementations
{
    public class EntryAttachmentOfflineService : IEntryAttachmentOfflineService
    {
        /// <summary>
        /// Shared id source, used when an attachment arrives with Id 0.
        /// </summary>
        private LocalIdGenerator localIdGenerator;

        private IEntryAttachmentRepository Repository { get; set; }

        public EntryAttachmentOfflineService(IEntryAttachmentRepository repository, LocalIdGenerator generator)
        {
            Repository = repository;
            localIdGenerator = generator;
        }

        public async Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment)
        {
            return await GetAttachmentPrewiewAsync(attachment.Id);
        }

        /// <summary>
        /// Returns the stored preview if there is one and otherwise the full data, so a list can
        /// still show something when only full bytes were saved. Throws when the row is missing or
        /// both are null.
        /// </summary>
        public async Task<byte[]> GetAttachmentPrewiewAsync(int attachmentId)
        {
            var localData = await Repository.GetAsync(attachmentId);

            if (localData == null)
            {
                throw new NotFoundOfflineException();
            }

            if (localData.PreviewData != null)
            {
                return localData.PreviewData;
            }

            if (localData.Data != null)
            {
                return localData.Data;
            }



            throw new NotFoundOfflineException();
        }

        public async Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment)
        {
            return await GetAttachmentDataAsync(attachment.Id);
        }

        /// <summary>
        /// Unlike the preview read, this has no fallback: a missing row and a null Data both throw.
        /// </summary>
        public async Task<byte[]> GetAttachmentDataAsync(int attachmentId)
        {
            var localData = await Repository.GetAsync(attachmentId);

            if (localData == null || localData.Data == null)
            {
                throw new NotFoundOfflineException();
            }

            return localData.Data;
        }

        /// <summary>
        /// An Id of 0 is replaced by a local id on the caller's own object before the model is
        /// built, and that id is what the method returns.
        /// </summary>
        public async Task<int> StoreEntryAttachment(EntryAttachment attachment)
        {
            if (attachment.Id == 0)
            {
                attachment.Id = localIdGenerator.GetId();
            }

            var attachmentOffline = new EntryAttachmentOfflineModel(attachment);

            // An incoming preview with at least one byte wins. Otherwise the preview already
            // stored under this id is reused, which can be the stored full data. If nothing is
            // stored, the exception is swallowed and the model keeps its constructed value.
            if (attachment.Preview != null && attachment.Preview.Data != null && attachment.Preview.Data.Length > 0)
            {
                attachmentOffline.PreviewData = attachment.Preview.Data;
            }
            else
            {
                try
                {
                    attachmentOffline.PreviewData = await GetAttachmentPrewiewAsync(attachment);
                }
                catch
                {

                }
            }

            // This fills attachment.Data after the offline model was already built from the
            // attachment, so the loaded bytes are also copied to the model.
            if (attachment.Data == null || attachment.Data.Length == 0)
            {
                try
                {
                    attachment.Data = await GetAttachmentDataAsync(attachment);
                    attachmentOffline.Data = attachment.Data;
                }
                catch
                {

                }
            }

            // If the first insert throws, the table is created between two one-second pauses and
            // the insert is tried once more. A second failure reaches the caller.
            try
            {
                await Repository.InsertAsync(attachmentOffline);
            }
            catch (Exception)
            {
                /*Couldnt insert*/

                await Task.Delay(1000);
                await Repository.CreateTable();
                await Task.Delay(1000);
                await Repository.InsertAsync(attachmentOffline);
            }

            return attachment.Id;
        }



        public async Task<int> DeleteAttachmentAsync(EntryAttachment attachment)
        {
            var attachmentOffline = new EntryAttachmentOfflineModel(attachment);

            return await Repository.DeleteAsync(attachmentOffline);
        }

        /// <summary>
        /// Does nothing when no local row exists. A row still in New state is deleted outright. Any
        /// other row is stored again with EditState Deleted, which runs StoreEntryAttachment's byte
        /// lookups again.
        /// </summary>
        public async Task SyncDeleteAttachmentAsync(EntryAttachment attachment)
        {
            var attachmentOffline = await Repository.GetAsync(attachment.Id);

            if (attachmentOffline != null)
            {
                /*Newly Added*/
                if (attachmentOffline.EditState == (int)EditState.New)
                {
                    await DeleteAttachmentAsync(attachment);
                    return;

                }

                /*Might be other changes allready*/
                attachment.EditState = EditState.Deleted;
                await StoreEntryAttachment(attachment);
            }


        }
    }
}

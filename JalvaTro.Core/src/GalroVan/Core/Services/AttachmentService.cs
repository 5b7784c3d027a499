/*
 * Turns camera captures, gallery picks and general file picks into in-memory AttachmentInfo
 * objects. The capture and gallery methods first check device support, alerting and returning null
 * when it is missing; SelectFile skips that step. Each method then checks the permissions it
 * needs, requests the ones not granted, checks again and throws MediaPermissionException if any is
 * still denied. Only then does it run the platform picker and read the whole result into a byte
 * array through StreamToByteArray, and a null from a picker comes back as a null result. The
 * gallery-save flag is read once from settings at construction and shared by the photo and video
 * capture paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GalroVan.Core.Classes;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;
using MimeMapping;
using MvvmCross.Logging;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace GalroVan.Core.Services
{
    public class AttachmentService : IAttachmentService
    {
        public IDocumentViewer DocumentViewer;
        protected IDeltaUserDialogService DeltaUserDialogService;
        protected readonly IMvxLog _log;

        /// <summary>
        /// Read once in the constructor, so a later change to the setting only takes effect for a
        /// newly built service; it is also ignored when TakePhoto receives its own options.
        /// </summary>
        bool saveToAlbum;

        public AttachmentService(
            IDocumentViewer documentViewer,
            IDeltaUserDialogService deltaUserDialogService,
            IMvxLogProvider logProvider,
            ISettings settings)
        {
            _log = logProvider.GetLogFor<AttachmentService>();
            DocumentViewer = documentViewer;
            DeltaUserDialogService = deltaUserDialogService;
            saveToAlbum = settings.GetValueOrDefault(GlobalSettings.SavePhotoToGalleryGlobal, false);
        }


        /// <summary>
        /// Returns null when the camera is unavailable or returns no file, and throws
        /// MediaPermissionException when camera or storage access is still denied after asking.
        /// </summary>
        public async Task<AttachmentInfo> TakePhoto(string fileName = @"BuildaryPhoto.jpg", StoreCameraMediaOptions options = null)
        {
            _log.Debug($"EntryAttachmentManager TakePhoto");

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_CameraIsUnaviable"), JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_NoCamera"), JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_button_ok"));
                return null;
            }

            // Each permission is requested only if not already granted, and the request's own
            // result is ignored because the fresh checks below decide; both prompts are shown
            // before either failure is reported.
            var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

            var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (statusCamera != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();

            statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();

            if (statusCamera != PermissionStatus.Granted || statusStorage != PermissionStatus.Granted)
                throw new MediaPermissionException();

            _log.Debug($"EntryAttachmentManager TakePhoto CrossMedia.Current.TakePhotoAsync");
            // Caller-supplied options are used as they are, so fileName and the gallery flag only
            // apply to this default set.
            if (options == null)
                options = new StoreCameraMediaOptions()
                {
                    Directory = "Buildary",
                    Name = fileName,
                    SaveToAlbum = saveToAlbum,
                    SaveMetaData = true
                };
            var file = await CrossMedia.Current.TakePhotoAsync(options);

            // Name comes from the path the plugin reports for the saved file, and FileUpdatedAt is
            // the local time of the capture, not the file's own timestamp.
            if (file != null)
                return new AttachmentInfo()
                {
                    FileData = StreamToByteArray(file.GetStream()),
                    Name = Path.GetFileName(file.Path),
                    FileUpdatedAt = DateTime.Now
                };
            else
                return null;
        }

        /// <summary>
        /// Only storage permission is checked here, and picking goes through Xamarin.Essentials
        /// MediaPicker instead of the media plugin used for capture.
        /// </summary>
        public async Task<AttachmentInfo> PickPhoto(PickMediaOptions options = null)
        {
            _log.Debug($"EntryAttachmentManager PickPhoto");

            if (!CrossMedia.Current.IsTakePhotoSupported)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_DeviceNotSupportedOperation"), null, JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_button_ok"));
                return null;
            }

            var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

            statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                throw new MediaPermissionException();

            _log.Debug($"EntryAttachmentManager TakePhoto CrossMedia.Current.TakePhotoAsync");

            // Any failure from the picker or from reading the picked stream is swallowed and
            // reported as null, so callers can't tell an error from a cancelled pick; the
            // permission exception above is outside this try and still propagates.
            try
            {
                var file = await MediaPicker.PickPhotoAsync();
                if (file != null)
                    return new AttachmentInfo()
                    {
                        FileData = StreamToByteArray(await file.OpenReadAsync()),
                        Name = file.FileName,
                        FileUpdatedAt = DateTime.Now
                    };
                else
                    return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike TakePhoto, this also needs microphone permission and always builds its own
        /// options, so the gallery flag from settings applies to every recording.
        /// </summary>
        public async Task<AttachmentInfo> TakeVideo(string fileName = @"BuildaryVideo.mp4")
        {
            _log.Debug($"EntryAttachmentManager TakeVideo");

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_CameraIsUnaviable"), JalvaTro.Core.Properties.Resources.ResourceManager.GetString("attachment_NoCamera"), JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_button_ok"));
                return null;
            }

            var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

            var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            if (statusCamera != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();

            // Microphone access is requested last, after storage and camera, and all three are
            // rechecked together below.
            var statusMicro = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();
            if (statusMicro != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();

            statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            statusMicro = await CrossPermissions.Current.CheckPermissionStatusAsync<MicrophonePermission>();

            if (statusCamera != PermissionStatus.Granted || statusStorage != PermissionStatus.Granted || statusMicro != PermissionStatus.Granted)
                throw new MediaPermissionException();

            _log.Debug($"EntryAttachmentManager TakePhoto CrossMedia.Current.TakePhotoAsync");

            var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions()
            {
                Directory = "Buildary",
                Name = fileName,
                SaveToAlbum = saveToAlbum,
                SaveMetaData = true
            });

            if (file != null)
                return new AttachmentInfo()
                {
                    FileData = StreamToByteArray(file.GetStream()),
                    Name = Path.GetFileName(file.Path),
                    FileUpdatedAt = DateTime.Now
                };
            else
                return null;
        }

        /// <summary>
        /// Picking a video goes through the media plugin, unlike PickPhoto, and needs only storage
        /// access.
        /// </summary>
        public async Task<AttachmentInfo> PickVideo()
        {
            _log.Debug($"EntryAttachmentManager PickVideo");

            if (!CrossMedia.Current.IsPickVideoSupported)
            {
                await DeltaUserDialogService.AlertAsync(JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_DeviceNotSupportedOperation"), null, JalvaTro.Core.Properties.Resources.ResourceManager.GetString("common_button_ok"));
                return null;
            }

            var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

            statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (statusStorage != PermissionStatus.Granted)
                throw new MediaPermissionException();

            _log.Debug($"EntryAttachmentManager TakePhoto CrossMedia.Current.TakePhotoAsync");

            var file = await CrossMedia.Current.PickVideoAsync();
            if (file != null)
                return new AttachmentInfo()
                {
                    FileData = StreamToByteArray(file.GetStream()),
                    Name = Path.GetFileName(file.Path),
                    FileUpdatedAt = DateTime.Now
                };
            else
                return null;
        }


        /// <summary>
        /// Lets the user pick any file, rejects it by extension or size, and returns it with size
        /// and MIME type filled in. Every exception inside, including the ones thrown here for
        /// permission, blacklist and size, is recorded in App Center Crashes before being rethrown
        /// to the caller.
        /// </summary>
        public async Task<AttachmentInfo> SelectFile(IList<string> filesBlackList = null)
        {
            try
            {
                _log.Debug($"EntryAttachmentManager SelectFile CrossFilePicker.Current.PickFile");


                var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (statusStorage != PermissionStatus.Granted)
                    await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();

                statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (statusStorage != PermissionStatus.Granted)
                    throw new MediaPermissionException();

                FileResult file;
                PickOptions opt = new PickOptions();
                file = await FilePicker.PickAsync();

                if (file != null)
                {
                    // The extension is compared without its leading dot: report.pdf yields pdf, so
                    // the blacklist must hold bare extensions. Contains uses the list's own
                    // comparison, which for a List<string> is case-sensitive, so PDF would not
                    // match pdf.
                    var fileExtention = Path.GetExtension(file.FileName).TrimStart('.');
                    if (filesBlackList != null && filesBlackList.Contains(fileExtention))
                        throw new BlackListFileExeption(file.FileName);

                    // The whole file is read into memory before the size limit is checked.
                    var bytes = StreamToByteArray(await file.OpenReadAsync());
                    // The limit is 100,000,000 bytes, about 95 MiB: a 150,000,000-byte file throws
                    // BigFileExeption, while one of exactly 100,000,000 bytes passes.
                    if (file != null && bytes.Length > 100000000)
                        throw new BigFileExeption();

                    return new AttachmentInfo()
                    {
                        FileData = bytes,
                        Name = file.FileName,
                        FileUpdatedAt = DateTime.Now,
                        Size = bytes.Length,
                        MimeType = MimeUtility.GetMimeMapping(file.FileName)
                    };
                }

                // Reached when the user dismisses the picker without choosing a file.
                return null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw e;
            }
        }

        /// <summary>
        /// Copies the stream from its current position to its end into a new array; a stream
        /// already read to the end gives an empty array, and a null stream throws.
        /// </summary>
        public byte[] StreamToByteArray(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}

// Stand-in for Xam.Plugin.Media (not served): plain stand-in. There is no camera or gallery: taking or picking a photo hands
// back the file named by CrossMedia.PhotoPath, a video the one named by CrossMedia.VideoPath; none named is a cancelled pick (null).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Full, MaxWidthHeight }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public bool SaveMetaData { get; set; } = true;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions { }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; } = true;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => streamGetter();

        public void Dispose() { }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params string[] permissions) : base("Permissions are required: " + string.Join(", ", permissions ?? new string[0]))
        {
            Permissions = permissions;
        }

        public string[] Permissions { get; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default);
        Task<MediaFile> PickVideoAsync(CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        /// <summary>The file the camera takes and the gallery picks as a photo; null: the user cancels (null result).</summary>
        public static string PhotoPath { get; set; }

        /// <summary>The file the camera takes and the gallery picks as a video; null: the user cancels (null result).</summary>
        public static string VideoPath { get; set; }
    }

    public class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => File(CrossMedia.PhotoPath);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) => File(CrossMedia.PhotoPath);

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, CancellationToken token = default) => File(CrossMedia.VideoPath);

        public Task<MediaFile> PickVideoAsync(CancellationToken token = default) => File(CrossMedia.VideoPath);

        static Task<MediaFile> File(string path) =>
            Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path, () => System.IO.File.OpenRead(path)));
    }
}

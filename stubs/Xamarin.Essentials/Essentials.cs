// Stand-in for Xamarin.Essentials (the served 1.8.1 netstandard build throws on this platform): only the members the app
// calls. SecureStorage keeps its values in a file of the app's data folder (LocalApplicationData/JalvaTro, beside the
// settings); Geolocation answers with the location a host or test sets (environment variable JALVATRO_LOCATION or the
// setting "essentials_location", "latitude,longitude[,accuracy]"; none set: null); the pickers hand back the file a host or
// test names; Browser and Launcher record what they were asked to open; permissions are granted.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Settings;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public enum GeolocationAccuracy { Default = 0, Lowest = 1, Low = 2, Medium = 3, High = 4, Best = 5 }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public static class Platform
    {
        // activity, bundle and grantResults are Android types on a device; object here so no Android reference is needed.
        public static void Init(object activity, object bundle) { }
        public static void OnResume(object activity = null) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults) { }
    }

    public static class SecureStorage
    {
        const string FileName = "securestorage";
        static readonly FileSettings store = new FileSettings();

        public static Task<string> GetAsync(string key) => Task.FromResult(store.GetValueOrDefault(key, (string)null, FileName));

        public static Task SetAsync(string key, string value)
        {
            store.AddOrUpdateValue(key, value, FileName);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var found = store.GetValueOrDefault(key, (string)null, FileName) != null;
            store.Remove(key, FileName);
            return found;
        }
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        public const string EnvironmentVariable = "JALVATRO_LOCATION";
        public const string SettingKey = "essentials_location";

        static Location Configured()
        {
            var text = Environment.GetEnvironmentVariable(EnvironmentVariable) ?? CrossSettings.Current.GetValueOrDefault(SettingKey, (string)null);
            var parts = text?.Split(',');
            if (parts == null || parts.Length < 2)
                return null;
            double Part(int i) => double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            return new Location(Part(0), Part(1)) { Accuracy = parts.Length > 2 ? Part(2) : (double?)null };
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Configured());
        public static Task<Location> GetLocationAsync() => Task.FromResult(Configured());
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Configured());
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Configured());
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        // The app is the Android one; the host running it is no phone maker's.
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Manufacturer => "Unknown";
    }

    public static class Browser
    {
        // The last uri the app asked to open, for a test or host to check.
        public static string LastOpenedUri { get; set; }

        public static Task<bool> OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            LastOpenedUri = uri;
            return Task.FromResult(true);
        }
    }

    public abstract class FileBase
    {
        protected FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest(string title, ReadOnlyFile file)
        {
            Title = title;
            File = file;
        }
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        // The last uri or file path the app asked to open, for a test or host to check.
        public static string LastOpenedUri { get; set; }

        public static Task<bool> OpenAsync(OpenFileRequest request)
        {
            LastOpenedUri = request.File.FullPath;
            return Task.FromResult(true);
        }
    }

    public class PickOptions { }

    public class MediaPickerOptions { }

    public static class FilePicker
    {
        // The file the "user" picks: a test or host names it; null answers as a user who cancels.
        public static string PickedFilePath { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(PickedFilePath == null ? null : new FileResult(PickedFilePath));
    }

    public static class MediaPicker
    {
        // The photo the "user" picks: a test or host names it; null answers as a user who cancels.
        public static string PickedPhotoPath { get; set; }

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) =>
            Task.FromResult(PickedPhotoPath == null ? null : new FileResult(PickedPhotoPath));
    }
}

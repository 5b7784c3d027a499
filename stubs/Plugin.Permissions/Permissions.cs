// Stand-in for Plugin.Permissions (not served): plain stand-in. There is no device to ask, so every permission is granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Microphone, Storage }

    public enum PermissionStatus { Denied, Granted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) { Permission = permission; }
        public Permission Permission { get; }
    }

    public class StoragePermission : BasePermission { public StoragePermission() : base(Permission.Storage) { } }

    public class CameraPermission : BasePermission { public CameraPermission() : base(Permission.Camera) { } }

    public class MicrophonePermission : BasePermission { public MicrophonePermission() : base(Permission.Microphone) { } }

    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => CheckPermissionStatusAsync(new T().Permission);

        /// <summary>
        /// No system prompt is shown: a request only returns the check result, where the plugin
        /// asks the user for the permission on Android.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => CheckPermissionStatusAsync(new T().Permission);

        /// <summary>
        /// Any permission reads as Granted without looking at the device, where the plugin reports
        /// what the app has actually been granted.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>Android hands on the activity's permission result (an Android.Content.PM.Permission[]); nothing waits for it.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults) { }
    }
}

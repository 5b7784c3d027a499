/*
 * Asks for storage permission when it is not yet granted, then opens the platform file picker. It
 * also copies a stream into a byte array.
 */
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalvaTro.Core.Helpers
{
    class DeltaFilePicker
    {
        static public async Task<FileResult> PickFile()
        {
            var perm = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();
            if (perm != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.StoragePermission>();
            }

            // The status is checked again because the result of the request call is ignored. A
            // refusal stops here, before the picker opens.
            perm = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();
            if (perm != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                // The exception is given an empty permission list.
                throw new MediaPermissionException(new string[] { });
            }

            return await FilePicker.PickAsync();
        }

        static public byte[] StreamToByteArray(System.IO.Stream input)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                // Copies from the input's current position to its end. Only the memory stream is
                // disposed here, not the input.
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}

namespace GalroVan.Core.Classes
{
    /// <summary>
    /// Preference keys and shared constants. Renaming a key makes values saved under the old key
    /// unreachable.
    /// </summary>
    public static class GlobalSettings
    {
        public static int HintDelayGlobal = 500;
        public static string UserIdKey = "pref_user_id";
        /// <summary>
        /// used for syncing the drawing tiles to the device
        /// </summary>
        public static string SyncDrawingsTilesGlobal = "pref_offline_sync_drawing_tiles";
        /// <summary>
        /// used for syncing the attachments to the device
        /// </summary>
        public static string SyncAttachmentsGlobal = "pref_offline_sync_attachments";
        /// <summary>
        /// used for get the desire to edit the offline data or not
        /// </summary>
        public static string NoOfflineEditingModeGlobal = "pref_cant_edit_offline_mode";

        public static string SavePhotoToGalleryGlobal = "pref_save_photo_to_gallery";
        public static string ServerSyncPriorityPreference = "pref_sync_server_priority";
        public static string ForReviewPreference = "pref_for_review";

        /// <summary>
        /// Prefix used with server error codes when building resource keys.
        /// </summary>
        public static string ServerErrorResourcePrefix = "serverErrorCode";

        /// <summary>
        /// Changing this name makes the app open a new, empty database file.
        /// </summary>
        public static string DBNameString = "ElterelDeltaDatabase.db";
    }
}

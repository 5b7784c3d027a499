namespace GalroVan.Data.Classes
{
    /// <summary>
    /// Sync state of a local record; values are stored as integers, so adding members anywhere but
    /// the end changes the meaning of saved data.
    /// </summary>
    public enum EditState
    {
        /// <summary>
        /// Necha (zaznam) se nemeni.
        /// </summary>
        Unchanged = 0,

        /// <summary>
        /// Novy zaznam (jeste se synchronizuje na backend).
        /// </summary>
        New,

        /// <summary>
        /// Smazany zaznam v lokalni databazi (po uploadu "hlavicky").
        /// </summary>
        Deleted,

        /// <summary>
        /// Zaznam jen pro cteni.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// Neznamy stav.
        /// </summary>
        Unknown,

        /// <summary>
        /// Zmena v zaznamu (sync je "cilem", ceka se na upload).
        /// </summary>
        Changed,

        /// <summary>
        /// Zmena pouze meta (napr. v objektu Day, ci jeho podobjektech).
        /// </summary>
        MetaDataChanged,

        /// <summary>
        /// Kopirovany zaznam
        /// </summary>
        Copied,

        /// <summary>
        /// Zaznam smazan pri zavedeni do offline na serveru.
        /// </summary>
        DeletedOnServer
    }
}

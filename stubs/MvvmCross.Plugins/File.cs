// Stand-in for MvvmCross.Plugin.File 7 (not served): IMvxFileStore on real files. A relative path is taken under BasePath
// (the app's files folder; on Android Context.FilesDir, here Environment.SpecialFolder.Personal, made if missing, unless
// DefaultBasePath is set); an absolute path is used as it is.
using System;
using System.IO;
using MvvmCross.Plugin;

namespace MvvmCross.Plugin.File
{
    public interface IMvxFileStore
    {
        string NativePath(string path);
        string PathCombine(string items0, string items1);
        Stream OpenRead(string path);
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        bool TryReadBinaryFile(string path, out byte[] contents);
        void DeleteFile(string path);
        DateTime GetLastWriteTimeUtc(string path);
    }

    public class MvxFileStore : IMvxFileStore
    {
        public MvxFileStore(string basePath = null)
        {
            BasePath = basePath ?? DefaultBasePath ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }

        /// <summary>Base folder for stores made later (e.g. set by a test or host before the plugin loads).</summary>
        public static string DefaultBasePath { get; set; }

        public string BasePath { get; }

        protected virtual string FullPath(string path) => Path.Combine(BasePath, path);

        public string NativePath(string path) => FullPath(path);

        public string PathCombine(string items0, string items1) => Path.Combine(items0, items1);

        public Stream OpenRead(string path) => new FileStream(FullPath(path), FileMode.Open, FileAccess.Read, FileShare.Read);

        public bool Exists(string path) => System.IO.File.Exists(FullPath(path));

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(FullPath(folderPath));

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            var fullPath = FullPath(path);
            if (!System.IO.File.Exists(fullPath))
            {
                contents = null;
                return false;
            }
            contents = System.IO.File.ReadAllBytes(fullPath);
            return true;
        }

        public void DeleteFile(string path)
        {
            var fullPath = FullPath(path);
            if (System.IO.File.Exists(fullPath))
                System.IO.File.Delete(fullPath);
        }

        public DateTime GetLastWriteTimeUtc(string path) => System.IO.File.GetLastWriteTimeUtc(FullPath(path));
    }

    /// <summary>Registers IMvxFileStore.</summary>
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
    }
}

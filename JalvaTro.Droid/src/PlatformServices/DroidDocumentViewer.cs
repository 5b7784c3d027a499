/*
 * Opens local files in another app and writes streams to disk. ShowDocumentFile wraps a path in a
 * content URI from the app's FileProvider and starts a view intent from the application context.
 * The two stream methods first copy the stream to a file, overwriting any file of that name, and
 * ShowDocumentStreamAsync then hands that path to ShowDocumentFile.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Webkit;
using Java.IO;

using MvvmCross;
using MvvmCross.Platforms.Android;

using AndroidX.Core.Content;

using JalvaTro.Core;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Helpers.PlatformInterfaces;




namespace JalvaTro.Droid.PlatformServices
{
    public class DroidDocumentViewer : DocumentViewer, IDocumentViewer
    {

        private ILog _log;

        public DroidDocumentViewer(ILog log) : base()
        {
            _log = log;
        }

        private const int INTENT_REQUEST = 007896;

        public bool ShowDocumentFile(string filepath, string mimeType = "")
        {

            if (mimeType == "")
            {
                // Runs only when no MIME type was passed; the path is lowercased first so an
                // extension such as .PDF still maps, and an unknown extension yields null.
                mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(filepath.ToLower()));
            }
           

           
            var docFile = new Java.IO.File(filepath);

            // The authority must match a provider declared for the app; this call sits outside the
            // try, so a file outside the provider's configured paths throws to the caller instead
            // of returning false.
            var photoURI = FileProvider.GetUriForFile(Android.App.Application.Context, JalvaTroCompanySettings.AndroidBundleName + ".fileprovider", docFile);
            var intent = new Intent();
            intent.SetAction(Intent.ActionView);
            intent.SetDataAndType(photoURI, mimeType);
            // NewTask is required because the start comes from the application context, not an
            // activity; the grant flags let the viewer open the content URI.
            intent.SetFlags(
                ActivityFlags.NewTask |
                ActivityFlags.NewDocument |
                ActivityFlags.GrantReadUriPermission |
                ActivityFlags.GrantWriteUriPermission |
                ActivityFlags.GrantPersistableUriPermission |
                ActivityFlags.GrantPrefixUriPermission
                );

            try
            {
               
                 MvvmCross.Mvx.IoCProvider.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
                 return true;
            }
            catch (Exception ex)
            {
              
                _log.AddLog($"{this.GetType().ToString()} : {ex.Message}");

                // Failures such as no app able to view the type are logged, shown to the user and
                // reported as false.
                Acr.UserDialogs.UserDialogs.Instance.Alert(ex.Message);

                return false;
            }

           


        }


        public async Task<bool> ShowDocumentStreamAsync(Stream stream, string fileName, string mimeType)
        {


          
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string fileNamePath = System.IO.Path.Combine(path, fileName);

            FileStream fileStream = System.IO.File.Create(fileNamePath);
            // The stream must be seekable, since it is rewound so that content already read is
            // still copied.
            stream.Seek(0, SeekOrigin.Begin);
            await stream.CopyToAsync(fileStream);
           fileStream.Close();

           
            return ShowDocumentFile(fileNamePath, mimeType);
        }

        public async Task<string> SaveFileStreamAsync(Stream stream, string fileName, string filepath = "")
        {

            if (string.IsNullOrEmpty(filepath))
            {
                filepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            }
            else
            {
                // An empty path means the app's documents folder, the literal "download" means the
                // shared Downloads folder, and any other value is used as the directory.
                if (filepath == "download")
                {
                    filepath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath
                , Android.OS.Environment.DirectoryDownloads);
                }
            }
           
           
            string fileNamePath = System.IO.Path.Combine(filepath, fileName);

            FileStream fileStream = System.IO.File.Create(fileNamePath);
            stream.Seek(0, SeekOrigin.Begin);
            await stream.CopyToAsync(fileStream);
            fileStream.Close();


            return fileNamePath;
        }


    }
}

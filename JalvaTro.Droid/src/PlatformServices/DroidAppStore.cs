/*
 * Checks the installed app against the version shown on its Google Play page and sends the user
 * there to update. The store version comes from fetching the page HTML and taking the first
 * version-shaped text inside a particular span. CompareVersion and NewAppStoreVersionAvailable
 * both build on that value and on the installed VersionName, and UpdateCurreantAppGalleryVersion
 * opens the store page and closes the app's activities.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Net;
using System.Threading.Tasks;
using JalvaTro.Core.Classes;
using Plugin.CurrentActivity;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidAppStore : IAppGallery
    {
        private string AppId => Application.Context.PackageName;
        /// <summary>
        /// Used by CompareVersion when the installed version is older than the store's;
        /// System.Version reads "3.03.300" as 3.3.300.
        /// </summary>
        private string NextRequiredVersion = "3.03.300";

        /// <summary>
        /// Versions are compared numerically, part by part; for example "3.10" is after "3.9". A
        /// store page with no version ("Unknown" or "Error") is not a version and throws.
        /// </summary>
        public async Task<int> CompareVersion()
        {
            var storeVer = await GetStoreCurrentVersion().ConfigureAwait(false);
            // Example: installed 3.2 and store 3.3 give -1 here, so the result becomes 3.3.300
            // against 3.3, which is 1 because a missing build part counts lower; with store 3.4
            // the result is -1.
            if (CompareVersions(Version(), storeVer) >= 0)
                return CompareVersions(Version(), storeVer);
            else
                return CompareVersions(NextRequiredVersion, storeVer);
        }

        private static int CompareVersions(string version, string other) => System.Version.Parse(version).CompareTo(System.Version.Parse(other));

        private async Task<string> GetStoreCurrentVersion()
        {
            var url = new System.Uri("https://play.google.com/store/apps/details?id=" + AppId + "&hl=en");

            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {

                request.Headers.TryAddWithoutValidation("Accept", "text/html");
                request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:19.0) Gecko/20100101 Firefox/19.0");
                request.Headers.TryAddWithoutValidation("Accept-Charset", "ISO-8859-1");



                try
                {
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();

                        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // Takes text such as 3.4.12 that sits directly between the ">" closing an
                        // htlgb class attribute and "</span>"; only the first match is used.
                        var matches = new Regex("(?<=\"htlgb\">)(\\d{1,3}\\.\\d{1,3}\\.{0,1}\\d{0,3})(?=<\\/span>)", RegexOptions.Compiled).Matches(content);

                        return matches.Count > 0 ? matches[0].Value : "Unknown";
                    }
                }
                catch
                {
                    // Any network, status or read failure becomes the "Error" marker instead of an
                    // exception.
                    return "Error";
                }
            }
        }

        public void UpdateCurreantAppGalleryVersion()
        {
            var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + AppId + "");
            var intent = new Intent(Intent.ActionView, uri);
            Activity mContext = CrossCurrentActivity.Current.Activity;
            mContext.StartActivity(intent);
            // FinishAffinity closes this activity and those below it in the task, so the app
            // leaves the screen once the store opens.
            mContext.FinishAffinity();
        }

        /// <summary>
        /// True when the store page shows a version higher than the installed one.
        /// </summary>
        public async Task<bool> NewAppStoreVersionAvailable()
        {
            var storeVer = await GetStoreCurrentVersion().ConfigureAwait(false);
            return storeVer != "Unknown" && storeVer != "Error" && CompareVersions(Version(), storeVer) < 0;
        }

        public string Version()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }

}

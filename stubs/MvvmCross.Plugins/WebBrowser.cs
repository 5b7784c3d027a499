// Stand-in for MvvmCross.Plugin.WebBrowser 7 (not served), plain: there is no browser here, so ShowWebPage writes the url to
// the log and keeps it (LastUrl, Urls) for a test or host to check that the browser was asked to open it.
using System.Collections.Generic;
using MvvmCross.Logging;
using MvvmCross.Plugin;

namespace MvvmCross.Plugin.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        readonly List<string> _urls = new List<string>();

        public string LastUrl { get; private set; }

        public IReadOnlyList<string> Urls
        {
            get { lock (_urls) return _urls.ToArray(); }
        }

        public void ShowWebPage(string url)
        {
            lock (_urls)
            {
                _urls.Add(url);
                LastUrl = url;
            }
            MvxLog.Instance?.Info("WebBrowser: ShowWebPage " + url);
        }
    }

    /// <summary>Registers IMvxWebBrowserTask.</summary>
    [MvxPlugin]
    [Preserve(AllMembers = true)]
    public class Plugin : IMvxPlugin
    {
        public void Load() => Mvx.IoCProvider.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask());
    }
}

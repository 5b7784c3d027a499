/*
 * A WebClient whose requests all use the timeout, in milliseconds, passed to its only constructor.
 */
using System;
using System.Net;

namespace JalvaTro.Core.Helpers
{
    public class MyWebClient : WebClient
    {
        private int TimeOut = 60000;

        public MyWebClient(int timeout)
        {
            TimeOut = timeout;
        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = TimeOut;
            return w;
        }
    }
}

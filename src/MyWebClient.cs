/*
 * Makes every web request it creates wait up to int.MaxValue milliseconds, about 24.8 days.
 */
using System;
using System.Net;

namespace WinApp
{
    public class MyWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = int.MaxValue;
            return w;
        }
    }
}

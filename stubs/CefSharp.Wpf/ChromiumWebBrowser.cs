// Stand-in for the CefSharp.Wpf package (an embedded Chromium browser), which the package registry
// here does not serve. It renders no page: the browser is a plain control, and the global cookie
// manager keeps the cookies it is given for each url.
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
    }
}

namespace CefSharp
{
    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class CookieManager
    {
        readonly Dictionary<string, Dictionary<string, Cookie>> cookies = new Dictionary<string, Dictionary<string, Cookie>>();

        public bool SetCookie(string url, Cookie cookie)
        {
            if (!cookies.ContainsKey(url))
                cookies[url] = new Dictionary<string, Cookie>();
            cookies[url][cookie.Name] = cookie;
            return true;
        }
    }

    public static class Cef
    {
        static readonly CookieManager globalCookieManager = new CookieManager();

        public static CookieManager GetGlobalCookieManager()
        {
            return globalCookieManager;
        }
    }
}

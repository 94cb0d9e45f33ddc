/*
 * CefSharp browser window. SetCookie puts csrftoken and sessionid cookies into the global cookie
 * manager for the service's site, and CloseWebview closes the window and shows the main window
 * again.
 */
using System.Windows;
using CefSharp;
using Ikev2VPN.Global;
using System;

namespace Ikev2VPN.Views
{
    public partial class WebviewWindow : Window
    {

        public WebviewWindow()
        {
            InitializeComponent();

            Title = Globals.APP_NAME + Globals.APP_VERSION;

        }

        public void load(string url) {

        }

        /// <summary>
        /// Both cookies are set against the same site URL with only a name and value. The bool
        /// results that SetCookie returns are ignored.
        /// </summary>
        public void SetCookie( string csrf, string sessionid) {

            var cookieManager = Cef.GetGlobalCookieManager();

            Cookie cookie1 = new Cookie();
            cookie1.Name = "csrftoken";
            cookie1.Value = csrf;

            Cookie cookie2 = new Cookie();
            cookie2.Name = "sessionid";
            cookie2.Value = sessionid;

            cookieManager.SetCookie("https://www.vpnservice.example", cookie1);
            cookieManager.SetCookie("https://www.vpnservice.example", cookie2);
        }

        /// <summary>
        /// The window closes first and Globals.MainWindow is shown after, so that main window must
        /// already exist.
        /// </summary>
        private void CloseWebview(object sender, EventArgs e)
        {
            this.Close();
            Globals.MainWindow.Show();
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Ikev2VPN.Global
{
    /// <summary>
    /// Sets the Windows system proxy of the current user, then tells WinINet to reload it.
    /// </summary>
    public class SysProxy
    {
        // Under HKEY_CURRENT_USER\Software, where RegistryTools writes.
        const string INTERNET_SETTINGS = "Microsoft\\Windows\\CurrentVersion\\Internet Settings";
        const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll")]
        private extern static bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// All traffic through server, given as "host:port".
        /// </summary>
        public void SetAllProxy(string server)
        {
            RegistryTools.DeleteSetting(INTERNET_SETTINGS, "AutoConfigURL");
            RegistryTools.SaveSetting(INTERNET_SETTINGS, "ProxyServer", server);
            RegistryTools.SaveSetting(INTERNET_SETTINGS, "ProxyEnable", 1);
            Refresh();
        }

        /// <summary>
        /// Traffic as the PAC script at url decides.
        /// </summary>
        public void SetPacProxy(string url)
        {
            RegistryTools.SaveSetting(INTERNET_SETTINGS, "ProxyEnable", 0);
            RegistryTools.SaveSetting(INTERNET_SETTINGS, "AutoConfigURL", url);
            Refresh();
        }

        public void RemoveProxy()
        {
            RegistryTools.SaveSetting(INTERNET_SETTINGS, "ProxyEnable", 0);
            RegistryTools.DeleteSetting(INTERNET_SETTINGS, "AutoConfigURL");
            Refresh();
        }

        static void Refresh()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}

using Microsoft.Win32;

namespace Ikev2VPN.Global
{
    public class RegistryTools
    {
        
        /// <summary>
        /// Writes under HKEY_CURRENT_USER\Software\app_name. CreateSubKey opens that key, or
        /// creates it if it is absent.
        /// </summary>
        public static void SaveSetting(string app_name, string name, object value)
        {
            using (Microsoft.Win32.RegistryKey pkey = Registry.CurrentUser.OpenSubKey("Software", true))
            using (Microsoft.Win32.RegistryKey key = pkey.CreateSubKey(app_name))
                key.SetValue(name, value);
        }

        /// <summary>
        /// Creates the subkey as a side effect. Returns default_value when name is absent.
        /// </summary>
        public static object GetSetting(string app_name, string name, object default_value)
        {
            using (Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true))
            using (Microsoft.Win32.RegistryKey key2 = key.CreateSubKey(app_name))
            {
                object retval = key2.GetValue(name, default_value);
                return retval;
            }
        }

        public static void DeleteSetting(string app_name, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey key2 = key.CreateSubKey(app_name))
            {
                // DeleteValue throws if the value is missing. Catching it makes deleting an absent
                // setting do nothing.
                try
                {
                    key2.DeleteValue(name);
                }
                catch { }
            }
        }

    }
}

/*
 * Reads, writes and deletes per-user values under HKEY_CURRENT_USER\Software\<app_name>, and adds
 * an encrypted save and read pair built on DPAPI for the current Windows user. Each call opens its
 * keys and disposes them, so nothing is cached between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Ikev2VPN.Global
{
    public class RegistryTools
    {
        
        /// <summary>
        /// CreateSubKey opens the app subkey if it exists and creates it otherwise; SetValue picks
        /// the registry type from the value's runtime type.
        /// </summary>
        public static void SaveSetting(string app_name, string name, object value)
        {
            using (Microsoft.Win32.RegistryKey pkey = Registry.CurrentUser.OpenSubKey("Software", true))
            using (Microsoft.Win32.RegistryKey key = pkey.CreateSubKey(app_name))
                key.SetValue(name, value);
        }

        /// <summary>
        /// Reading also opens Software for writing and creates the app subkey when it is absent; a
        /// missing value returns default_value.
        /// </summary>
        public static object GetSetting(string app_name, string name, object default_value)
        {
            using (Microsoft.Win32.RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true))
            using (Microsoft.Win32.RegistryKey key2 = key.CreateSubKey(app_name))
            {
                return key2.GetValue(name, default_value);
            }
        }

        /// <summary>
        /// Saves the text encrypted for the current Windows user (DPAPI), as Base64.
        /// </summary>
        public static void SaveProtectedSetting(string app_name, string name, string value)
        {
            SaveSetting(app_name, name, Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser)));
        }

        /// <summary>
        /// Reads what SaveProtectedSetting saved. A value saved in plain text by an earlier version
        /// is returned as it is; saving it again encrypts it.
        /// </summary>
        public static string GetProtectedSetting(string app_name, string name)
        {
            // Text that is not Base64 throws FormatException, and data that cannot be decrypted
            // for this user throws CryptographicException; both catches return the stored text
            // unchanged.
            string value = (string)GetSetting(app_name, name, "");
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(
                    Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException) { return value; }
            catch (CryptographicException) { return value; }
        }

        public static void DeleteSetting(string app_name, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey key2 = key.CreateSubKey(app_name))
            {
                // DeleteValue throws when the value does not exist, and the empty catch turns that
                // case into a no-op.
                try
                {
                    key2.DeleteValue(name);
                }
                catch { }
            }
        }

    }
}

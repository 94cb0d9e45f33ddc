//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx, in the shape the resource designer writes.
//------------------------------------------------------------------------------

namespace Ikev2VPN.Properties
{
    using System.Resources;

    internal class Resources
    {
        static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Ikev2VPN.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string account_expired => ResourceManager.GetString("account_expired");

        internal static string auto_server => ResourceManager.GetString("auto_server");

        internal static string cant_do_with_vpn => ResourceManager.GetString("cant_do_with_vpn");

        internal static string cant_send_email => ResourceManager.GetString("cant_send_email");

        internal static string check_ping => ResourceManager.GetString("check_ping");

        internal static string check_ping_order => ResourceManager.GetString("check_ping_order");

        internal static string check_speed => ResourceManager.GetString("check_speed");

        internal static string check_speed_order => ResourceManager.GetString("check_speed_order");

        internal static string error_code => ResourceManager.GetString("error_code");

        internal static string error_code_time => ResourceManager.GetString("error_code_time");

        internal static string error_connect_failed => ResourceManager.GetString("error_connect_failed");

        internal static string error_connect_failed1 => ResourceManager.GetString("error_connect_failed1");

        internal static string error_connect_failed2 => ResourceManager.GetString("error_connect_failed2");

        internal static string error_duplicated => ResourceManager.GetString("error_duplicated");

        internal static string error_duplicated_email => ResourceManager.GetString("error_duplicated_email");

        internal static string error_empty_code => ResourceManager.GetString("error_empty_code");

        internal static string error_empty_field => ResourceManager.GetString("error_empty_field");

        internal static string error_incorrect_password => ResourceManager.GetString("error_incorrect_password");

        internal static string exit => ResourceManager.GetString("exit");

        internal static string expire_after_day1 => ResourceManager.GetString("expire_after_day1");

        internal static string expire_after_day2 => ResourceManager.GetString("expire_after_day2");

        internal static string expire_after_today => ResourceManager.GetString("expire_after_today");

        internal static string expire_after_week => ResourceManager.GetString("expire_after_week");

        internal static string install_adapter => ResourceManager.GetString("install_adapter");

        internal static string level_basic => ResourceManager.GetString("level_basic");

        internal static string level_free => ResourceManager.GetString("level_free");

        internal static string level_premium => ResourceManager.GetString("level_premium");

        internal static string level_vip => ResourceManager.GetString("level_vip");

        internal static string new_version => ResourceManager.GetString("new_version");

        internal static string no_internet => ResourceManager.GetString("no_internet");

        internal static string status_connected => ResourceManager.GetString("status_connected");

        internal static string status_connecting => ResourceManager.GetString("status_connecting");

        internal static string status_not_connected => ResourceManager.GetString("status_not_connected");

        internal static string submit_success => ResourceManager.GetString("submit_success");

        internal static string use_last_version => ResourceManager.GetString("use_last_version");
    }
}

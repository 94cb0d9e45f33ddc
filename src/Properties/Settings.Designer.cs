//------------------------------------------------------------------------------
// User settings, in the shape the settings designer writes.
//------------------------------------------------------------------------------

namespace Ikev2VPN.Properties
{
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase
    {
        static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoRun
        {
            get { return (bool)this["AutoRun"]; }
            set { this["AutoRun"] = value; }
        }
    }
}

/*
 * Round-trips a string and an int through RegistryTools under a test key in
 * HKEY_CURRENT_USER\Software. It then checks that deleting a value brings back the default and
 * that deleting it again does not throw.
 */
using Ikev2VPN.Global;
using Microsoft.Win32;
using Xunit;

namespace Ikev2VPN.Tests
{
    public class RegistryToolsTests
    {
        const string AppName = "Ikev2VPN.Tests";

        public RegistryToolsTests()
        {
            // Always there on Windows; Mono's file registry starts empty.
            Registry.CurrentUser.CreateSubKey("Software").Close();
        }

        [Fact]
        public void SavedSettingsAreReadBackAndDeleted()
        {
            RegistryTools.SaveSetting(AppName, "userName", "alice");
            RegistryTools.SaveSetting(AppName, "noticeID", 7);

            Assert.Equal("alice", RegistryTools.GetSetting(AppName, "userName", ""));
            Assert.Equal(7, RegistryTools.GetSetting(AppName, "noticeID", 0));

            RegistryTools.DeleteSetting(AppName, "userName");
            Assert.Equal("", RegistryTools.GetSetting(AppName, "userName", ""));

            // A second delete of a value that is already gone must pass quietly and leave the
            // default in place.
            RegistryTools.DeleteSetting(AppName, "userName");
            Assert.Equal("", RegistryTools.GetSetting(AppName, "userName", ""));
        }
    }
}

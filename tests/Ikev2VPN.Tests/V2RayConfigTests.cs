/*
 * Checks that every ConfigV2RayJson setter puts its value at the right JSON path in the file on
 * disk. It also checks that the shipped V2RaySConfig.xml selects ALL traffic on port 10090. Each
 * test instance gets its own temp path, which Open binds before parsing a config string, and
 * Dispose deletes that file afterwards. Values are read back from the file, not from the object.
 * After the last setter, earlier values and untouched siblings are checked again, which shows that
 * each whole-file rewrite keeps the rest.
 */
using System;
using System.IO;
using Ikev2VPN.Global;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ikev2VPN.Tests
{
    public class V2RayConfigTests : IDisposable
    {
        // The outbound parts of the two configs MainWindow.ConnectV2ray passes.
        const string VmessConfig = @"{ ""outbounds"": [
            { ""protocol"": ""vmess"", ""settings"": { ""vnext"": [
                { ""address"": ""vmess.vpn-relay.example"", ""port"": 80, ""users"": [ { ""id"": ""<VMESS_USER_ID>"", ""alterId"": 0 } ] } ] } },
            { ""protocol"": ""freedom"", ""settings"": {} } ] }";

        const string TrojanConfig = @"{ ""outbounds"": [
            { ""protocol"": ""trojan"",
              ""settings"": { ""servers"": [ { ""address"": ""trojan.vpn-relay.example"", ""password"": ""<TROJAN_PASSWORD>"", ""port"": 8080 } ] },
              ""streamSettings"": { ""security"": ""tls"", ""tlsSettings"": { ""serverName"": ""trojan.vpn-relay.example"" } } },
            { ""protocol"": ""freedom"", ""settings"": {} } ] }";

        /// <summary>
        /// A new Guid for each instance. xUnit builds a fresh instance for every test, so no two
        /// tests share a file.
        /// </summary>
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public void Dispose()
        {
            File.Delete(path);
        }

        ConfigV2RayJson Open(string config)
        {
            var json = new ConfigV2RayJson();
            // Open writes nothing, so the file exists only after a setter has run. The XML test
            // runs no setter, and File.Delete in Dispose does not throw on a missing file.
            json.SetFilePath(path);
            json.ReadString(config);
            return json;
        }

        // Each setter must have written the file by itself: V2Ray is reloaded right after, with no save.
        JToken Written(string place)
        {
            return JObject.Parse(File.ReadAllText(path)).SelectToken(place);
        }

        [Fact]
        public void VmessSettersWriteEachValueIntoTheFile()
        {
            var json = Open(VmessConfig);

            json.SetServerAddress("198.51.100.7");
            Assert.Equal("198.51.100.7", (string)Written("outbounds[0].settings.vnext[0].address"));
            json.SetServerPort(443);
            Assert.Equal(443, (int)Written("outbounds[0].settings.vnext[0].port"));
            json.SetServerUserID("user-uuid");
            Assert.Equal("user-uuid", (string)Written("outbounds[0].settings.vnext[0].users[0].id"));

            Assert.Equal("198.51.100.7", (string)Written("outbounds[0].settings.vnext[0].address"));
            Assert.Equal(0, (int)Written("outbounds[0].settings.vnext[0].users[0].alterId"));
            Assert.Equal("freedom", (string)Written("outbounds[1].protocol"));
        }

        [Fact]
        public void TrojanSettersWriteEachValueIntoTheFile()
        {
            var json = Open(TrojanConfig);

            json.SetTrojanServerAddress("relay.test");
            Assert.Equal("relay.test", (string)Written("outbounds[0].settings.servers[0].address"));
            json.SetTrojanServerPort(8443);
            Assert.Equal(8443, (int)Written("outbounds[0].settings.servers[0].port"));
            json.SetTrojanServerPassword("alicesecret");
            Assert.Equal("alicesecret", (string)Written("outbounds[0].settings.servers[0].password"));
            json.SetDnsServerName("relay.test");
            Assert.Equal("relay.test", (string)Written("outbounds[0].streamSettings.tlsSettings.serverName"));

            Assert.Equal(8443, (int)Written("outbounds[0].settings.servers[0].port"));
        }

        [Fact]
        public void ShippedSettingsSendAllTrafficToTheLocalPort()
        {
            var xml = new V2RaySconfig();
            // Reads the copy in the test output folder, so the test needs the XML to be copied
            // there at build.
            xml.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "V2ray", "V2RaySConfig.xml"));

            Assert.Equal("ALL", xml.ReadProxyRange());
            Assert.Equal("10090", xml.ReadPort());
        }
    }
}

/*
 * Keeps a parsed V2Ray JSON config in memory and writes the whole config back to disk after every
 * change. ReadFile parses a file and remembers its path, while SetFilePath and ReadString do the
 * same in two steps. Both a path and a config must be in place before any setter runs. Each setter
 * names one JSON path under the first outbound and passes it to Set, which replaces that token and
 * rewrites the file.
 */
using System.IO;
using Newtonsoft.Json.Linq;

namespace Ikev2VPN.Global
{
    /// <summary>
    /// Holds a V2Ray config. Each setter puts its value in place and writes the whole config to
    /// the file path at once, so V2Ray can be reloaded right after.
    /// </summary>
    public class ConfigV2RayJson
    {
        JObject config;
        string filePath;

        public void ReadFile(string path)
        {
            filePath = path;
            ReadString(File.ReadAllText(path));
        }

        public void SetFilePath(string path)
        {
            filePath = path;
        }

        public void ReadString(string json)
        {
            config = JObject.Parse(json);
        }

        // vmess
        public void SetServerAddress(string address)
        {
            Set("outbounds[0].settings.vnext[0].address", address);
        }

        public void SetServerPort(int port)
        {
            Set("outbounds[0].settings.vnext[0].port", port);
        }

        public void SetServerUserID(string id)
        {
            Set("outbounds[0].settings.vnext[0].users[0].id", id);
        }

        // trojan
        public void SetTrojanServerAddress(string address)
        {
            Set("outbounds[0].settings.servers[0].address", address);
        }

        public void SetTrojanServerPort(int port)
        {
            Set("outbounds[0].settings.servers[0].port", port);
        }

        public void SetTrojanServerPassword(string password)
        {
            Set("outbounds[0].settings.servers[0].password", password);
        }

        public void SetDnsServerName(string name)
        {
            Set("outbounds[0].streamSettings.tlsSettings.serverName", name);
        }

        void Set(string path, JToken value)
        {
            // SelectToken gives null when the path is missing, for example a vmess setter on a
            // trojan config. Replace then throws and nothing is written.
            config.SelectToken(path).Replace(value);
            File.WriteAllText(filePath, config.ToString());
        }
    }
}

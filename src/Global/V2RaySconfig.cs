using System.Xml;

namespace Ikev2VPN.Global
{
    /// <summary>
    /// Reads V2ray\V2RaySConfig.xml: how much traffic goes through V2Ray (ALL or PAC) and the
    /// local port it listens on.
    /// </summary>
    public class V2RaySconfig
    {
        readonly XmlDocument document = new XmlDocument();

        public void LoadFile(string path)
        {
            document.Load(path);
        }

        public string ReadPort()
        {
            return document.SelectSingleNode("/V2RaySConfig/Port").InnerText;
        }

        public string ReadProxyRange()
        {
            return document.SelectSingleNode("/V2RaySConfig/ProxyRange").InnerText;
        }
    }
}

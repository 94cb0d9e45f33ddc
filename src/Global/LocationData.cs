/*
 * Plain data holder for one server location: its name, address, protocol, V2Ray config and port,
 * measured ping, test result and flag image. Every property is publicly settable and starts at its
 * type's default.
 */
using System.Windows.Media.Imaging;

namespace Ikev2VPN.Global
{
    public class LocationData
    {
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public string LocationIP { get; set; }
        public string FlagURL { get; set; }
        public string FlagURL2 { get; set; }
        public string Protocol { get; set; }

        public string V2Config { get; set; }
        public double Ping { get; set; }
        public int V2Port { get; set; }
        public int IsAuto { get; set; }
        public string TestResult { get; set; }
        public int LocationLevel { get; set; }
        public string Tcp { get; set; }
        public BitmapImage ImageData { get; set; }
        public LocationData() { }
    }

  
}

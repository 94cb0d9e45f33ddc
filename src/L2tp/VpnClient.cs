using System;
using System.Linq;
using System.Net.NetworkInformation;
using Ikev2VPN.Global;

namespace Ikev2VPN.L2tp
{
    /// <summary>
    /// Watches the Windows VPN entry named APP_NAME and tells when it comes up or goes down.
    /// </summary>
    public class VpnClient
    {
        public event Action<bool> Connected;

        bool isUp;

        public void SubscribeEvent()
        {
            NetworkChange.NetworkAddressChanged += (sender, e) =>
            {
                bool up = NetworkInterface.GetAllNetworkInterfaces()
                    .Any(x => x.Name == Globals.APP_NAME && x.OperationalStatus == OperationalStatus.Up);
                if (up == isUp)
                    return;
                isUp = up;
                Connected?.Invoke(up);
            };
        }

        public void DisConnect()
        {
            VPN.HangUp(Globals.APP_NAME);
        }
    }
}

namespace Ikev2VPN.Global
{
    public class PortFormat
    {
        /// <summary>
        /// Resets the Windows socket catalog, hidden.
        /// </summary>
        public void ProcessPortFormat()
        {
            MainWindow.RunCommand("netsh", "winsock reset");
        }
    }
}

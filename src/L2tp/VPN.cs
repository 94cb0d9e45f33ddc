/*
 * Builds a Windows VPN entry from stored server, account and protocol values and drives it through
 * PowerShell. Connect writes one script that removes any entry of that name, adds it again with
 * the chosen tunnel type, and then dials it with rasdial. A preshared key is added only for L2TP.
 * Disconnect and the internal HangUp, which VpnClient also calls, send rasdial /disconnect on the
 * calling thread. Every value enters a script through Quote.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Ikev2VPN.Global;

namespace Ikev2VPN.L2tp
{
    /// <summary>
    /// A Windows VPN entry (IKEv2, L2TP, PPTP or SSTP), made with PowerShell and dialled with rasdial.
    /// </summary>
    public class VPN
    {
        string serverAddress;
        string connectionName;
        string userName;
        string password;
        string protocol;
        string presharedKey;

        public VPN(string serverAddress, string connectionName, string userName, string password, string protocol, string presharedKey)
        {
            setParameters(serverAddress, connectionName, userName, password, protocol, presharedKey);
        }

        public void setParameters(string serverAddress, string connectionName, string userName, string password, string protocol, string presharedKey)
        {
            this.serverAddress = serverAddress;
            this.connectionName = connectionName;
            this.userName = userName;
            this.password = password;
            this.protocol = protocol;
            this.presharedKey = presharedKey;
        }

        /// <summary>
        /// Makes the entry anew for this server and protocol and dials it, off the calling thread.
        /// </summary>
        public void Connect()
        {
            string name = Quote(connectionName);
            string script =
                "Remove-VpnConnection -Name " + name + " -Force -ErrorAction SilentlyContinue" + Environment.NewLine +
                "Add-VpnConnection -Name " + name + " -ServerAddress " + Quote(serverAddress) +
                " -TunnelType " + protocol +
                (protocol.Equals(Globals.PROTOCOL_L2TP) ? " -L2tpPsk " + Quote(presharedKey) : "") +
                " -Force" + Environment.NewLine +
                "rasdial " + name + " " + Quote(userName) + " " + Quote(password) + Environment.NewLine;
            // Connect returns before the entry is added or dialled. The task is not kept, so its
            // only outcome is what RunPowerShell prints.
            Task.Run(() => RunPowerShell(script));
        }

        public void Disconnect()
        {
            HangUp(connectionName);
        }

        internal static void HangUp(string connectionName)
        {
            RunPowerShell("rasdial " + Quote(connectionName) + " /disconnect" + Environment.NewLine);
        }

        static string Quote(string value)
        {
            // Wraps the value in single quotes and doubles each quote inside, PowerShell's
            // literal-string escape: it's becomes 'it''s'. A null value throws here.
            return "'" + value.Replace("'", "''") + "'";
        }

        static void RunPowerShell(string script)
        {
            ProcessStartInfo startinfo = new ProcessStartInfo();
            Process p = new Process();

            startinfo.FileName = "powershell";
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardInput = true;

            p.StartInfo = startinfo;
            p.Start();
            // The script goes in on standard input, and closing that input lets PowerShell run to
            // the end and exit. Output is read in full before WaitForExit, so a full pipe cannot
            // stall the child.
            p.StandardInput.Write(script);
            p.StandardInput.Close();
            Console.WriteLine(p.StandardOutput.ReadToEnd());
            p.WaitForExit();
        }
    }
}

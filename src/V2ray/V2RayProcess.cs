using System.Diagnostics;
using System.IO;

namespace Ikev2VPN.V2ray
{
    /// <summary>
    /// Runs V2Ray core, hidden, on the config.json in its own folder.
    /// </summary>
    public class V2RayProcess
    {
        Process process;
        string exePath;

        public void RunV2ray(string exePath)
        {
            this.exePath = exePath;
            process = Process.Start(new ProcessStartInfo()
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = exePath,
                Arguments = "-config config.json",
                WorkingDirectory = Path.GetDirectoryName(exePath),
            });
        }

        /// <summary>
        /// Starts V2Ray again so that it reads the rewritten config.json.
        /// </summary>
        public void ReloadV2ray()
        {
            KillV2ray();
            RunV2ray(exePath);
        }

        public void KillV2ray()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process = null;
        }
    }
}

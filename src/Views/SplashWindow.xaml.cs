/*
 * Startup window that prepares the machine and decides where the user goes next. The constructor
 * clears the proxy and stores the detected Windows version in Globals.SYSTEM_VERSION. With a
 * connection, it then runs initApp, or first offers the TAP adapter install; without one, it exits
 * after a message. initApp disables IPv6 off the UI thread on newer systems and starts
 * Communication's version check. checkVersion then either offers an update or moves on to
 * CheckAutoLogin, which tries the saved login or opens the login window after a short pause.
 */
using FontAwesome.WPF;
using Ikev2VPN.Global;
using Ikev2VPN.Login;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Globalization;

namespace Ikev2VPN.Views
{
    public partial class SplashWindow : Window
    {

        /// <summary>
        /// Win32 call that reports whether the machine has a connection; the description flags it
        /// returns are not read here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);
        /// <summary>
        /// One blur is shared by every dialog on this window: radius 5 blurs the window while a
        /// dialog is up, and 0 clears it.
        /// </summary>
        BlurEffect blurEffect = new BlurEffect();
        public SplashWindow()
        {
            InitializeComponent();
            this.Effect = blurEffect;
            blurEffect.Radius = 0;
            Globals.SplashWindow = this;
            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
            tbVersion.Text = Globals.APP_NAME + " v" + Globals.APP_VERSION;
            Globals.PAGE_CURRENT = Globals.PAGE_SPLASH;
            Globals.Proxy.RemoveProxy();
            // SYSTEM_VERSION has to be set here, before anything else, because InstallAdapter and
            // initApp both test it for the WIN_7 and WIN_8 text.
            Globals.SYSTEM_VERSION = getOSInfo();
            // getOSInfo gives "Windows 11" for NT 10 builds of 22000 or higher, so this flag
            // follows that result.
            if (Globals.SYSTEM_VERSION.Contains("Windows 11"))
            {
                Globals.IsWindows11 = true;
            }
           

            if (IsInternetAvailable())
            {
                // When no TAP adapter exists, InstallTapAdapter still calls initApp, so startup
                // goes on whether or not the user installs it.
                if (!CheckAdapter()) InstallTapAdapter();
                else initApp();

            } else
            {
                // The box has only an OK button, and an OK result exits the process with code 0.
                if(MessageBox.Show(Properties.Resources.no_internet, Globals.APP_NAME, MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Environment.Exit(0);
                }
            }

            
        }

        /// <summary>
        /// An empty stored user name means no saved login, so the login window opens. Otherwise,
        /// the stored name and the protected password go to Communication.TryLogin, and this method
        /// does nothing more.
        /// </summary>
        public void CheckAutoLogin()
        {
            string userName = (string)RegistryTools.GetSetting(Globals.APP_NAME, "userName", "");
            if (userName.Equals(""))
            {
                GoToWindow();

            } else
            {
                string userPassword = RegistryTools.GetProtectedSetting(Globals.APP_NAME, "userPassword");
                Communication.TryLogin(userName, userPassword);
            }
        }

        /// <summary>
        /// The 1500 ms wait runs on a pool thread, so the splash stays responsive. The window work
        /// goes back through Dispatcher.Invoke because WPF windows must be created, placed and
        /// closed on the UI thread. The login window takes this window's position before the splash
        /// closes.
        /// </summary>
        public void GoToWindow()
        {
            Task.Run(() =>
            {
                Thread.Sleep(1500);
                this.Dispatcher.Invoke(() =>
                {
                    Globals.LoginWindow = new LoginWindow();
                    Globals.LoginWindow.Top = this.Top;
                    Globals.LoginWindow.Left = this.Left;
                    Globals.LoginWindow.Show();
                    this.Close();
                });
            });

        }

        /// <summary>
        /// Picks the first interface that is up and is not loopback, not a tunnel, not named
        /// vEthernet and not described as virtual; with none, it returns. It pipes a
        /// Disable-NetAdapterBinding command for the ms_tcpip6 component into a hidden PowerShell
        /// and writes the output, stamped with the current time, to the console.
        /// </summary>
        private void DisableIpv6()
        {
            NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();

            NetworkInterface networkCard = nic.FirstOrDefault(x =>
                x.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                x.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                x.OperationalStatus == OperationalStatus.Up &&
                !x.Name.StartsWith("vEthernet") &&
                !x.Description.Contains("Virtual")
            );
            if (networkCard == null)
                return;

            ProcessStartInfo StartInfo = new ProcessStartInfo();
            Process p = new Process();
            StartInfo.FileName = "powershell";
            StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            StartInfo.CreateNoWindow = true;
            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardOutput = true;
            StartInfo.RedirectStandardInput = true;
            StartInfo.RedirectStandardError = true;
            p.EnableRaisingEvents = false;
            p.StartInfo = StartInfo;
            p.Start();
            // Single quotes in the adapter name are doubled, which is the escape inside a
            // PowerShell single-quoted string: a name such as Lab's NIC is sent as 'Lab''s NIC'.
            p.StandardInput.Write("Disable-NetAdapterBinding -Name '" + networkCard.Name.Replace("'", "''") + "' -ComponentID ms_tcpip6" + Environment.NewLine);
            // Closing standard input ends the PowerShell session after the command, so ReadToEnd
            // below returns instead of waiting for more input.
            p.StandardInput.Close();
            string result = p.StandardOutput.ReadToEnd();
            StringBuilder sb = new StringBuilder();
            sb.Append("[Result Info]" + DateTime.Now + "\r\n");
            sb.Append(result);
            sb.Append("\r\n");
            Console.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Opens a new main window at the splash's position and then closes the splash. It touches
        /// windows directly, so it must run on the UI thread.
        /// </summary>
        public void GoToMain()
        {
            Globals.MainWindow = new MainWindow();
            Globals.MainWindow.Top = this.Top;
            Globals.MainWindow.Left = this.Left;
            Globals.MainWindow.Show();
            this.Close();
        }

        /// <summary>
        /// Hides the spinner that checkVersion shows when no update is offered.
        /// </summary>
        public void StopLoading()
        {
            this.Spinner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a name such as "Windows 10" or "Windows XP Service Pack 3" from
        /// Environment.OSVersion. For NT 6.x it lets the WMI caption override the version number,
        /// and it returns an empty string when the platform or version is not matched.
        /// </summary>
        private static string getOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;
            //Variable to hold our return value
            string operatingSystem = "";

            if (os.Platform == PlatformID.Win32Windows)
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Revision.ToString() == "2222A")
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1)
                        {
                            operatingSystem = "7";
                            // because of different return values for windows 7 and windows 10
                            // we need additional check for 7,8 and 10
                            object res;
                            // The Caption of the first Win32_OperatingSystem instance decides. A
                            // missing caption becomes "Unknown", which matches neither test and
                            // keeps "7". Windows 11 is tested last, so a caption containing both
                            // names gives "11".
                            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                            using (var results = searcher.Get())
                                res = results.Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                            string name = (res != null) ? res.ToString() : "Unknown";
                            if (name.Contains("Windows 10"))
                                operatingSystem = "10";
                            if (name.Contains("Windows 11"))
                                operatingSystem = "11";
                        }
                        else if (vs.Minor == 2)
                        {
                            operatingSystem = "8";
                            // because of different return values for windows 7 and windows 10
                            // we need additional check for 7,8 and 10
                            object res;
                            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                            using (var results = searcher.Get())
                                res = results.Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                            string name = (res != null) ? res.ToString() : "Unknown";
                            if (name.Contains("Windows 10"))
                                operatingSystem = "10";
                            if (name.Contains("Windows 11"))
                                operatingSystem = "11";
                        }
                        else
                        {
                            // Minor versions 3 and above land here as "8.1", with the same caption
                            // override as above.
                            operatingSystem = "8.1";
                            object res;
                            using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                            using (var results = searcher.Get())
                                res = results.Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                            string name = (res != null) ? res.ToString() : "Unknown";
                            if (name.Contains("Windows 10"))
                                operatingSystem = "10";
                            if (name.Contains("Windows 11"))
                                operatingSystem = "11";
                        }
                        break;
                    case 10:
                        // Windows 11 reports 10 too; its builds start at 22000.
                        operatingSystem = vs.Build >= 22000 ? "11" : "10";
                        break;
                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2" or " 32-bit"
            //That information is useless without the OS version.
            if (operatingSystem != "")
            {
                //Got something.  Let's prepend "Windows" and get more info.
                operatingSystem = "Windows " + operatingSystem;

                if (os.ServicePack != "")
                {
                    //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                    operatingSystem = operatingSystem + " " + os.ServicePack;
                }
                
            }
            // When nothing matched, the result stays empty, with neither the "Windows " prefix nor
            // a service pack added.
            return operatingSystem;
        }
        /// <summary>
        /// Chooses the TAP installer by the version text: a name containing WIN_7 or WIN_8 gets the
        /// Win7 build, and anything else gets the Win10 build. RunCommand does not wait, so this
        /// returns while the installer is still running.
        /// </summary>
        public void InstallAdapter()
        {

            if (Globals.SYSTEM_VERSION.Contains(Globals.WIN_7) || Globals.SYSTEM_VERSION.Contains(Globals.WIN_8))
            { // win7
                RunCommand(Globals.TapPath + "\\tap_windows_Win7.exe");
            }
            else
            { // win10
                RunCommand(Globals.TapPath + "\\tap_windows_Win10.exe");
            }

        }

        /// <summary>
        /// Starts the file with no shell and no window and returns an empty string at once. The
        /// arguments default to none, and the exit code and output are never observed.
        /// </summary>
        public string RunCommand(string filename, string arguments = "")
        {

            // Nothing reads the output, so it is not redirected: a full pipe would stop the program.
            var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = filename,
                    Arguments = arguments,
                    RedirectStandardError = false,
                    RedirectStandardOutput = false,
                }
            };
            process.Start();
            process.Dispose(); // the installer runs on; only this handle is released

            return "";
        }

        /// <summary>
        /// Looks for an interface whose description is exactly "TAP-Windows Adapter V9". An error
        /// while listing the interfaces is shown in a message box and counts as no adapter.
        /// </summary>
        private bool CheckAdapter()
        {

            bool isAdapter = false;
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.Description == "TAP-Windows Adapter V9")
                    {
                        isAdapter = true;
                        break;
                    }
                }
            } catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           

            return isAdapter;
        }

        /// <summary>
        /// Blurs this window and shows an error dialog owned by Globals.SplashWindow, which the
        /// constructor set to this instance. Confirming hides the dialog and removes the blur.
        /// </summary>
        public void showNotice(string text)
        {
            blurEffect.Radius = 5;
            SimpleDialog dialog = new SimpleDialog(Globals.SplashWindow);
            dialog.Message = text;
            dialog.Type = SimpleDialog.AlertType.ERROR;
            dialog.BtnConfirmVisible = true;
            dialog.btnConfirm.Click += delegate (object s, RoutedEventArgs a)
            {
                dialog.Hide();
                blurEffect.Radius = 0;
                return;
            };
            dialog.Show();
        }

        /// <summary>
        /// initApp is called before the prompt. Being async void, it returns to this method at its
        /// first await, or after starting the version check on 7 and 8, so the OK/Cancel box does
        /// not wait for it. OK starts the installer, and Cancel skips it.
        /// </summary>
        private void InstallTapAdapter()
        {
            if (!CheckAdapter())
            {
                initApp();
                if (System.Windows.MessageBox.Show(Ikev2VPN.Properties.Resources.install_adapter, Globals.APP_NAME, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    InstallAdapter();
                }
            }

        }

        /// <summary>
        /// IPv6 is disabled on a pool thread so the PowerShell call does not block the UI. After
        /// the await, execution is back on the UI thread to start the version check and record the
        /// install time. Systems whose version text contains WIN_7 or WIN_8 skip the IPv6 step.
        /// </summary>
        private async void initApp()
        {
            if (!Globals.SYSTEM_VERSION.Contains(Globals.WIN_7) && !Globals.SYSTEM_VERSION.Contains(Globals.WIN_8))
            {
                await Task.Run(() =>
                {
                    DisableIpv6();
                });
            }

            intialApp();
            getAppInstallTime();
        }

        /// <summary>
        /// When isUpdate is true, a two-button dialog is shown. Confirm opens the installer
        /// download and shuts the application down. Cancel saves the offered version under
        /// VERSION_CODE, clears the blur and goes on to CheckAutoLogin. Without an update, the
        /// spinner is shown and CheckAutoLogin runs at once.
        /// </summary>
        public void checkVersion(bool isUpdate, string version)
        {

            
            if (isUpdate)
            {
                blurEffect.Radius = 5;
                SimpleDialog dialog = new SimpleDialog(Globals.SplashWindow);
                dialog.Message = Ikev2VPN.Properties.Resources.new_version;
                dialog.Type = SimpleDialog.AlertType.ERROR;
                dialog.BtnConfirmVisible = true;
                dialog.BtnCancelVisible = true;

                dialog.btnConfirm.Click += delegate (object s, RoutedEventArgs a)
                {
                    dialog.Hide();
                    blurEffect.Radius = 0;
                    Process.Start(new ProcessStartInfo("https://vpnservice.example/users/client/api/app/client.msi"));
                    Application.Current.Shutdown();
                };

                dialog.btnCancel.Click += delegate (object s, RoutedEventArgs a)
                {
                    // The declined version is saved before login continues, so the registry holds
                    // the last version the user turned down.
                    RegistryTools.SaveSetting(Globals.APP_NAME, "VERSION_CODE", version);
                    dialog.Hide();
                    blurEffect.Radius = 0;
                    CheckAutoLogin();
                    return;
                };
                dialog.Show();
            } else {

                this.Spinner.Visibility = Visibility.Visible;
                CheckAutoLogin();
            }
        }

        void intialApp()
        {
            Communication.TryCheckVersion();
        }

        /// <summary>
        /// True when the Win32 call reports a connected state; no server is contacted.
        /// </summary>
        public static bool IsInternetAvailable()
        {
            int description;
            return InternetGetConnectedState(out description, 0);
        }


        /// <summary>
        /// Stores the install date in Globals.INSTALL_TIME as yyyyMMddHHmmss. The registry keeps
        /// only a yyyyMMdd date, so the time digits always come out as 000000. When no entry
        /// matches, INSTALL_TIME is left as it was.
        /// </summary>
        private void getAppInstallTime()
        {
            DateTime? installDate = GetAppInstallDate(Globals.APP_NAME);
            if (installDate.HasValue)
            {
                Globals.INSTALL_TIME = installDate.Value.ToString("yyyyMMddHHmmss");
            }
            else
            {
                Console.WriteLine($"App not found or no install date available.");
            }
        }

        /// <summary>
        /// Scans the Uninstall key and then its WOW6432Node twin under HKEY_LOCAL_MACHINE. It
        /// returns the first entry whose DisplayName contains appName and whose InstallDate parses
        /// as yyyyMMdd. A matching entry with a missing or malformed date is skipped and the search
        /// goes on; null means none qualified.
        /// </summary>
        public static DateTime? GetAppInstallDate(string appName)
        {
            string[] registryPaths = {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (string registryPath in registryPaths)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key != null)
                    {
                        foreach (string subkeyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                            {
                                string displayName = subkey.GetValue("DisplayName") as string;
                                if (!string.IsNullOrEmpty(displayName) && displayName.Contains(appName))
                                {
                                    string installDateString = subkey.GetValue("InstallDate") as string;
                                    DateTime installDate;
                                    if (!string.IsNullOrEmpty(installDateString) &&
                                        DateTime.TryParseExact(installDateString, "yyyyMMdd", null, DateTimeStyles.None, out installDate))
                                    {
                                        return installDate;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}

/*
 * Main window of a WPF VPN client that starts and stops tunnels over three paths: OpenVPN, run as
 * an external process with a rewritten .ovpn file; V2Ray, run as a local proxy whose config.json
 * is rewritten on each connect; and L2TP/IKEv2, run through the vpnAdapter object. The constructor
 * fills the UI from static Globals values, sets up the tray icon and the V2Ray core, then starts
 * ConnectedCheckTimer. Each tick of that timer drives a state machine: it counts connected time,
 * polls connection probes, and at fixed tick counts shows errors, falls back to an emergency
 * server, or gives up. Background tasks, server callbacks and other windows share state with this
 * window through Globals, chiefly IsConnected, IsConnecting and selectedProtocol. Teardown goes
 * through DisconnectVPN, which pauses the timer, removes the system proxy, stops the active
 * protocol, notifies the server and restarts the timer.
 */
using CefSharp;
using CefSharp.Wpf;
using Ikev2VPN.Global;
using Ikev2VPN.L2tp;
using Ikev2VPN.Properties;
using Ikev2VPN.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net.Sockets;
using System.ServiceProcess;
using File = System.IO.File;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Ikev2VPN
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {

        // declaring of delegate type
        private delegate bool ConsoleCtrlDelegate(uint CtrlType);

        /// <summary>
        /// Drives the whole connection state machine. The tick handler treats every tick as one
        /// second: it adds one second to vpnTime and one to connectingCount. The shown time and the
        /// tick thresholds are therefore real seconds only when Globals.VPNConnectCheckInterval is
        /// 1.
        /// </summary>
        public DispatcherTimer ConnectedCheckTimer;
        /// <summary>
        /// Tray icon created with the window. SetTaskbarIcon shows it, and CloseNotifyIcon disposes
        /// it to take it out of the tray.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// Number of ticks since the current connection attempt began. ShowConnected and
        /// ShowDisconnected both reset it to 0, so it only grows while Globals.IsConnecting stays
        /// true.
        /// </summary>
        int connectingCount = 0;
        /// <summary>
        /// Counts ticks between user-status reports. It is reset once it passes 15, so TryCheckUser
        /// runs on every 16th tick.
        /// </summary>
        int checkCount = 0;
        /// <summary>
        /// Accumulated connected duration, one second per connected tick. ShowDisconnected zeroes
        /// it.
        /// </summary>
        TimeSpan vpnTime;
        VpnClient client;
        /// <summary>
        /// Blur effect attached to the whole window. Methods that open a dialog raise Radius to 5,
        /// and the dialog's button handlers put it back to 0.
        /// </summary>
        BlurEffect blurEffect = new BlurEffect();  
        /// <summary>
        /// Holds the V2Ray settings file loaded in InitV2ray. It supplies the PAC port and the
        /// proxy range ("PAC" or "ALL") that ConnectV2ray branches on.
        /// </summary>
        V2RaySconfig XMLConfig =new V2RaySconfig();
        /// <summary>
        /// Parsed V2Ray JSON config. ConnectV2ray replaces it with a fresh instance on every
        /// ALL-mode connect before writing server values into it.
        /// </summary>
        ConfigV2RayJson V2rayJson= new ConfigV2RayJson();
        private static Process newProcess = new Process();
        /// <summary>
        /// Context menu of the tray icon. SetTaskbarIcon adds exitTray to it.
        /// </summary>
        private ContextMenuStrip V2rayMenuStrip = new ContextMenuStrip();
        private ToolStripMenuItem exitTray = new ToolStripMenuItem();
        /// <summary>
        /// Its CheckState works as the V2Ray on/off flag. ConnectV2ray toggles on it,
        /// DisconnectV2ray clears it, and InitV2ray starts it unchecked.
        /// </summary>
        public ToolStripMenuItem v2rayuse = new ToolStripMenuItem();
        /// <summary>
        /// Loopback host used with PacPort to build both the PAC URL and the ALL-mode proxy
        /// address.
        /// </summary>
        string ProxyIP = "127.0.0.1";
        string PacPort;
        string ProxyPort;
        /// <summary>
        /// Sent as the last argument of TryCheckUser every 16 ticks. A value of 1 is reset to 0
        /// right after it is sent, so it is reported only once.
        /// </summary>
        int forceConnectStatus;
        /// <summary>
        /// Built with empty fields. ConnectL2TP calls setParameters with the real server and user
        /// values before each Connect.
        /// </summary>
        L2tp.VPN vpnAdapter = new L2tp.VPN("", "", "", "", "", "");  // VPN 어댑터 객체 생성 
        
        /// <summary>
        /// The construction order matters: Globals.MainWindow must be set before anything that
        /// reaches the window through it. SetInitServer needs at least one entry in
        /// Globals.ServerLocations. The timer starts last, so no tick can run before client and the
        /// UI are ready.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The blur is attached once with radius 0, so it stays invisible until a dialog raises
            // the radius.
            this.Effect = blurEffect;
            blurEffect.Radius = 0;

            // Dialogs, static probe methods and callbacks reach this window through this global,
            // including CheckIKEv2ConnectionAndPing when it calls ShowDisconnected.
            Globals.MainWindow = this;
            Globals.IsLogin = true;
            Globals.PAGE_CURRENT = Globals.PAGE_MAIN;
            this.Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;

            if (Globals.IsKorean)
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Image/icon_1_kr.png");
                image.EndInit();

                imPremium.Source = image;
            }

            // SetInitUI reads the user's expiry, level, traffic and notice from Globals.
            // SetInitServer then selects the first server location as the default.
            SetInitUI();
            SetInitServer();

            // Asks the server about an existing connection only while Globals.confirmFirstCheck is
            // false.
            if (!Globals.confirmFirstCheck)
                Communication.TryCheckFirstVpnConnected();
           

            SetTaskbarIcon();

            // Starts the V2Ray core at startup whatever protocol will later be used. ConnectV2ray
            // only reloads its config and switches the system proxy.
            InitV2ray();
            
            client = new VpnClient();

            // Outside Windows 11 the client's Connected event pushes state changes. On Windows 11
            // no event is subscribed, and state comes only from the polling done in the tick
            // handler.
            if (!Globals.IsWindows11)
            {
                client.SubscribeEvent();
                client.Connected += Client_Connected;
            }
         
            // The DispatcherTimer raises Tick on the UI thread, so the handler may touch controls
            // directly.
            ConnectedCheckTimer = new DispatcherTimer(DispatcherPriority.Normal);
            ConnectedCheckTimer.Interval = TimeSpan.FromSeconds(Globals.VPNConnectCheckInterval);
            ConnectedCheckTimer.Tick += ConnectedCheckTimer_Tick;
            ConnectedCheckTimer.Start();
        }
        /**
         * Check the date to pay
         */
        void CheckExpireDate()
        {
            // Works in fractional days: for example, 3.4 days left falls in the (1, 6] band and
            // the message shows Math.Ceiling(3.4) = 4. The registry value DUE_ALERT_NO defaults to
            // "False". "Yes" stops every alert, and "True" (set by the dialog checkbox) suppresses
            // the banded alerts.
            if (Globals.userExpiredDate.Equals(""))
                return;

            var expireDate = DateTime.ParseExact(Globals.userExpiredDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The total hours divided by 24 keeps the fraction: 36 hours left gives 1.5 days,
            // which lands in the (1, 6] band.
            var remainDays = ((TimeSpan)(expireDate - DateTime.Now)).TotalHours / 24;
            object alertNo = RegistryTools.GetSetting(Globals.APP_NAME, "DUE_ALERT_NO", "False");
            if (alertNo.Equals("Yes"))
                return;
            
            // The bands are checked in order: (6, 7], (1, 6], (0, 1], then below 0. Exactly 0 days
            // left, or more than 7, reaches the final else.
            if (remainDays <= 7 && remainDays > 6)
            {
                if (alertNo.Equals("False"))
                    PaymentAlertDialog(Properties.Resources.ResourceManager.GetString("expire_after_week"));
            }
            else if (remainDays <= 6 && remainDays > 1)
            {
                if (alertNo.Equals("False"))
                    PaymentAlertDialog(Properties.Resources.ResourceManager.GetString("expire_after_day1") + Math.Ceiling(remainDays).ToString() + Properties.Resources.ResourceManager.GetString("expire_after_day2"));
            }
            else if (remainDays <= 1 && remainDays > 0)
            {
                if (alertNo.Equals("False"))
                    PaymentAlertDialog(Properties.Resources.ResourceManager.GetString("expire_after_today"));
            }
            else if (remainDays < 0)
            {
                if (alertNo.Equals("False"))
                    PaymentAlertDialog(Properties.Resources.ResourceManager.GetString("account_expired"));
            }
            else
            {
                // Outside every band the flag goes back to "False". A "don't show" choice made
                // during one expiry window therefore stops applying once the account is more than
                // a week from expiry.
                RegistryTools.SaveSetting(Globals.APP_NAME, "DUE_ALERT_NO", "False");
            }
            
        }
        /**
         * Show dialog to asked payment 
         */
        void PaymentAlertDialog(string message)
        {
            // The dialog is opened with Show, not ShowDialog, so this method returns at once. The
            // buttons act later through their handlers.
            var dialog = new SimpleDialog(Globals.MainWindow);
            dialog.Message = message;
            dialog.Type = SimpleDialog.AlertType.ERROR;
            dialog.BtnConfirmVisible = true;
            dialog.BtnCancelVisible = true;
            dialog.CheckboxVisible = true;
            // Confirm opens the purchase page in the default browser with the user's token
            // appended as a query value.
            dialog.btnConfirm.Click += (s, a) => {
                dialog.Hide();
                blurEffect.Radius = 0;
                Process.Start(new ProcessStartInfo("http://store.vpn-portal.example/users/client/purchase/index.php?token=" + Globals.userToken));
            };
            dialog.btnCancel.Click += (s, a) => {
                dialog.Hide();
                blurEffect.Radius = 0;
            };

            // The checkbox writes the registry flag straight away. That flag is what
            // CheckExpireDate reads on the next load.
            dialog.cbDontShow.Checked += CbDontShow_Checked;
            dialog.cbDontShow.Unchecked += CbDontShow_Unchecked;

            dialog.Show();
        }

        /// <summary>
        /// Deleting the key makes GetSetting fall back to its "False" default, which turns the
        /// expiry alerts back on.
        /// </summary>
        private void CbDontShow_Unchecked(object sender, RoutedEventArgs e)
        {
            RegistryTools.DeleteSetting(Globals.APP_NAME, "DUE_ALERT_NO");
        }

        private void CbDontShow_Checked(object sender, RoutedEventArgs e)
        {
            RegistryTools.SaveSetting(Globals.APP_NAME, "DUE_ALERT_NO", "True");
        }

        /**
         * Client connect event handler
         */
        private void Client_Connected(bool isConnect)
        {
            // The VpnClient event can arrive off the UI thread. Dispatcher.Invoke runs the UI
            // update synchronously on the UI thread before the handler returns.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (isConnect)
                {
                    ShowConnected();
                }
                else
                {
                    ShowDisconnected();
                }
            }));
        }

        //system tray icon
        public void SetTaskbarIcon()
        {
            // The Visible guard attaches the menu and click handler only on the first call. The
            // rest of the method runs on every call.
            if (notifyIcon.Visible == false)
            {
                notifyIcon.Text ="VELBERA";
                notifyIcon.Visible = true;
                notifyIcon.ContextMenuStrip = V2rayMenuStrip;
                notifyIcon.Click += OnNotifyIconClick;
            }
            
            V2rayMenuStrip.Items.AddRange(new ToolStripItem[] { exitTray });

            exitTray.Name = "Exit";
            exitTray.Text = Properties.Resources.ResourceManager.GetString("exit");
            exitTray.Click += Exit_Click;
            // The icon is read from a pack resource stream. The same icon is set again on
            // disconnect to reset the tray image.
            notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Image/appicon.ico")).Stream);
        }
        
        /// <summary>
        /// Ends the process without any VPN teardown, unlike Exit_Click. Environment.Exit stops the
        /// process even if foreground threads are still running.
        /// </summary>
        private void Logging_Click(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // Teardown comes first, so the system proxy is removed and the server is told of the
            // disconnect before the process exits.
            DisconnectVPN();

            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void OnNotifyIconClick(object sender, EventArgs e)
        {
            // A minimized window is restored first. Activation is queued at ApplicationIdle
            // priority, so it runs after the restore has been processed.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.Activate();
                    this.Focus();
                }, DispatcherPriority.ApplicationIdle);
         
            }

            // Globals.PAGE_CURRENT says which top-level window is current. A tray click toggles
            // that window's visibility, and the other windows are left alone.
            if (Globals.PAGE_CURRENT == Globals.PAGE_MAIN)
            {
                
                if (Globals.MainWindow.IsVisible)
                {
                    Globals.MainWindow.Visibility = Visibility.Hidden;
                }
                else
                {
                    Globals.MainWindow.Visibility = Visibility.Visible;
                }
            }
            else if (Globals.PAGE_CURRENT == Globals.PAGE_SETTING)
            {
                if (Globals.SettingWindow.IsVisible)
                {
                    Globals.SettingWindow.Visibility = Visibility.Hidden;
                }
                else
                {
                    Globals.SettingWindow.Visibility = Visibility.Visible;
                }
            }
            else if (Globals.PAGE_CURRENT == Globals.PAGE_SERVER)
            {
                if (Globals.ServerWindow.IsVisible)
                {
                    Globals.ServerWindow.Visibility = Visibility.Hidden;
                }
                else
                {
                    Globals.ServerWindow.Visibility = Visibility.Visible;
                }
            }
            else if (Globals.PAGE_CURRENT == Globals.PAGE_SUPPORT)
            {
                if (Globals.SupportWindow.IsVisible)
                {
                    Globals.SupportWindow.Visibility = Visibility.Hidden;
                }
                else
                {
                    Globals.SupportWindow.Visibility = Visibility.Visible;
                }
            }
        }

        public void CloseNotifyIcon()
        {
            // Disposing the NotifyIcon takes it out of the tray. It cannot be shown again
            // afterwards.
            notifyIcon.Dispose();
        }

        public void SetInitServer()
        {
            // Indexing [0] throws if ServerLocations is empty. The chosen server also becomes
            // Globals.SelectedLocation for later connects.
            var server = Globals.ServerLocations[0];
            SetLocationUI(server.LocationName, server.Protocol, server.FlagURL, server.FlagURL2);
            Globals.SelectedLocation = server;
        }

        /// <summary>
        /// flag1 and flag2 are file names under Image/Flag in the application's pack resources, not
        /// full URIs. SetCountry strips the path from a URL to fit this.
        /// </summary>
        public void SetLocationUI(string name, string protocol, string flag1, string flag2)
        {
            txtLocationName.Text = name;
            txtProtocol.Text = protocol;

            var image1 = new BitmapImage();
            image1.BeginInit();
            image1.UriSource = new Uri("pack://application:,,,/Image/Flag/" + flag1);
            image1.EndInit();
            var image2 = new BitmapImage();
            image2.BeginInit();
            image2.UriSource = new Uri("pack://application:,,,/Image/Flag/" + flag2);
            image2.EndInit();

            imFlag.Source = image1;
            imFlag2.Source = image2;
        }


        //Check User Status, then connect
        public void CheckAccount(string serverId, string ip, string protocol, string config, string port, string tcp)
        {
            // The branch is chosen by the last server response in Globals.responseStatus. An
            // account already in use is force-stopped on the server first, then connected. An
            // expired account gets a dialog instead of a connect. Any other status connects
            // straight away.
            if (Globals.responseStatus == Globals.RESULT_USE_ACCOUNT)
            {
                Communication.ForceStopVPN(Globals.userID.ToString());
                ConnectVPN(serverId,ip, protocol, config, port, tcp);
            }
            else if (Globals.responseStatus == Globals.RESULT_EXPIRED)
            {
                blurEffect.Radius = 5;

                var dialog = new SimpleDialog(Globals.MainWindow);
                dialog.Message = Properties.Resources.ResourceManager.GetString("account_expired");
                dialog.Type = SimpleDialog.AlertType.ERROR;
                dialog.BtnConfirmVisible = true;
                dialog.BtnCancelVisible = true;
                dialog.btnConfirm.Click += (s, a) =>
                {
                    dialog.Hide();
                    blurEffect.Radius = 0;

                    // GoToPremium ignores both of its arguments, so null is passed here.
                    GoToPremium(null, null);
                };
                dialog.btnCancel.Click += (s, a) =>
                {
                    dialog.Hide();
                    blurEffect.Radius = 0;
                };

                dialog.Show();
            }
            else
            {
                ConnectVPN(serverId,ip, protocol, config, port, tcp);
            }
        }

        void ResetVpnAdapter()
        {
            // The devcon executable name depends on process bitness: "devconx64" for a 64-bit
            // process, "devconx86" otherwise. It is looked up by cmd in its working directory and
            // search path.
            string architecture = Environment.Is64BitProcess ? "x64" : "x86";

            ProcessStartInfo startinfo = new ProcessStartInfo();
            Process p = new Process();

            startinfo.FileName = "cmd";
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardInput = true;
            startinfo.RedirectStandardError = true;

            p.EnableRaisingEvents = false;
            p.StartInfo = startinfo;
            p.Start();
            // Removes every network device matching *miniport*, then rescans so Windows enumerates
            // them again and recreates them.
            p.StandardInput.Write("devcon" + architecture + " remove =net *miniport*" + Environment.NewLine);
            p.StandardInput.Write("devcon" + architecture + " rescan" + Environment.NewLine);
            // Closing stdin lets cmd reach end of input and exit. ReadToEnd returns only once
            // cmd's output closes.
            p.StandardInput.Close();
            string result = p.StandardOutput.ReadToEnd();
            StringBuilder infobuilder = new StringBuilder();
            infobuilder.Append("[Result Info]" + DateTime.Now + "\r\n");
            infobuilder.Append(result);
            infobuilder.Append("\r\n");
            Console.WriteLine(infobuilder.ToString());
        }

        void DisableIpv6()
        {
            // Takes the first interface that is up and is not loopback, not a tunnel, not named
            // vEthernet and not described as Virtual. When none matches, the method returns
            // without doing anything.
            NetworkInterface network_interface = NetworkInterface.GetAllNetworkInterfaces()
                                    .FirstOrDefault(x =>
                                                x.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                                x.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                                                x.OperationalStatus == OperationalStatus.Up &&
                                                !x.Name.StartsWith("vEthernet")
                                                && !x.Description.Contains("Virtual")
                                    );
            if (network_interface == null)
                return;

            ProcessStartInfo startinfo = new ProcessStartInfo();
            Process p = new Process();

            startinfo.FileName = "powershell";
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = true;
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardInput = true;
            startinfo.RedirectStandardError = true;

            p.EnableRaisingEvents = false;
            p.StartInfo = startinfo;
            p.Start();

            // The name goes into a PowerShell single-quoted string, where a quote is escaped by
            // doubling it: an adapter named O'Net becomes 'O''Net'.
            p.StandardInput.Write("Disable-NetAdapterBinding -Name '" + network_interface.Name.Replace("'", "''") + "' -ComponentID ms_tcpip6" + Environment.NewLine);
            p.StandardInput.Close();
            string result = p.StandardOutput.ReadToEnd();
            StringBuilder infobuilder = new StringBuilder();
            infobuilder.Append("[Result Info]" + DateTime.Now + "\r\n");
            infobuilder.Append(result);
            infobuilder.Append("\r\n");
            Console.WriteLine(infobuilder.ToString());
        }

        public void SetInitUI()
        {
            // A null expiry shows "Expired". Any other value must match yyyy-MM-dd HH:mm:ss
            // exactly, or ParseExact throws.
            if (Globals.userExpiredDate != null)
            {
                DateTime limitedDate = DateTime.ParseExact(Globals.userExpiredDate, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                tvExpireDate.Text = limitedDate.ToString("yyyy/MM/dd");
            }
            else
            {
                tvExpireDate.Text = "Expired";
            }

            // The last notice ID the user dismissed, stored by DeleteNotice. The banner shows only
            // when the server's Globals.noticeID is higher.
            int noticeID = (int)RegistryTools.GetSetting(Globals.APP_NAME, "noticeID", 0);
            if (Globals.noticeID > noticeID)
            {
                if (Globals.IsKorean)
                    tbNotice.Text = Globals.noticeContentKr;
                else
                    tbNotice.Text = Globals.noticeContentEn;

                bdNotice.Visibility = Visibility.Visible;
            }
            else
                bdNotice.Visibility = Visibility.Hidden;

            // Levels 1 to 3 map to named tiers, and 4 or above is VIP. A level of 0 or below
            // leaves the text as it was.
            if (Globals.userLevel == 1)
                tvHyname.Text = Properties.Resources.ResourceManager.GetString("level_free");
            if (Globals.userLevel == 2)
                tvHyname.Text = Properties.Resources.ResourceManager.GetString("level_basic");
            if (Globals.userLevel == 3)
                tvHyname.Text = Properties.Resources.ResourceManager.GetString("level_premium");
            if (Globals.userLevel >= 4)
                tvHyname.Text = Properties.Resources.ResourceManager.GetString("level_vip");

            // The sum of stored and live upload and download amounts. The suffix treats the unit
            // as megabytes.
            int trafficAmount = Globals.userUpAmount + Globals.userRealTimeUpAmount + Globals.userDownAmount + Globals.userRealTimeDownAmount;
            // For example, 1536 becomes Math.Round(1.5, 2) = "1.5G". Exactly 1024 is not greater
            // than 1024, so it stays "1024M".
            if (trafficAmount > 1024)
                tvUsedData.Text = Math.Round(((double)trafficAmount) / 1024, 2).ToString() + "G";
            else
                tvUsedData.Text = trafficAmount.ToString() + "M";
        }

        public void SetCountry()
        {
            // Only the last '/' segment is kept, so "img/flags/kr.png" gives "kr.png". A URL with
            // no '/' passes through whole.
            var paths1 = Globals.SelectedLocation.FlagURL.Split(new char[] { '/' });
            var paths2 = Globals.SelectedLocation.FlagURL2.Split(new char[] { '/' });
            var country = paths1[paths1.Length - 1];
            var country2 = paths2[paths2.Length - 1];
            SetLocationUI(Globals.SelectedLocation.LocationName, Globals.SelectedLocation.Protocol,country, country2);
        }
        
        void TryConnect(object sender, RoutedEventArgs e)
        {
            // Hands the selected location's protocol, IP and Tcp value to Communication, which
            // runs the server-side connect check.
            Communication.TryCheckConnect(Globals.SelectedLocation.Protocol, Globals.SelectedLocation.LocationIP, Globals.SelectedLocation.Tcp);
        }

        public void TryFirstConnect()
        {
            // Marks the connection as up without running any probe. The next tick then counts
            // connected time and keeps showing the connected UI.
            Globals.IsConnected = true;

            ShowConnected();
        }

        //VPN L2TP, IKEv2
        public void ConnectL2TP(string ip, string protocol)
        {
            // Parameters go in the order: server IP, connection name, user, password, protocol,
            // shared key.
            vpnAdapter.setParameters(ip, Globals.APP_NAME, Globals.userName, Globals.userPassword, protocol, Globals.APP_SHARED_KEY);

            try
            {
                vpnAdapter.Connect();
            }
            finally
            {
                // The finally block puts the UI into the connecting state even when Connect
                // throws, so the tick counters still start. The exception still reaches the
                // caller.
                ShowConnecting();
            }
        }



        public void ConnectVPN(string serverId,string ip, string protocol, string config, string port, string tcp)
        {
            // Any protocol other than OpenVPN or V2Ray goes down the L2TP/IKEv2 path. For V2Ray,
            // config is passed as ConnectV2ray's userid, and tcp decides between trojan and vmess.
            if (protocol.Equals(Globals.PROTOCOL_OPENVPN))
                ConnectOpenVPN(serverId);
            else if (protocol.Equals(Globals.PROTOCOL_V2RAY))
                ConnectV2ray(ip, port, config, tcp);
            else
                ConnectL2TP(ip, protocol);
        }

        void ShowConnecting()
        {
            // Hiding both buttons keeps the user from starting or stopping another attempt while
            // this one is pending.
            txtSecureNotice.Text = Properties.Resources.ResourceManager.GetString("status_connecting");
            imgConnecting.Visibility = Visibility.Visible;
            btnConnect.Visibility = Visibility.Hidden;
            btnDisconnect.Visibility = Visibility.Hidden;

            // In auto-server mode the label shows the server the backend picked, with a fixed flag
            // image, because that server was not picked from the list.
            if (Globals.isAutoServer)
                SetLocationUI(Globals.selectedServerName, Globals.selectedProtocol, "kr_flag.png", "kr_flag.png");
            
            // Setting this flag is what makes the tick handler start counting connectingCount
            // toward its timeouts.
            Globals.IsConnecting = true;
        }

        void ShowConnected()
        {
            TxtConnectedTime.Visibility = Visibility.Visible;
            txtSecureNotice.Text = Properties.Resources.ResourceManager.GetString("status_connected");
            btnConnect.Visibility = Visibility.Hidden;
            btnDisconnect.Visibility = Visibility.Visible;
            imgConnecting.Visibility = Visibility.Hidden;

            // The tick handler calls this on every connected tick, so each step here has to be
            // harmless to repeat.
            connectingCount = 0;
            Globals.IsConnecting = false;
            Globals.IsConnected = true;
            spError.Visibility = Visibility.Collapsed;
        }

        public void ShowDisconnected()
        {
            TxtConnectedTime.Visibility = Visibility.Hidden;
            TxtConnectedTime.Text = "00:00:00";
            txtSecureNotice.Text = Properties.Resources.ResourceManager.GetString("status_not_connected");
            imgConnecting.Visibility = Visibility.Hidden;
            btnConnect.Visibility = Visibility.Visible;
            btnDisconnect.Visibility = Visibility.Hidden;

            // Zeroing both counters means the next attempt starts its timeouts from tick 0 and
            // shows connected time from 00:00:00.
            connectingCount = 0;
            vpnTime = TimeSpan.Zero;

            if (Globals.isAutoServer)
            {
                txtLocationName.Text = Properties.Resources.ResourceManager.GetString("auto_server");
                txtProtocol.Text = "";
            }

            spError.Visibility = Visibility.Collapsed;

            Globals.IsConnecting = false;
            Globals.IsConnected = false;
            // The next connection will be confirmed with the server again.
            confirmConnected = false;
        }

        /// <summary>
        /// While false, every connected or connecting tick asks the server to confirm the VPN.
        /// ShowDisconnected sets it back to false.
        /// </summary>
        public bool confirmConnected = false;
        public int disconnectedCount = 0;

        /// <summary>
        /// Runs on the UI thread on every tick. It first updates connected time or resets a stale
        /// UI. While connecting, it advances connectingCount, runs the protocol probes and applies
        /// the timeout steps. Finally it reports user status every 16 ticks. Probes that run on the
        /// thread pool write Globals.IsConnected, and a later tick picks that up.
        /// </summary>
        void ConnectedCheckTimer_Tick(object sender, EventArgs e)
        {
            
            if (Globals.IsConnected)
            {
                // Each tick adds exactly one second whatever the timer interval is. The hh\:mm\:ss
                // format shows only the hours component of the TimeSpan, not days.
                vpnTime = vpnTime.Add(TimeSpan.FromSeconds(1));
                TxtConnectedTime.Text = vpnTime.ToString(@"hh\:mm\:ss");

                // Called again on each connected tick, so a connection state set from a background
                // probe is reflected here and IsConnecting is cleared.
                ShowConnected();

                if (!confirmConnected)
                    Communication.TryCheckVpnConnected(Globals.selectedProtocol);

                // vpnTime.Seconds is the 0 to 59 seconds component, so the log check runs at :10,
                // :20, :30, :40 and :50 of each minute. It skips :00, for example at 00:01:00,
                // which makes five checks a minute.
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY) && vpnTime.Seconds > 0 && vpnTime.Seconds % 10 == 0)
                    Communication.CheckV2rayLog();
            }
            else
            {
                // While neither connected nor connecting, the disconnected UI is redrawn on every
                // tick. Flags changed elsewhere therefore show up within one tick.
                if (!Globals.IsConnecting)
                {
                    ShowDisconnected();
                }
            }

            if (Globals.IsConnecting)
            {               //connectingCount 1초마다 증가(onCheckTimer), 20초 넘으면 연결 실패로 처리. 60초 넘으면 모든 연결 끊음.
                                                
                // Counts ticks only while IsConnecting is true. ShowConnected and ShowDisconnected
                // both clear that flag and zero the count.
                connectingCount += 1;

                // Reached when IsConnected became true between the check at the top of this method
                // and here. The early return also skips the checkCount step on that tick.
                if (Globals.IsConnected)
                {
                    ShowConnected();
                    return;
                }
                else
                {
                    if (!confirmConnected)
                    Communication.TryCheckVpnConnected(Globals.selectedProtocol);

                // CheckOpenVPNConnect runs on the thread pool and sets the flag later. TestPing
                // runs synchronously on the UI thread and can block it for up to its 300 ms
                // timeout.
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN))
                    {

                        CheckOpenVPNConnect();
                        TestPing();

                    }
                    
                    // This probe is async and not awaited. Its result reaches Globals.IsConnected
                    // after this tick has finished.
                    if(!Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN) && !Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY))
                        CheckIKEv2ConnectionAndPing();
                }

                // An equality test, so each step fires once per attempt. The else-if order means
                // that if VPN_CONNECT_LIMIT_TIME equals 23, 40, 43 or 60, this first branch wins
                // over the later one.
                if (connectingCount == Globals.VPN_CONNECT_LIMIT_TIME)
                {
                    tbError.Text = Properties.Resources.ResourceManager.GetString("error_connect_failed1");
                    spError.Visibility = Visibility.Visible;

                    SetLocationUI(Globals.EmOpenVPNServer.LocationName, Globals.EmOpenVPNServer.Protocol, "kr_flag.png", "kr_flag.png");

                    // Asks the server for a stable server. The 40-tick step then relies on the
                    // emergency servers this request fills in.
                    Communication.TryGetStableServer(Globals.userName, Globals.userPassword);
                }
                else if (connectingCount == 23 || connectingCount == 43)
                {
                    // Hides the error banner a few ticks after it appears. Tick 43 is three ticks
                    // after the banner shown at 40.
                    spError.Visibility = Visibility.Collapsed;
                }
                else if (connectingCount == 40)
                {
                    // If either emergency server has no protocol, the attempt ends with a notice.
                    // Otherwise it switches to the emergency IKEv2 server. ShowConnecting does not
                    // reset connectingCount, so the count continues toward 60 and the fallback
                    // gets 20 ticks.
                    if (Globals.EmOpenVPNServer.Protocol == null)
                    {
                        ShowNoticeDialog(Properties.Resources.ResourceManager.GetString("error_connect_failed"));
                        ShowDisconnected();
                    }
                    else if (Globals.EmIKEv2Server.Protocol == null)
                    {
                        ShowNoticeDialog(Properties.Resources.ResourceManager.GetString("error_connect_failed"));
                        ShowDisconnected();
                    }
                    else
                    {
                        Communication.ReportServer();

                        tbError.Text = Properties.Resources.ResourceManager.GetString("error_connect_failed2");
                        spError.Visibility = Visibility.Visible;

                        // The selected values change to the fallback server, so the probes and the
                        // later disconnect target the IKEv2 path instead of the original protocol.
                        Globals.selectedServerName = Globals.EmIKEv2Server.LocationName;
                        Globals.selectedProtocol = Globals.EmIKEv2Server.Protocol;
                        Globals.selectedIP = Globals.EmIKEv2Server.LocationIP;

                        SetLocationUI(Globals.EmIKEv2Server.LocationName, Globals.EmIKEv2Server.Protocol, "kr_flag.png", "kr_flag.png");

                        ConnectL2TP(Globals.EmIKEv2Server.LocationIP, Globals.PROTOCOL_IKEV2);
                    }
                }
                else if (connectingCount == 60)
                {
                    // The final cutoff: it disconnects the client, reports the server, and
                    // ShowDisconnected stops the counting.
                    client.DisConnect();

                    Communication.ReportServer();

                    ShowDisconnected();
                }
            }

            checkCount += 1;

            // For example, ticks 1 to 15 only increment the counter. Tick 16 exceeds 15, resets it
            // to 0 and sends the report, so reports go out every 16 ticks.
            if (checkCount > 15)
            {
                checkCount = 0;

                int activeStatus = 0;

                // Reports 1 when connected and 0 otherwise, including while still connecting.
                if (Globals.IsConnected)
                    activeStatus = 1;

                Communication.TryCheckUser(Globals.userName, Globals.userPassword, activeStatus.ToString(), forceConnectStatus.ToString());

                if (forceConnectStatus == 1)
                    forceConnectStatus = 0;

            }
        }


        //Error Dialog
        public void ShowNoticeDialog(string content)
        {
            blurEffect.Radius = 5;

            var dialog = new SimpleDialog(Globals.MainWindow);
            dialog.Message = content;
            dialog.Type = SimpleDialog.AlertType.ERROR;
            dialog.BtnConfirmVisible = true;
            dialog.btnConfirm.Click += (s, a) =>
            {
                dialog.Hide();
                blurEffect.Radius = 0;
            };

            dialog.Show();
        }

        public void DisconnectVPNorg()
        {
            // Removes the system proxy and, through RunningInstance, kills other v2ray processes
            // before any protocol-specific teardown.
            Globals.Proxy.RemoveProxy();
            RunningInstance();
              

            if (Globals.IsConnected)
            {
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN))
                {
                   
                    DisconnectOpenVPN();
                }
                else if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY))
                {

                    // Because v2rayuse is checked while V2Ray is connected, calling ConnectV2ray
                    // takes its disconnect branch. The empty arguments are never parsed there.
                    ConnectV2ray("", "", "", "");
                }
                else if (vpnAdapter != null)
                    vpnAdapter.Disconnect();

                notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Image/appicon.ico")).Stream);

                Globals.IsConnected = false;
            }

            // Sent whether or not the connection was up, so the server always hears about the
            // disconnect.
            Communication.TryDisconnectServer(Globals.userName, Globals.userPassword, Globals.selectedServerId);
        }


        public void DisconnectVPNnewrui()
        {
            // The same steps as DisconnectVPNorg, line for line.
            Globals.Proxy.RemoveProxy();
            RunningInstance();


            if (Globals.IsConnected)
            {
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN))
                {

                    DisconnectOpenVPN();
                }
                else if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY))
                {

                    ConnectV2ray("", "", "", "");
                }
                else if (vpnAdapter != null)
                    vpnAdapter.Disconnect();

                notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Image/appicon.ico")).Stream);

                Globals.IsConnected = false;
            }

            Communication.TryDisconnectServer(Globals.userName, Globals.userPassword, Globals.selectedServerId);
        }

        public void DisconnectVPN()
        {
            Console.WriteLine("DisconnectVPN called - Disconnecting VPN.");

            ConnectedCheckTimer.Stop();
            Console.WriteLine("ConnectedCheckTimer stopped.");

            Globals.Proxy.RemoveProxy();
            Console.WriteLine("Proxy removed.");

            // The protocol teardown runs only when the connection was up. An attempt that is still
            // connecting skips it, but the icon reset, the flag reset and the server notification
            // below still run.
            if (Globals.IsConnected)
            {
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN))
                {
                    DisconnectOpenVPN();
                    Console.WriteLine("OpenVPN disconnected.");
                }
                else if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY))
                {
                    DisconnectV2ray();
                    Console.WriteLine("V2Ray disconnected.");
                }
                else
                {
                    // The null-conditional skips Disconnect when there is no adapter object. The
                    // named adapter is disabled either way.
                    vpnAdapter?.Disconnect();
                    DisableVpnAdapter();

                    Console.WriteLine("IKEv2 VPN adapter disabled.");
                }
            }

            notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Image/appicon.ico")).Stream);
            Globals.IsConnected = false;
            Console.WriteLine("VPN disconnected - NotifyIcon updated.");

            Communication.TryDisconnectServer(Globals.userName, Globals.userPassword, Globals.selectedServerId);
            Console.WriteLine("Server disconnect request sent.");

            // Invoke runs ShowDisconnected on the UI thread whichever thread called this method,
            // and waits for it to finish.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ShowDisconnected();
            }));

            ConnectedCheckTimer.Start();
            Console.WriteLine("ConnectedCheckTimer started.");
        }
        private void DisableVpnAdapter()
        {
            try
            {
                // Disables the network interface by its connection name through netsh. Any
                // failure, such as netsh not starting, is swallowed, so the disconnect continues.
                string adapterName = "VELBERA";

                // 어댑터 비활성화
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = $"/C netsh interface set interface \"{adapterName}\" admin=disable",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }))
                {
                    // Waits for netsh to finish, so the interface is disabled before the tray icon
                    // and server notification that follow.
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
            }
        }

        public void DisconnectVPNold()
        {
            // Does the same teardown as DisconnectVPNorg but sends no server notification. It also
            // calls vpnAdapter.Disconnect without a null check.
            Globals.Proxy.RemoveProxy();
            RunningInstance();

            if (Globals.IsConnected)
            {
                if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_OPENVPN))
                {
                    DisconnectOpenVPN();
                }
                else if (Globals.selectedProtocol.Equals(Globals.PROTOCOL_V2RAY))
                {
                    ConnectV2ray("", "", "", "");
                }
                else
                    vpnAdapter.Disconnect();

                notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Image/appicon.ico")).Stream);

                Globals.IsConnected = false;
            }
        }

        void TryDisconnect(object sender, RoutedEventArgs e)
        {
            // The timer is stopped before the status report. DisconnectVPN restarts it when it
            // finishes.
            ConnectedCheckTimer.Stop();

            // Reports active status "1" and force flag "0" for the connection being ended, before
            // DisconnectVPN clears IsConnected.
            Communication.TryCheckUser(Globals.userName, Globals.userPassword, "1", "0");

            DisconnectVPN();
            Globals.IsConnected = false;
            ShowDisconnected();
        }

        /// <summary>
        /// Fire-and-forget launcher: it does not wait for the program and always returns an empty
        /// string. A program that cannot be started makes Start throw to the caller.
        /// </summary>
        public static string RunCommand(string filename, string arguments = "")     // 프로그램 실행 도우미 함수
        {
            Process P = new Process();
            // Nothing reads the output, so it is not redirected: a full pipe would stop the program.
            P.StartInfo = new ProcessStartInfo()
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = filename,
                Arguments = arguments,
                RedirectStandardError = false,
                RedirectStandardOutput = false,
            };

            P.Start();
            P.Dispose(); // the program runs on; only this handle is released
            return "";
        }
        
        private void GoToServer(object sender, RoutedEventArgs e)
        {
            // Changing server is refused while a tunnel is up or pending. Only a notice is shown.
            if (Globals.IsConnected || Globals.IsConnecting)
            {
                ShowNoticeDialog(Properties.Resources.ResourceManager.GetString("cant_do_with_vpn"));

                return;
            }

            // A new ServerWindow is created on each call and placed at this window's position.
            // This window is then hidden rather than closed.
            Globals.ServerWindow = new ServerWindow();
            Globals.ServerWindow.Top = Top;
            Globals.ServerWindow.Left = Left;
            Globals.ServerWindow.Show();
            
            this.Hide();
        }
        private void ShowSideMenu(object sender, RoutedEventArgs e)
        {
            // Like GoToServer, it opens a new settings window at the same position and hides this
            // one, but it has no connection-state guard.
            Globals.SettingWindow = new SettingWindow();
            Globals.SettingWindow.Top = Top;
            Globals.SettingWindow.Left = Left;
            Globals.SettingWindow.Show();

            Hide();
        }

        private void GoToPremium(object sender, RoutedEventArgs e)
        {
            // Opens the purchase page in the default browser with the user's token.
            Process.Start(new ProcessStartInfo("http://store.vpn-portal.example/users/client/purchase/index.php?token=" + Globals.userToken));
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the process and tray icon alive. The app is left through
            // the tray's Exit item.
            e.Cancel = true;
            Hide();
        }

        private void StartApp(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the checkbox that raised the event and saves the setting before touching
                // the Startup folder, so the setting is stored even if the file step fails.
                Properties.Settings.Default.AutoRun = ((CheckBox)sender).IsChecked.Value;
                Properties.Settings.Default.Save();

                var rk = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk?.Close();

                StringBuilder pathbuilder = new StringBuilder(260);
                // CSIDL_STARTUP resolves to the current user's Startup folder. The 260-character
                // buffer matches the MAX_PATH size this API writes into.
                SHGetSpecialFolderPath(IntPtr.Zero, pathbuilder, CSIDL_STARTUP, false);
                var startupPath = pathbuilder.ToString();
                Console.WriteLine(startupPath);
                // The shortcut is looked for in the process's current directory. If it is missing
                // there, neither the copy nor the delete happens.
                var shortcutPath = System.IO.Directory.GetCurrentDirectory() + "\\VELBERA.lnk";

                if (System.IO.File.Exists(shortcutPath))
                {
                    var resultPath = startupPath + "\\VELBERA.lnk";
                    // Enabling copies the shortcut over any existing one in Startup. Disabling
                    // deletes it only if it is present.
                    if (Properties.Settings.Default.AutoRun)
                    {
                        System.IO.File.Copy(shortcutPath, resultPath, true);
                    }
                    else
                    {
                        if (System.IO.File.Exists(resultPath))
                        {
                            System.IO.File.Delete(resultPath);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure in the steps above is shown in the notice dialog instead of being
                // thrown.
                ShowNoticeDialog(ex.Message);
            }

        }

        private void ShowNotice(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Globals.noticeUrl));
        }

        private void DeleteNotice(object sender, RoutedEventArgs e)
        {
            bdNotice.Visibility = Visibility.Hidden;
            // Storing the current notice ID keeps the banner hidden in SetInitUI until the server
            // sends a higher ID.
            RegistryTools.SaveSetting(Globals.APP_NAME, "noticeID", Globals.noticeID);
        }

        static bool IsPlainAddress(object value)
        {
            IPAddress address;
            return IPAddress.TryParse(Convert.ToString(value), out address);
        }

        void AddRoutes(object sender, RoutedEventArgs e)
        {
            tbLoadding.Text = "Now add route. Please wait...";
            loadingDialog.Visibility = Visibility.Visible;

            // Each entry is checked first, so only values that parse as IP addresses are written
            // into the batch file that gets run.
            for (int i = 0; i < Globals.ChinaIPs.Count; i++)
            {
                if (!IsPlainAddress(Globals.ChinaIPs[i].MainIP) || !IsPlainAddress(Globals.ChinaIPs[i].MaskIP) || !IsPlainAddress(Globals.LocalIP))
                    continue;

                var route_content = string.Format("route add {0} mask {1} {2}",
                    Globals.ChinaIPs[i].MainIP,
                    Globals.ChinaIPs[i].MaskIP,
                    Globals.LocalIP);

                // The file is overwritten on each pass, so every run executes exactly one route
                // command.
                var streamWriter = new System.IO.StreamWriter("VPN\\Route.bat");
                streamWriter.WriteLine(route_content);
                streamWriter.Close();

                Process P = new Process();
                P.StartInfo = new ProcessStartInfo()
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = Globals.FolderPath + "\\Route.bat",
                    Arguments = "",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                };
                P.Start();
                // Waits for each batch run before starting the next, so routes are added one at a
                // time on the UI thread.
                P.WaitForExit();
            }

            loadingDialog.Visibility = Visibility.Hidden;

            // Records that the routes were added, once the loop over every entry has finished.
            RegistryTools.SaveSetting(Globals.APP_NAME, "routes", "added");

        }

        void DeleteRoutes(object sender, RoutedEventArgs e)
        {
            // The same loop as AddRoutes but with route delete. At the end it records "delete"
            // under the same registry name.
            tbLoadding.Text = "Now add route. Please wait...";
            loadingDialog.Visibility = Visibility.Visible;

            for (int i = 0; i < Globals.ChinaIPs.Count; i++)
            {
                if (!IsPlainAddress(Globals.ChinaIPs[i].MainIP) || !IsPlainAddress(Globals.ChinaIPs[i].MaskIP) || !IsPlainAddress(Globals.LocalIP))
                    continue;

                var route_content = string.Format("route delete {0} mask {1} {2}",
                    Globals.ChinaIPs[i].MainIP,
                    Globals.ChinaIPs[i].MaskIP,
                    Globals.LocalIP);

                var streamWriter = new System.IO.StreamWriter("VPN\\Route.bat");
                streamWriter.WriteLine(route_content);
                streamWriter.Close();

                Process P = new Process();
                P.StartInfo = new ProcessStartInfo()
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = Globals.FolderPath + "\\Route.bat",
                    Arguments = "",
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                };
                P.Start();
                P.WaitForExit();
            }

            loadingDialog.Visibility = Visibility.Hidden;

            RegistryTools.SaveSetting(Globals.APP_NAME, "routes", "delete");

        }

        public string GetLocalIPAddress()
        {
            // Returns the first IPv4 address that DNS lists for this host name. An IPv6-only host
            // reaches the throw below.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        void ShowChanneltalk(object sender, RoutedEventArgs e)
        {
            // Opens the support site in the default browser.
            Process.Start("https://support.vpn-portal.example");
        }

        public void OnPause()
        {

        }

        public void OnStart()
        {

        }
        

        #region OpenVPN Core

        /// <summary>
        /// CTRL_C_EVENT is the value GenerateConsoleCtrlEvent takes for Ctrl+C. CSIDL_STARTUP is
        /// the shell folder ID of the user's Startup folder.
        /// </summary>
        const int CTRL_C_EVENT = 0;
        const int CSIDL_STARTUP = 0x0007;

        [DllImport("shell32.dll")]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("kernel32.dll")]  
        internal static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]  
        internal static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool FreeConsole();

        [DllImport("kernel32.dll")]  
        static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        /// <summary>
        /// ShowConnecting runs before the file check, so a missing config still leaves the UI
        /// connecting, and the tick timeouts later end the attempt. PrepareConf points the config's
        /// auth-user-pass line at Temp\auth.txt, which is written just below. Windows 7 and 8 run
        /// the openvpn32 build from OpenVPN7.
        /// </summary>
        public void ConnectOpenVPN(string serverId)
        {
            ShowConnecting();

            if (!File.Exists(System.IO.Path.Combine(Globals.TempPath , serverId + ".ovpn")))
            {
                return;
            }
            PrepareConf(serverId);
            
            // OpenVPN's auth-user-pass file holds the user name on the first line and the password
            // on the second.
            var auth = Globals.userName + "\r\n" + Globals.userPassword;
            File.WriteAllText("Temp\\auth.txt", auth);

            if (Globals.SYSTEM_VERSION.Contains(Globals.WIN_7) || Globals.SYSTEM_VERSION.Contains(Globals.WIN_8))
                RunCommand("OpenVPN7\\openvpn32 ", "--config " + "Temp\\" + serverId + ".ovpn");
            else
                RunCommand("OpenVPN10\\openvpn ", "--config " + "Temp\\" + serverId + ".ovpn");

        }

        static void StopProgramByAttachingToItsConsoleAndIssuingCtrlCEvent(Process process, int waitForExitTimeout = 2000)
        {
            // AttachConsole fails when this process already has a console or the target has none.
            // In either case the method returns without stopping anything.
            if (!AttachConsole((uint)process.Id)) return;
            // The event below goes to process group 0, which means every process on the attached
            // console. That now includes this one, so its own Ctrl+C handling is switched off
            // first.
            SetConsoleCtrlHandler(null, true); // disable Control+C handling for our app  
            GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0);
            // The one-shot timer kills the target if it has not exited after waitForExitTimeout
            // milliseconds (2000 by default), so WaitForExit cannot hang.
            using (new System.Threading.Timer(dummy =>
            {
                if (!process.HasExited)
                    process.Kill();
            }, null, waitForExitTimeout, -1))
            process.WaitForExit();
            // Detaches from the target's console and then restores Ctrl+C handling, the reverse
            // order of the setup above.
            FreeConsole();
            SetConsoleCtrlHandler(null, false); // re-enable Control+C handling for our app  
        }
           
        public void DisconnectOpenVPN()
        {
            if (Globals.SYSTEM_VERSION.Contains(Globals.WIN_7) || Globals.SYSTEM_VERSION.Contains(Globals.WIN_8))
            {
                // RunCommand does not wait, so the process may still be listed right after
                // taskkill. In that case it waits one second and runs taskkill again.
                RunCommand("taskkill.exe", "/F /IM " + "openvpn32.exe");

                if (IsProcess("openvpn32.exe"))
                {
                    Thread.Sleep(1000);
                    RunCommand("taskkill.exe", "/F /IM " + "openvpn32.exe");
                }
            }
            else
            {
                RunCommand("taskkill.exe", "/F /IM " + "openvpn.exe");

                if (IsProcess("openvpn.exe"))
                {
                    Thread.Sleep(1000);
                    RunCommand("taskkill.exe", "/F /IM " + "openvpn.exe");
                }
            }

            // Tells the server to stop the session and to disconnect the user after the local
            // process is killed.
            Communication.ForceStopVPN(Globals.userID.ToString());
            Communication.TryDisconnect(Globals.userName, Globals.userPassword);
        }

        public static bool IsProcess(string processName)
        {
            // Removes the last four characters when ".exe" appears in the name,
            // case-insensitively: "openvpn.exe" becomes "openvpn", the form GetProcessesByName
            // expects.
            if (processName.ToLower().IndexOf(".exe") >= 0)
                processName = processName.Substring(0, processName.Length - 4);

            if (Process.GetProcessesByName(processName).Length > 0)
                return true;

            return false;
        }

        void PrepareConf(string serverID)
        {
            // With no selected location the config is left unchanged.
            if (Globals.SelectedLocation == null)
                return;

            String line;
            List<String> li = new List<String>();

            // Reads the whole file into memory first, because the same path is rewritten below.
            StreamReader sr = new StreamReader("Temp\\" + serverID + ".ovpn");
            while ((line = sr.ReadLine()) != null)
            {
                li.Add(line);
            }
            sr.Close();

            for (int i = 0; i < li.Count; i++)
            {              
                // Matches only lines whose first space-separated word is exactly auth-user-pass.
                // Its argument is replaced by the auth file path.
                if (li[i].Split(' ')[0].CompareTo("auth-user-pass") == 0)
                    li[i] = "auth-user-pass Temp\\\\auth.txt";
            }

            // The C# literal writes Temp\\auth.txt into the file. OpenVPN's config parser treats a
            // backslash as an escape, so it reads the path as Temp\auth.txt.
            var writer = new StreamWriter("Temp\\" + serverID + ".ovpn");

            foreach (string s in li)
            {
                writer.WriteLine(s);
            }
            writer.Close();
        }

        public void InstallAdapter()
        {
            // Starts the TAP driver installer for the OS family without waiting for it.
            if (Globals.SYSTEM_VERSION.Contains(Globals.WIN_7) || Globals.SYSTEM_VERSION.Contains(Globals.WIN_8))
                RunCommand(Globals.TapPath + "\\tap_windows_Win7.exe", "");
            else
                RunCommand(Globals.TapPath + "\\tap_windows_Win10.exe", "");
        }

        private bool CheckAdapter()
        {
            bool isInstalled = false;

            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // The adapter counts as installed only when its Description equals this exact
                    // string.
                    if (adapter.Description == "TAP-Windows Adapter V9")
                    {
                        isInstalled = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An enumeration failure is shown to the user, and the method then reports the
                // adapter as not installed.
                MessageBox.Show(ex.Message);
            }

            return isInstalled;
        }

        private void InstallTapAdapter()
        {
            // Prompts only when the adapter check fails. Confirm starts the installer through
            // InstallAdapter.
            if (!CheckAdapter())
            {
                blurEffect.Radius = 5;

                var dialog = new SimpleDialog(Globals.MainWindow);
                dialog.Message = "Please install TAP-Windows Provider for using OpenVPN";
                dialog.Type = SimpleDialog.AlertType.ERROR;
                dialog.BtnConfirmVisible = true;
                dialog.BtnCancelVisible = true;
                dialog.btnConfirm.Click += (s, a) =>
                {
                    dialog.Hide();
                    blurEffect.Radius = 0;

                    InstallAdapter();
                };
                dialog.btnCancel.Click += (s, a) =>
                {
                    dialog.Hide();
                    blurEffect.Radius = 0;
                };

                dialog.Show();
            }
        }

        /// <summary>
        /// async void and not awaited, so callers continue at once. The ping runs on the thread
        /// pool and writes Globals.IsConnected from its result, with any exception counting as
        /// disconnected.
        /// </summary>
        private static async void TestPingorg()
        {
            Console.WriteLine(">>>>>>>>>>>>> TestPing");

            await Task.Run(() =>
            {
                try
                {
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send("192.168.200.1", 300);


                    if (reply != null)
                    {
                        if (reply.Status == IPStatus.Success)
                        {
                            Console.WriteLine(">>>>>>>>>>>>> Ping ok ip >>> 192.168.62.1");
                            Globals.IsConnected = true;
                        }
                        else
                        {
                            Console.WriteLine(">>>>>>>>>>>>> Ping failed ip >>> 192.168.62.1");
                            Globals.IsConnected = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Ping Exception: " + e.Message);
                    Globals.IsConnected = false;
                }
            });
        }


        private static bool TestPing()
        {
            bool pingSuccess = false;

            try
            {
                Ping pingSender = new Ping();
                // A synchronous ping with a 300 ms timeout. The method returns true only when the
                // status is Success.
                PingReply reply = pingSender.Send("203.0.113.35", 300);

                if (reply != null && reply.Status == IPStatus.Success)
                {
                    pingSuccess = true;
                    Console.WriteLine(">>>>>>>>>>>>> Ping ok ip >>> " + "203.0.113.35");
                }
                else
                {
                    Console.WriteLine(">>>>>>>>>>>>> Ping failed ip >>> " + "203.0.113.35" + " with status " + reply.Status.ToString());
                }
            }
            catch (Exception e)
            {
                // Errors while pinging, such as a PingException, are logged and give false instead
                // of being thrown.
                Console.WriteLine("Ping Exception: " + e.Message);
            }

            return pingSuccess;
        }


        public void CheckOpenVPNConnect()
        {
            // Queries the WMI adapter configurations on the thread pool. The caller returns before
            // the result is known.
            Task.Run(() =>
            {
                using (ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection instances = managementClass.GetInstances())
                foreach (ManagementObject instance in instances)
                {
                    // The first adapter whose Caption contains TAP-Windows decides the flag from
                    // whether IP is enabled on it. With no TAP adapter, IsConnected is left as it
                    // was.
                    if (instance["Caption"].ToString().IndexOf("TAP-Windows") >= 0)
                    {
                        if ((bool)instance["ipEnabled"])
                        {
                            Globals.IsConnected = true;
                            return;
                        }
                        else
                        {
                            Globals.IsConnected = false;
                            return;
                        }
                    }
                }
            });
        }

        private static bool CheckIKEv2Connection()
        {
            bool connected = false;

            // When no network is available at all, it reports false without listing the
            // interfaces.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in interfaces)
                {
                    // Any interface that is up and of type Ppp counts as the IKEv2/L2TP tunnel
                    // being up.
                    if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType == NetworkInterfaceType.Ppp && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        connected = true;
                        break;
                    }
                }
            }

            return connected;
        }


        //Complementation of IKEv2 Connection Check and Test Ping(7.25)
        private async static void CheckIKEv2ConnectionAndPing()
        {
            // Runs the interface check and the ping retries at the same time and acts on whichever
            // finishes first. The flag is set to true only when that first result is true. When it
            // is false, the other task is awaited so its exceptions reach the catch, and the flag
            // is left as it was. A failing ping can take about 3.9 s, more than a one-second tick,
            // so probes from later ticks can overlap.
            try
            {
                // Run the connection check and ping test in separate tasks
                Task<bool> checkConnectionTask = Task.Run(() => CheckIKEv2Connection());
                // The retries run on the thread pool, so a ping timeout does not block the UI
                // thread.
                Task<bool> testPingTask = Task.Run(() => TestPingWithRetries());

                // Wait for the first task to complete
                Task<bool> firstTask = await Task.WhenAny(checkConnectionTask, testPingTask);

                // Process the result of the task that completed first
                if (firstTask == testPingTask)
                {
                    if (await testPingTask)
                    {
                        Globals.IsConnected = true;
                    }
                    else
                    {
                        await checkConnectionTask;
                    }
                }
                else if (firstTask == checkConnectionTask)
                {
                    if (await checkConnectionTask)
                    {
                        Globals.IsConnected = true;
                    }
                    else
                    {
                        await testPingTask;
                    }
                }

                Console.WriteLine("End of CheckIKEv2ConnectionAndPing - Connection status checked and updated.");
            }
            catch (Exception)
            {
                // The catch sets the flag and resets the UI through the dispatcher, because this
                // code can resume on a thread-pool thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Globals.IsConnected = false;

                    Globals.MainWindow.ShowDisconnected();
                }));
            }
        }

        // A helper method to retry the ping test with a delay
        private async static Task<bool> TestPingWithRetries(int retryCount = 3, int delayMilliseconds = 1000)
        {
            // With the defaults, 3 attempts, each up to 300 ms and each followed on failure by a
            // 1000 ms delay. A total failure takes about 3 × 0.3 + 3 × 1 = 3.9 s, because it also
            // waits after the last attempt.
            for (int i = 0; i < retryCount; i++)
            {
                if (TestPing())
                {
                    return true;
                }
                await Task.Delay(delayMilliseconds);
            }
            return false;
        }


        #endregion

        #region V2rayCore
        private void InitV2ray()
        {
            var exePath = System.Windows.Forms.Application.ExecutablePath;

            // FILE_PATH is the executable's folder. Every V2Ray file path below is built from it,
            // so they do not depend on the current directory.
            Globals.FILE_FULL_PATH = Path.GetFullPath(exePath);
            Globals.FILE_PATH = Path.GetDirectoryName(exePath);

            // The XML settings must load before ReadPort can supply PacPort, which both proxy
            // modes use.
            XMLConfig.LoadFile(Globals.FILE_PATH + "\\V2ray\\V2RaySConfig.xml");
            V2rayJson.ReadFile(Globals.FILE_PATH + "\\V2ray\\config.json");

            PacPort= XMLConfig.ReadPort();
            
            // Launches v2ray.exe once at startup. Later connects only rewrite its config and call
            // ReloadV2ray.
            Globals.v2Ray.RunV2ray(Globals.FILE_PATH + "\\V2ray\\v2ray.exe");
            // Starting unchecked makes the first ConnectV2ray call take the connect branch.
            v2rayuse.Checked = false;
        }

        public void ConnectV2ray(string address,string port,string userid, string tcp)
        {
            
            
            // Works as a toggle on v2rayuse. When checked, it disconnects and ignores all
            // arguments. When unchecked, it connects.
            if (v2rayuse.CheckState == CheckState.Checked)
            {
                Communication.DisconnectV2ray();

                v2rayuse.Checked = false;
                v2rayuse.CheckState = CheckState.Unchecked;

                ShowDisconnected();

                Globals.Proxy.RemoveProxy();
            }
            else if (v2rayuse.CheckState == CheckState.Unchecked)
            {
                v2rayuse.Checked = true;
                v2rayuse.CheckState = CheckState.Checked;
                // PAC mode only points the system proxy at the local PAC URL. It does not rewrite
                // the config and does not call ShowConnected. If the range is neither PAC nor ALL,
                // only the flag is set.
                if (XMLConfig.ReadProxyRange() == "PAC")
                {
                    Globals.Proxy.SetPacProxy("http://" + ProxyIP + ":" + PacPort + "/"); //Pac Setting
                }
                else if (XMLConfig.ReadProxyRange() == "ALL")
                {
                    // Only ALL mode records a log entry on the server, and only ALL mode builds a
                    // new outbound config.
                    Communication.AddV2rayLog();

                    // tcp chooses the outbound type: any value containing "troj" uses the trojan
                    // template, and anything else uses vmess.
                    if (tcp.Contains("troj"))
                    {
           
                        Console.WriteLine("this is trojan server......");

                        //V2rayTrojan Default Json Setting.
                        Globals.V2rayTrojanConfig = "{\r\n  \"log\": {\r\n    \"access\": \"\",\r\n    \"error\": \"\",\r\n    \"loglevel\": \"warning\"\r\n  },\r\n  \"inbounds\": [\r\n    {\r\n      \"tag\": \"socks\",\r\n      \"port\": 10808,\r\n      \"listen\": \"127.0.0.1\",\r\n      \"protocol\": \"socks\",\r\n      \"sniffing\": {\r\n        \"enabled\": true,\r\n        \"destOverride\": [\r\n          \"http\",\r\n          \"tls\"\r\n        ],\r\n        \"routeOnly\": false\r\n      },\r\n      \"settings\": {\r\n        \"auth\": \"noauth\",\r\n        \"udp\": true,\r\n        \"allowTransparent\": false\r\n      }\r\n    },\r\n    {\r\n      \"tag\": \"http\",\r\n      \"port\": 10090,\r\n      \"listen\": \"127.0.0.1\",\r\n      \"protocol\": \"http\",\r\n      \"sniffing\": {\r\n        \"enabled\": true,\r\n        \"destOverride\": [\r\n          \"http\",\r\n          \"tls\"\r\n        ],\r\n        \"routeOnly\": false\r\n      },\r\n      \"settings\": {\r\n        \"auth\": \"noauth\",\r\n        \"udp\": true,\r\n        \"allowTransparent\": false\r\n      }\r\n    }\r\n  ],\r\n  \"outbounds\": [\r\n    {\r\n      \"tag\": \"proxy\",\r\n      \"protocol\": \"trojan\",\r\n      \"settings\": {\r\n        \"servers\": [\r\n          {\r\n            \"address\": \"trojan.vpn-relay.example\",\r\n            \"method\": \"chacha20\",\r\n            \"ota\": false,\r\n            \"password\": \"<TROJAN_PASSWORD>\",\r\n            \"port\": 8080,\r\n            \"level\": 1,\r\n            \"flow\": \"\"\r\n          }\r\n        ]\r\n      },\r\n      \"streamSettings\": {\r\n        \"network\": \"tcp\",\r\n        \"security\": \"tls\",\r\n        \"tlsSettings\": {\r\n          \"allowInsecure\": false,\r\n          \"serverName\": \"trojan.vpn-relay.example\"\r\n        }\r\n      },\r\n      \"mux\": {\r\n        \"enabled\": false,\r\n        \"concurrency\": -1\r\n      }\r\n    },\r\n    {\r\n      \"tag\": \"direct\",\r\n      \"protocol\": \"freedom\",\r\n      \"settings\": {}\r\n    },\r\n    {\r\n      \"tag\": \"block\",\r\n      \"protocol\": \"blackhole\",\r\n      \"settings\": {\r\n        \"response\": {\r\n          \"type\": \"http\"\r\n        }\r\n      }\r\n    }\r\n  ],\r\n  \"routing\": {\r\n    \"domainStrategy\": \"AsIs\",\r\n    \"rules\": [\r\n      {\r\n        \"type\": \"field\",\r\n        \"inboundTag\": [\r\n          \"api\"\r\n        ],\r\n        \"outboundTag\": \"api\",\r\n        \"enabled\": true\r\n      },\r\n      {\r\n        \"id\": \"4722523595954267690\",\r\n        \"type\": \"field\",\r\n        \"port\": \"0-65535\",\r\n        \"outboundTag\": \"proxy\",\r\n        \"enabled\": true\r\n      }\r\n    ]\r\n  }\r\n}";
                       


                        //Json File Setting.

                        V2rayJson = new ConfigV2RayJson();
                        // The new object is bound to the shared config.json path, and the template
                        // string is parsed in place of the file contents.
                        V2rayJson.SetFilePath(Globals.FILE_PATH + "\\V2ray\\config.json");
                        V2rayJson.ReadString(Globals.V2rayTrojanConfig);
                        

                        //Json Var Setting.
                        V2rayJson.SetTrojanServerAddress(address);
                        // Int32.Parse throws if the port is empty or not numeric, before the
                        // config is reloaded.
                        V2rayJson.SetTrojanServerPort(Int32.Parse(port));

                        // The trojan password is the user name and the user password joined with
                        // nothing between them.
                        V2rayJson.SetTrojanServerPassword(Globals.userName + Globals.userPassword);
                        // The server address is also written as the TLS server name.
                        V2rayJson.SetDnsServerName(address);

                    }
                    else
                    {

                        // The vmess path fills in the address, port and user ID. The userid value
                        // is the config string passed down from ConnectVPN.
                        Console.WriteLine("this is vmess server.....");
                        //V2rayVmess Default Json Setting.
                        Globals.V2rayVmessConfig = "{\r\n  \"policy\": null,\r\n  \"log\": {\r\n    \"access\": \"\",\r\n    \"error\": \"\",\r\n    \"loglevel\": \"warning\"\r\n  },\r\n  \"inbounds\": [\r\n    {\r\n      \"port\": 10090,\r\n      \"listen\": \"127.0.0.1\",\r\n      \"tag\": \"socks-inbound\",\r\n      \"protocol\": \"http\",\r\n      \"settings\": {\r\n        \"auth\": \"noauth\",\r\n        \"udp\": false,\r\n        \"ip\": \"127.0.0.1\"\r\n      },\r\n      \"sniffing\": {\r\n        \"enabled\": true,\r\n        \"destOverride\": [\r\n          \"http\",\r\n          \"tls\"\r\n        ]\r\n      }\r\n    }\r\n  ],\r\n  \"outbounds\": [\r\n    {\r\n      \"tag\": \"proxy\",\r\n      \"protocol\": \"vmess\",\r\n      \"settings\": {\r\n        \"vnext\": [\r\n          {\r\n            \"address\": \"vmess.vpn-relay.example\",\r\n            \"port\": 80,\r\n            \"users\": [\r\n              {\r\n                \"id\": \"<VMESS_USER_ID>\",\r\n                \"alterId\": 0,\r\n                \"email\": \"user@mail.example\",\r\n                \"security\": \"auto\"\r\n              }\r\n            ]\r\n          }\r\n        ],\r\n        \"servers\": null,\r\n        \"response\": null\r\n      },\r\n      \"streamSettings\": {\r\n        \"network\": \"ws\",\r\n        \"security\": \"tls\",\r\n        \"tlsSettings\": {\r\n          \"allowInsecure\": false,\r\n          \"serverName\": null\r\n        },\r\n        \"tcpSettings\": null,\r\n        \"kcpSettings\": null,\r\n        \"wsSettings\": {\r\n          \"connectionReuse\": true,\r\n          \"path\": null,\r\n          \"headers\": null\r\n        },\r\n        \"httpSettings\": null,\r\n        \"quicSettings\": null\r\n      },\r\n      \"mux\": {\r\n        \"enabled\": true,\r\n        \"concurrency\": 8\r\n      }\r\n    },\r\n    {\r\n      \"tag\": \"direct\",\r\n      \"protocol\": \"freedom\",\r\n      \"settings\": {\r\n        \"vnext\": null,\r\n        \"servers\": null,\r\n        \"response\": null\r\n      },\r\n      \"streamSettings\": null,\r\n      \"mux\": null\r\n    },\r\n    {\r\n      \"tag\": \"block\",\r\n      \"protocol\": \"blackhole\",\r\n      \"settings\": {\r\n        \"vnext\": null,\r\n        \"servers\": null,\r\n        \"response\": {\r\n          \"type\": \"http\"\r\n        }\r\n      },\r\n      \"streamSettings\": null,\r\n      \"mux\": null\r\n    }\r\n  ],\r\n  \"stats\": null,\r\n  \"api\": null,\r\n  \"dns\": null,\r\n  \"routing\": {\r\n    \"domainStrategy\": \"IPIfNonMatch\",\r\n    \"rules\": [\r\n      {\r\n        \"type\": \"field\",\r\n        \"port\": null,\r\n        \"inboundTag\": [\r\n          \"api\"\r\n        ],\r\n        \"outboundTag\": \"api\",\r\n        \"ip\": null,\r\n        \"domain\": null\r\n      }\r\n    ]\r\n  }\r\n}";
                        V2rayJson = new ConfigV2RayJson();
                        V2rayJson.SetFilePath(Globals.FILE_PATH + "\\V2ray\\config.json");
                        V2rayJson.ReadString(Globals.V2rayVmessConfig);
                        V2rayJson.SetServerAddress(address);
                        V2rayJson.SetServerPort(Int32.Parse(port));
                        V2rayJson.SetServerUserID(userid);
                    }
                    

                    // ReloadV2ray makes the running core pick up the rewritten config. The system
                    // proxy is then pointed at the local port, and the UI shows connected.
                    Globals.v2Ray.ReloadV2ray();
                    Globals.Proxy.SetAllProxy(ProxyIP + ":" + PacPort);
                    ShowConnected();
                }
            }
        }
        public void DisconnectV2ray()
        {
            // Logs the activity ID stored in Globals.v2rayActID before the V2Ray state is cleared.
            Console.WriteLine("V2rayActID: " + Globals.v2rayActID);
           
            // Clearing the flag means the next ConnectV2ray call connects again.
            v2rayuse.Checked = false;
            v2rayuse.CheckState = CheckState.Unchecked;

            ShowDisconnected();

            Globals.Proxy.RemoveProxy();
        }
        #endregion


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The expiry check runs once the window has loaded, so any payment dialog opens over a
            // window that is already shown.
            CheckExpireDate();
        }

        /// <summary>
        /// Returns 1 if another process has the same name as this one. It kills v2ray processes met
        /// while no such duplicate has been seen yet. The order of enumeration matters: a v2ray
        /// process listed before a duplicate instance is killed, and the result still ends as 1.
        /// </summary>
        public int RunningInstance()
        {
            Process current=Process.GetCurrentProcess();
            Process[] processes=Process.GetProcesses();
            int run_status=0;
            foreach (Process process in processes)
            {
                // The current process is skipped by ID, so it never counts as its own duplicate.
                if (process.Id != current.Id)
                {
                    if (process.ProcessName == current.ProcessName)
                    {
                        run_status = 1;
                    }
                    // A v2ray process listed after a duplicate instance is left running, because
                    // run_status is already 1.
                    if (process.ProcessName == "v2ray" && run_status!=1)
                    {
                        run_status = 2;
                        process.Kill();
                    }
                }
            }
            return run_status;
        }

    }
}

/*
 * Ranks the configured VPN servers either by ping round-trip time or by timed download throughput.
 * The constructor copies Globals.ServerLocations into Globals.MainViewModel.ServerList, which both
 * tests fill and sort in place. Each entry's Ping holds whichever figure was measured last.
 * Servers are tested one at a time on background tasks behind a loading overlay, and closing only
 * hides the window.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using System.Net;
using FontAwesome.WPF;
using Ikev2VPN.Global;
using Ikev2VPN.Properties;

namespace Ikev2VPN.Views
{
    public partial class ServerWindow
    {
        #region Constructor

        /// <summary>
        /// Rebuilds the shared list on each construction, clearing the result text and prefixing
        /// flag file names with the relative image folder.
        /// </summary>
        public ServerWindow()
        {
            InitializeComponent();

            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
            Globals.PAGE_CURRENT = Globals.PAGE_SERVER;

            Globals.MainViewModel.ServerList.Clear();
            if (Globals.MainViewModel != null) for (var i = 0; i < Globals.ServerLocations.Count; i++)
            {
                Globals.MainViewModel.ServerList.Add(new LocationData()
                {
                    LocationID = Globals.ServerLocations[i].LocationID,
                    LocationName = Globals.ServerLocations[i].LocationName,
                    LocationIP = Globals.ServerLocations[i].LocationIP,
                    Protocol = Globals.ServerLocations[i].Protocol,
                    Tcp = Globals.ServerLocations[i].Tcp,
                    TestResult = "",
                    FlagURL = "../Image/Flag/" + Globals.ServerLocations[i].FlagURL,
                    FlagURL2 = "../Image/Flag/" + Globals.ServerLocations[i].FlagURL2
                });
            }
        }

        #region UI Control
        private void Border_MouseUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void GoToMain(object sender, RoutedEventArgs e)
        {
            GoMain();
        }

        /// <summary>
        /// Shows the main window, then closes this one, which Window_Closing turns into a hide.
        /// </summary>
        public void GoMain()
        {
            Globals.PAGE_CURRENT = Globals.PAGE_MAIN;
            Globals.MainWindow.Show();
            Close();
        }

        /// <summary>
        /// Cancelling and hiding keeps this instance reusable; the Close in GoMain also ends up
        /// here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
        #endregion

        // Ping Test
        private async void TestPing(object sender, RoutedEventArgs e)
        {
            tbTip1.Text = Properties.Resources.check_ping;
            tbTip2.Text = Properties.Resources.check_ping_order;
            gdLoading.Visibility = Visibility.Visible;
            for (int i = 0; i < Globals.MainViewModel.ServerList.Count; i++)
            {
                // Entries whose flag path contains "cn" are skipped. 1000000 exceeds the
                // unreachable value 100000, so they sort below every tested server.
                if (Globals.MainViewModel.ServerList[i].FlagURL.Contains("cn"))
                {
                    Globals.MainViewModel.ServerList[i].Ping = 1000000;
                    Globals.MainViewModel.ServerList[i].TestResult = "";
                }
                else
                {
                    
                    // Awaiting each task keeps the pings sequential, with a one-second timeout
                    // each. The loop is suspended meanwhile, so the lambda sees the current i.
                    await Task.Run(() => {
                        try
                        {
                            PingReply pReply;
                            using (Ping rPing = new Ping())
                                pReply = rPing.Send(Globals.MainViewModel.ServerList[i].LocationIP, 1000);

                            if (pReply != null)
                            {
                                // A zero round trip counts as unreachable; otherwise, for example,
                                // 42 ms gives Ping 42 and the text "42ms".
                                if (pReply.RoundtripTime == 0)
                                {
                                    Globals.MainViewModel.ServerList[i].Ping = 100000;
                                    Globals.MainViewModel.ServerList[i].TestResult = "Not reachable";
                                }
                                else
                                {
                                    Globals.MainViewModel.ServerList[i].Ping = pReply.RoundtripTime;
                                    Globals.MainViewModel.ServerList[i].TestResult = pReply.RoundtripTime + "ms";
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Exceptions from Send rank the server as unreachable.
                            Globals.MainViewModel.ServerList[i].Ping = 100000;
                            Globals.MainViewModel.ServerList[i].TestResult = "Not reachable";
                            Console.WriteLine(exc.ToString());
                        }
                    });
                }

                // Entry 0 is forced to Ping 0 after its test, so the ascending sort keeps it on
                // top.
                if (i != 0) lstServers.Items.Refresh();
                else
                {
                    Globals.MainViewModel.ServerList[0].Ping = 0;
                    Globals.MainViewModel.ServerList[0].TestResult = "";
                }
            }

            // Resulting order: entry 0, reachable servers by milliseconds, unreachable servers
            // (100000), then "cn" entries (1000000).
            Globals.MainViewModel.ServerList.Sort((p, q) => p.Ping.CompareTo(q.Ping));
            lstServers.Items.Refresh();
            Thread.Sleep(1000);
            gdLoading.Visibility = Visibility.Hidden;
        }

        
        /// <summary>
        /// Times one HTTP download from port 8000 of the server and returns kilobytes per second.
        /// The value is rounded to a whole number unless that gives 0, in which case it is rounded
        /// to two decimals; any failure returns 0.
        /// </summary>
        public double CheckInternetSpeed(string serverIp)
        {
            try
            {
                DateTime start = DateTime.Now;
                Console.WriteLine("Server Domain: " + serverIp);

                byte[] data;
                using (WebClient client = new WebClient())
                    data = client.DownloadData("http://" + serverIp + ":8000");

                DateTime end = DateTime.Now;
                // Example: 512000 bytes in 2 s gives 250; 300 bytes in 1 s rounds to 0, so the
                // fallback returns 0.29.
                double result = Math.Round(data.Length / 1024.0 / (end - start).TotalSeconds, 0);
                if (result > 0) return result;
                else return Math.Round(data.Length / 1024.0 / (end - start).TotalSeconds, 2);
            }
            catch (Exception e)
            {
                return 0;
            }
        }


        // Speed Test
        private async void TestSpeed(object sender, RoutedEventArgs e)
        {
            // Stores each server's throughput in Ping, replacing any earlier round-trip times.
            tbTip1.Text = Properties.Resources.check_speed;
            tbTip2.Text = Properties.Resources.check_speed_order;
            gdLoading.Visibility = Visibility.Visible;
            for (int i = 0; i < Globals.MainViewModel.ServerList.Count; i++)
            {
                if (Globals.MainViewModel.ServerList[i].FlagURL.Contains("cn"))
                {
                    // -10 is below the 0 returned on failure, so "cn" entries end last in the
                    // descending sort.
                    Globals.MainViewModel.ServerList[i].Ping = -10;
                    Globals.MainViewModel.ServerList[i].TestResult = "";
                }
                else
                {
                    await Task.Run(() => {
                        Globals.MainViewModel.ServerList[i].Ping = CheckInternetSpeed(Globals.MainViewModel.ServerList[i].LocationIP);
                        Globals.MainViewModel.ServerList[i].TestResult = Globals.MainViewModel.ServerList[i].Ping + "mb/s";
                    });
                }

                if (i != 0) lstServers.Items.Refresh();
                else
                {
                    // Entry 0 gets 1000000 so the descending sort keeps it on top.
                    Globals.MainViewModel.ServerList[0].Ping = 1000000;
                    Globals.MainViewModel.ServerList[0].TestResult = "";
                }
            }

            Globals.MainViewModel.ServerList.Sort((p, q) => q.Ping.CompareTo(p.Ping));
            lstServers.Items.Refresh();
            Thread.Sleep(1000);
            gdLoading.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}

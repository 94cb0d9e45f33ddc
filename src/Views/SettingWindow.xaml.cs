/*
 * Handles the settings window: the user name display, browser links, logout, port formatting, the
 * version prompt, the run-at-startup toggle and navigation to the main and support windows.
 * Dialogs go through SimpleDialog while the shared blurEffect is raised to 5; each dialog button
 * closes its dialog and resets the radius to 0. Closing only hides the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Ikev2VPN.Global;
using System.Windows.Media.Effects;
using Ikev2VPN.Properties;
using Microsoft.Win32;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Ikev2VPN.Views
{
    public partial class SettingWindow
    {
        /// <summary>
        /// Shell folder identifier for the current user's Startup folder.
        /// </summary>
        private const int CSIDL_STARTUP = 7;
        
        /// <summary>
        /// Writes the folder path into the caller's StringBuilder; passing false means a missing
        /// folder is not created.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Blur applied to the whole window; radius 0 means no blur.
        /// </summary>
        BlurEffect blurEffect = new BlurEffect();
        
        /// <summary>
        /// For Korean UI the premium image is swapped for a localized resource icon. BitmapImage
        /// needs UriSource to be set between BeginInit and EndInit.
        /// </summary>
        public SettingWindow()
        {
            InitializeComponent();
            this.Effect = blurEffect;
            blurEffect.Radius = 0;

            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
            tvUsername.Text = Globals.userName;
            Globals.PAGE_CURRENT = Globals.PAGE_SETTING;
            if (Globals.IsKorean)
            {
                BitmapImage myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                myBitmapImage.UriSource = new Uri("pack://application:,,,/Image/icon_1_kr.png");
                myBitmapImage.EndInit();
                imPremium.Source = myBitmapImage;
            }
        }
        

        #region UI Control
        /// <summary>
        /// Close here only hides this window, through Window_Closing.
        /// </summary>
        private void GoToMain(object sender, RoutedEventArgs e)
        {
            Globals.PAGE_CURRENT = Globals.PAGE_MAIN;
            Globals.MainWindow.Show();
            Close();
        }

        private void GoToPremium(object sender, RoutedEventArgs e)
        {
            // The token is URL-escaped; a null token is sent as empty.
            Process.Start(new ProcessStartInfo("https://vendor.example/users/client/purchase/index.php?token=" + Uri.EscapeDataString(Globals.userToken ?? "")));
        }
        
        private void ShowPrivacy(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://vendor.example/default/privacy.php"));
        }
        private void ShowTerms(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://vendor.example/default/terms.php"));
        }

        /// <summary>
        /// The dialog is non-modal, so this returns at once; the blur stays until the user
        /// confirms.
        /// </summary>
        private void ShowNoticeDialog(string content)
        {
            blurEffect.Radius = 5;

            SimpleDialog dialog = new SimpleDialog(Globals.SettingWindow);
            dialog.Message = content;
            dialog.Type = SimpleDialog.AlertType.ERROR;
            dialog.BtnConfirmVisible = true;
            dialog.btnConfirm.Click += (s, a) =>
            {
                dialog.Close();
                blurEffect.Radius = 0;
            };
            dialog.Show();
        }

        /// <summary>
        /// Disconnects, stops the main window's connection timer and notify icon, and clears the
        /// stored user name. A login window is then opened at this position. Only after that are
        /// the main window, the KillV2ray helper and this window shut down.
        /// </summary>
        private void TryLogout(object sender, RoutedEventArgs e)
        {
            Globals.MainWindow.DisconnectVPN();
            Globals.MainWindow.ConnectedCheckTimer.Stop();
            Globals.MainWindow.CloseNotifyIcon();

            RegistryTools.SaveSetting(Globals.APP_NAME, "userName", "");

            Globals.LoginWindow = new Login.LoginWindow();
            Globals.LoginWindow.Top = Top;
            Globals.LoginWindow.Left = Left;
            Globals.LoginWindow.Show();

            Globals.MainWindow.Close();
            Globals.v2Ray.KillV2ray();
            Close();
        }

        private void portFormatting(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("formatting click");
            Globals.PortFormat.ProcessPortFormat();
        }

        /// <summary>
        /// Cancelling keeps this instance reusable; Close calls elsewhere also only hide it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void DownloadApp(object sender, RoutedEventArgs e)
        {
            

            // An outdated version gets confirm and cancel, where confirm opens the installer
            // download; otherwise a single-button notice is shown. Both use the ERROR icon.
            if (Globals.isLowVersion)
            {
                blurEffect.Radius = 5;

                SimpleDialog dialog = new SimpleDialog(Globals.SettingWindow);
                dialog.Message = Properties.Resources.new_version;
                dialog.Type = SimpleDialog.AlertType.ERROR;
                dialog.BtnConfirmVisible = true;
                dialog.BtnCancelVisible = true;

                dialog.btnConfirm.Click += (s, a) =>
                {
                    dialog.Close();
                    blurEffect.Radius = 0;
                    Process.Start(new ProcessStartInfo("https://vendor.example/users/client/api/app/UTOFRS.msi"));
                };

                dialog.btnCancel.Click += (s, a) =>
                {
                    dialog.Close();
                    blurEffect.Radius = 0;
                };

                dialog.Show();
            }
            else
            {
                blurEffect.Radius = 5;

                SimpleDialog dialog = new SimpleDialog(Globals.SettingWindow);
                dialog.Message = Properties.Resources.use_last_version;
                dialog.Type = SimpleDialog.AlertType.ERROR;
                dialog.BtnConfirmVisible = true;

                dialog.btnConfirm.Click += (s, a) =>
                {
                    dialog.Close();
                    blurEffect.Radius = 0;
                };

                dialog.Show();
            }
        }

        private void StartApp(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setting is saved before the shortcut is touched, so it persists even if the
                // copy fails. An indeterminate checkbox makes Value throw, which the catch
                // reports.
                Settings.Default.AutoRun = ((CheckBox)sender).IsChecked.Value;
                Settings.Default.Save();
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                rk?.Close();

                // 260 is the classic MAX_PATH buffer size for the shell call.
                StringBuilder lpszPath = new StringBuilder(260);
                SHGetSpecialFolderPath(IntPtr.Zero, lpszPath, CSIDL_STARTUP, false);
                string strStartupPath = lpszPath.ToString();
                Console.WriteLine(strStartupPath);

                // The shortcut is taken from the current working directory; if it is absent, only
                // the saved setting changes.
                string strLinkFile = Directory.GetCurrentDirectory() + "\\VELBERA.lnk";

                if (File.Exists(strLinkFile))
                {
                    string strLinkCopiedFile = strStartupPath + "\\VELBERA.lnk";
                    // Enabling overwrites any earlier copy in Startup; disabling deletes it if
                    // present.
                    if (Settings.Default.AutoRun) File.Copy(strLinkFile, strLinkCopiedFile, true);
                    else
                    {
                        if (File.Exists(strLinkCopiedFile)) File.Delete(strLinkCopiedFile);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure is shown by its message in an error dialog.
                ShowNoticeDialog(exc.Message);
            }
        }

        private void ShowManual(object sender, RoutedEventArgs e)
        {
            // Show Manual
            Process.Start(new ProcessStartInfo("http://vendor.example/terms"));
        }

        /// <summary>
        /// Opens support at this position and hides settings for later reuse.
        /// </summary>
        private void GoToSupport(object sender, RoutedEventArgs e)
        {
            Globals.SupportWindow = new SupportWindow();
            Globals.SupportWindow.Top = Top;
            Globals.SupportWindow.Left = Left;
            Globals.SupportWindow.Show();
            Hide();
        }
        #endregion
    }
}

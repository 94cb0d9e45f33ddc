/*
 * Window where the user enters a code received by email. TrCheckCode rejects an empty code with an
 * error dialog. Otherwise it shows the spinner overlay and sends the code, together with
 * Globals.userName, to Communication.TryCheckCode. StopLoading, GoToMain and ShowNoticeDialog are
 * public, and the constructor registers this instance in Globals.VerifyEmailWindow.
 */
using FontAwesome.WPF;
using MaterialDesignThemes.Wpf;
using Ikev2VPN.Global;
using System;
using System.Windows.Media.Animation;
using System.Windows;
using Ikev2VPN.Login;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Ikev2VPN.Views
{
    public partial class VerifyEmailWindow : Window
    {
        BlurEffect blurEffect = new BlurEffect();
        public VerifyEmailWindow()
        {
            InitializeComponent();
            this.Effect = blurEffect;
            blurEffect.Radius = 0;
            Globals.VerifyEmailWindow = this;
            Globals.PAGE_CURRENT = Globals.PAGE_VERIFY_EMAIL;
            // The title joins name and version with no " v" between them, unlike the splash and
            // support windows.
            Title = Globals.APP_NAME + Globals.APP_VERSION;
        }
        private void TrCheckCode(object sender, RoutedEventArgs e)
        {
            if (txtCode.Text.Equals(""))
            {
                ShowNoticeDialog(Properties.Resources.error_empty_code);
                return;
            }

            ShowLoading();
            // The overlay shown above stays until StopLoading is called, since nothing in this
            // method hides it again.
            Communication.TryCheckCode(txtCode.Text, Globals.userName);
        }

        private void GoToLogin(object sender, RoutedEventArgs e)
        {
            LoginWindow.ShowInPlaceOf(this);
        }

        public void StopLoading()
        {
            Spinner.Visibility = Visibility.Hidden;
            opacityView.Visibility = Visibility.Hidden;
        }

        public void ShowLoading()
        {
            Spinner.Visibility = Visibility.Visible;
            opacityView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The main window is placed at this window's position before this one closes, so the view
        /// appears not to move.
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
        /// The dialog is owned by Globals.VerifyEmailWindow, the instance set in the constructor.
        /// It keeps this window blurred until confirm is clicked.
        /// </summary>
        public void ShowNoticeDialog(string content)
        {
            blurEffect.Radius = 5;
            SimpleDialog dialog = new SimpleDialog(Globals.VerifyEmailWindow);
            dialog.Message = content;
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
    }
}

/*
 * Code-behind for the log-in page. It marks itself as the current page and moves to the register
 * or main window at its own screen position. TryLogin checks both fields, shows the spinner and
 * overlay, and hands the name and password to Communication.TryLogin. ShowIncorrectPassword,
 * StopLoading and GoToMain are public and are not called from this file. Globals.LoginWindow holds
 * this window only when ShowInPlaceOf created it.
 */
using Ikev2VPN.Global;
using System.Windows;

namespace Ikev2VPN.Login
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            Globals.PAGE_CURRENT = Globals.PAGE_LOGIN;
            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
        }

        /// <summary>
        /// Opens the log-in page where the given window stands, and closes that window.
        /// </summary>
        public static void ShowInPlaceOf(Window window)
        {
            // The constructor does not set Globals.LoginWindow, unlike RegisterWindow's, so this
            // assignment is what makes the new window reachable there.
            Globals.LoginWindow = new LoginWindow();
            Globals.LoginWindow.Top = window.Top;
            Globals.LoginWindow.Left = window.Left;
            Globals.LoginWindow.Show();
            window.Close();
        }

        private void TryLogin(object sender, RoutedEventArgs e)
        {
            // Equals("") catches only empty fields, so a name made of spaces passes on.
            if (txtName.Text.Equals("") || txtPassword.Password.Equals(""))
            {
                ShowErrorStatus(Properties.Resources.error_empty_field);
                return;
            }

            viewIncorrect.Visibility = Visibility.Collapsed;
            ShowLoading();
            Communication.TryLogin(txtName.Text, txtPassword.Password);
        }

        private void GoToRegister(object sender, RoutedEventArgs e)
        {
            RegisterWindow registerWindow = new RegisterWindow();
            registerWindow.Top = this.Top;
            registerWindow.Left = this.Left;
            registerWindow.Show();
            this.Close();
        }

        public void ShowIncorrectPassword()
        {
            StopLoading();
            ShowErrorStatus(Properties.Resources.error_incorrect_password);
        }

        void ShowErrorStatus(string content)
        {
            txtErrorStatus.Text = content;
            viewIncorrect.Visibility = Visibility.Visible;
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

        public void GoToMain()
        {
            Globals.MainWindow = new MainWindow();
            Globals.MainWindow.Top = this.Top;
            Globals.MainWindow.Left = this.Left;
            Globals.MainWindow.Show();
            this.Close();
        }
    }
}

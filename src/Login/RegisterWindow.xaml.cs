/*
 * Code-behind for the sign-up page. The constructor stores the window in Globals.RegisterWindow
 * and marks it as the current page. TrySendEmail requires a name, e-mail and password, shows the
 * spinner and overlay, and passes the three values to Communication.TrySendEmail. ShowErrorStatus,
 * StopLoading and GoToVerify are public so the result can be shown. Each page change opens the
 * next window at this window's position and closes this one.
 */
using Ikev2VPN.Global;
using Ikev2VPN.Views;
using System.Windows;

namespace Ikev2VPN.Login
{
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
            Globals.RegisterWindow = this;
            Globals.PAGE_CURRENT = Globals.PAGE_REGISTER;
            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
        }

        private void TrySendEmail(object sender, RoutedEventArgs e)
        {
            if (txtName.Text.Equals("") || txtEmail.Text.Equals("") || txtPassword.Password.Equals(""))
            {
                ShowErrorStatus(Properties.Resources.error_empty_field);
                return;
            }

            // Hides any earlier error before the new attempt, so a stale message does not sit
            // beside the spinner.
            viewIncorrect.Visibility = Visibility.Collapsed;
            Spinner.Visibility = Visibility.Visible;
            opacityView.Visibility = Visibility.Visible;
            Communication.TrySendEmail(txtName.Text, txtEmail.Text, txtPassword.Password);
        }

        private void GoToLogin(object sender, RoutedEventArgs e)
        {
            LoginWindow.ShowInPlaceOf(this);
        }

        public void ShowErrorStatus(string content)
        {
            txtErrorStatus.Text = content;
            viewIncorrect.Visibility = Visibility.Visible;
        }

        public void StopLoading()
        {
            Spinner.Visibility = Visibility.Hidden;
            opacityView.Visibility = Visibility.Hidden;
        }

        public void GoToVerify()
        {
            VerifyEmailWindow verifyEmailWindow = new VerifyEmailWindow();
            verifyEmailWindow.Top = this.Top;
            verifyEmailWindow.Left = this.Left;
            verifyEmailWindow.Show();
            this.Close();
        }
    }
}

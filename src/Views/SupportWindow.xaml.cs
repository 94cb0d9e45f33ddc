/*
 * Support form window. Sending passes non-empty text to Communication.AddNotice and covers the
 * form with a spinner and an overlay, and StopLoading removes both and shows a success dialog.
 * Window_Closing cancels every close and hides the window instead, so the instance and its typed
 * text survive to be shown again.
 */
using Ikev2VPN.Global;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Effects;

namespace Ikev2VPN.Views
{
    public partial class SupportWindow : Window
    {
        BlurEffect blurEffect = new BlurEffect();

        public SupportWindow()
        {
            InitializeComponent();
            this.Effect = blurEffect;
            blurEffect.Radius = 0;

            Title = Globals.APP_NAME + " v" + Globals.APP_VERSION;
            Globals.PAGE_CURRENT = Globals.PAGE_SUPPORT;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling here also applies to the Close call in GoToMain, so that call only hides
            // this window.
            e.Cancel = true;
            Hide();
        }

        private void GoToMain(object sender, RoutedEventArgs e)
        {
            Globals.PAGE_CURRENT = Globals.PAGE_SETTING;
            Globals.SettingWindow.Show();
            this.Close();
        }

        /// <summary>
        /// Only an exactly empty box is ignored; text made of spaces is still sent. The overlay
        /// stays up until StopLoading runs.
        /// </summary>
        private void TrySend(object sender, RoutedEventArgs e)
        {
            if (!tbContent.Text.Equals(""))
            {
                Spinner.Visibility = Visibility.Visible;
                opacityView.Visibility = Visibility.Visible;
                Communication.AddNotice(tbContent.Text);
            } 
        }

        public void StopLoading()
        {
            Spinner.Visibility = Visibility.Hidden;
            opacityView.Visibility = Visibility.Hidden;
            ShowNoticeDialog(Properties.Resources.submit_success);
        }

        /// <summary>
        /// Blurs the window under a success dialog owned by Globals.SupportWindow, and confirming
        /// hides the dialog and clears the blur.
        /// </summary>
        private void ShowNoticeDialog(string content)
        {
            blurEffect.Radius = 5;
            SimpleDialog dialog = new SimpleDialog(Globals.SupportWindow);
            dialog.Message = content;
            dialog.Type = SimpleDialog.AlertType.SUCCESS;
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

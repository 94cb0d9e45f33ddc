/*
 * Shows a small message window owned by another window. Callers construct it, set Message, Type
 * and the button and checkbox flags, hook their own Click handlers on btnConfirm or btnCancel,
 * then call Show. Window_Loaded copies the plain-field properties into the controls once, so later
 * changes do not appear.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Ikev2VPN.Views
{
    public partial class SimpleDialog
    {
        /// <summary>
        /// ALERT is 0, so a dialog whose Type is never set shows the ALERT icon.
        /// </summary>
        public enum AlertType
        {
            ALERT = 0,
            ERROR,
            WARNING,
            SUCCESS
        }

        private Window context;
        string message = "";
        AlertType type;
        bool btnConfirmVisible;
        bool btnCancelVisible;
        bool cbVisible;
        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }
        public AlertType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        public bool BtnConfirmVisible
        {
            get
            {
                return btnConfirmVisible;
            }

            set
            {
                btnConfirmVisible = value;
            }
        }

        public bool BtnCancelVisible
        {
            get
            {
                return btnCancelVisible;
            }

            set
            {
                btnCancelVisible = value;
            }
        }

        public bool CheckboxVisible
        {
            get
            {
                return cbVisible;
            }

            set
            {
                cbVisible = value;
            }
        }

        /// <summary>
        /// As Owner, the given window keeps the dialog above it and minimizes and closes it along
        /// with itself.
        /// </summary>
        public SimpleDialog(Window context)
        {
            InitializeComponent();
            this.Owner = context;
            this.context = context;
        }

        /// <summary>
        /// Runs once on load, which is why the properties must be set before Show.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            textMessage.Text = Message;
            setIcon(Type);
            setbtnConfirm(BtnConfirmVisible);
            setbtnCancel(BtnCancelVisible);
            setCheckbox(CheckboxVisible);
        }

        /// <summary>
        /// An undefined AlertType value leaves icon.Kind unchanged.
        /// </summary>
        private void setIcon(AlertType type)
        {
            switch(type)
            {
                case AlertType.ALERT:
                    icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloseCircleOutline;
                    break;
                case AlertType.ERROR:
                    icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.AlertCircle;
                    break;
                case AlertType.WARNING:
                    icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Alert;
                    break;
                case AlertType.SUCCESS:
                    icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountCheck;
                    break;
            }
        }

        /// <summary>
        /// Hidden still reserves the grid column, so its width is set to 0 to give the space to the
        /// other button; true leaves the column width untouched.
        /// </summary>
        private void setbtnConfirm(bool visible)
        {
            if(visible)
            {
                btnConfirm.Visibility = Visibility.Visible;
            }
            else
            {
                btnConfirm.Visibility = Visibility.Hidden;
                confirmColumn.Width = new System.Windows.GridLength(0);
            }
        }

        private void setbtnCancel(bool visible)
        {
            if (visible)
            {
                btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                btnCancel.Visibility = Visibility.Hidden;
                cancelColumn.Width = new System.Windows.GridLength(0);
            }
        }

        /// <summary>
        /// Unlike the buttons, the hidden checkbox panel keeps its layout space.
        /// </summary>
        private void setCheckbox(bool visible)
        {
            if (visible)
            {
                dpCheckBox.Visibility = Visibility.Visible;
            }
            else
            {
                dpCheckBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// These hide Window.Show and Window.Hide but only forward to them, so calls through a
        /// Window reference behave the same.
        /// </summary>
        public new void Show()
        {
            base.Show();
        }

        public new void Hide()
        {
            base.Hide();
        }
    }
}

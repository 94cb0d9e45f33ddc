// Stand-in for the FontAwesome.WPF package, which the package registry here does not serve.
// It holds only what the app's XAML and code use, and shows an icon as its name in plain text.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        Bars,
        PowerOff,
        Close,
        Comments,
        ExclamationTriangle,
        Spinner,
        ArrowLeft
    }

    public class ImageAwesome : TextBlock
    {
        FontAwesomeIcon icon;

        public FontAwesomeIcon Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                Text = value.ToString();
            }
        }

        public bool Spin { get; set; }
    }
}

// Stand-in for the MaterialDesignThemes package, which the package registry here does not serve.
// It holds only what the app's XAML and code use, and shows an icon as its name in plain text.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        CloseCircleOutline,
        AlertCircle,
        Alert,
        AccountCheck
    }

    public class PackIcon : TextBlock
    {
        PackIconKind kind;

        public PackIconKind Kind
        {
            get { return kind; }
            set
            {
                kind = value;
                Text = value.ToString();
            }
        }
    }
}

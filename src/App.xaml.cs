using System.Windows;
using Ikev2VPN.ViewModels;

namespace Ikev2VPN
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The view model registers itself in Globals; ServerWindow binds to it from there.
            new MainViewModel();
            base.OnStartup(e);
        }
    }
}

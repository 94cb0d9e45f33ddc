/*
 * Keeps the server list for the main view and a command that stores the chosen location in the
 * shared Globals state and then switches windows. The constructor registers this instance in
 * Globals.MainViewModel, so the most recently built view model is the one other code reaches.
 */
using Ikev2VPN.Global;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ikev2VPN.ViewModels
{
    using System.Windows.Input;

    public class MainViewModel : INotifyPropertyChanged
    {


        public event PropertyChangedEventHandler PropertyChanged;

        public List<LocationData> ServerList { get; set; }

        public MainViewModel()
        {
            Globals.MainViewModel = this;
            ServerList = new List<LocationData>();
        }
        public ICommand SelectFreeCommand
        {
            get
            {
                // A new RelayCommand is built on each get. A null parameter does nothing.
                // Otherwise the selection flags are set before ServerWindow.GoMain and
                // MainWindow.SetCountry run, so both of those see the new location.
                return new RelayCommand(x =>
                {
                    if (x == null)
                    {
                        return;
                    }
                    Globals.IsSelected = true;
                    Globals.SelectedLocation = x as LocationData;
                    // LocationID 0 turns isAutoServer on, and any other ID turns it off.
                    if (Globals.SelectedLocation.LocationID == 0)
                    {
                        Globals.isAutoServer = true;
                    } else
                    {
                        Globals.isAutoServer = false;

                    }
                    Globals.ServerWindow.GoMain();
                    Globals.MainWindow.SetCountry();
                });
            }
        }
    }
}

/*
 * Wraps an Action<object> as a WPF ICommand whose CanExecute is always true. CanExecuteChanged
 * keeps no handlers, so bound controls stay enabled.
 */
using System;
using System.Windows.Input;

namespace Ikev2VPN.ViewModels
{
    /// <summary>
    /// A command that runs an action with its parameter.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null action given to the constructor fails only here, on the first execution.
            execute(parameter);
        }
    }
}

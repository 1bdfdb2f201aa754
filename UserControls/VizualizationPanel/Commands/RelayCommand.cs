/*
 * Implements a WPF ICommand that can always execute and just calls the stored action.
 * CanExecuteChanged forwards to CommandManager.RequerySuggested so WPF re-queries it with other
 * commands.
 */
using System;
using System.Windows.Input;

namespace UserControls.VizualizationPanel.Commands
{
    /// <summary>
    /// A command that runs an action, with or without the command parameter.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Wraps a parameterless action so that it ignores the command parameter.
        /// </summary>
        public RelayCommand(Action execute) : this(parameter => execute())
        {
        }

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

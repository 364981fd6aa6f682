using System;
using System.Linq;
using System.Windows.Input;

namespace BellaLia
{
    /// <summary>
    /// A WPF UI command that takes a C# action function (which does not
    /// return any values.)
    /// </summary>
    public class CommandForAction : ICommand
    {
        /// <summary>
        /// the action to call when executing this command
        /// </summary>
        private Action mCommandAction;

        /// <summary>
        /// Create a WPF UI action from a C# Action.
        /// </summary>
        /// <param name="action">a C#-style action delegate</param>
        public CommandForAction(Action action)
        {
            // action is not checked. A null action makes Execute throw.
            mCommandAction = action;
        }

        /// <summary>
        /// Must-declare event for ICommand.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// You may always execute this.
        /// </summary>
        /// <param name="parameter">command parameter</param>
        /// <returns>True</returns>
        public bool CanExecute(object parameter)
        {
            // Because this is constant, CanExecuteChanged is never raised.
            return true;
        }

        /// <summary>
        /// Call this UI command's action.
        /// </summary>
        /// <param name="parameter">command parameter</param>
        public void Execute(object parameter)
        {
            // The command parameter is ignored.
            mCommandAction();
        }
    }
}

/*
 * Adapts ICommand to events: Execute raises Invoked with the command parameter, and CanExecute
 * returns the Enabled flag, which starts true.
 */
using System;
using System.Windows.Input;

namespace Gallelio.InspectR.Utility
{
    public class EventCommand : ICommand
    {
        public event EventHandler<object> Invoked;
        public event EventHandler CanExecuteChanged;

        private bool enabled = true;

        public EventCommand()
        {
        }

        public EventCommand(EventHandler<object> handler)
        {
            Invoked += handler;
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                // Raised on every assignment, even an unchanged value, so bound controls re-query
                // CanExecute.
                CanExecuteChanged?.Invoke(this, new EventArgs());
            }
        }

        public bool CanExecute(object parameter) => Enabled;
        public void Execute(object parameter) => Invoked?.Invoke(this, parameter);
    }
}

/*
 * Bundles a command, its parameter and a label into one bindable object.
 */
using System.Windows.Input;

namespace Gallelio.InspectR.ViewModels
{
    public class UiAction : ViewModelBase
    {
        #region Private Fields

        private ICommand command;
        private object commandParameter;
        private string actionText;

        #endregion
        public UiAction() { }

        /// <summary>
        /// Assigns the field directly, so no change notification is raised during construction; the
        /// parameter and text start null.
        /// </summary>
        public UiAction(ICommand actionCommand)
        {
            command = actionCommand;
        }

        #region Public Properties
        public ICommand Command
        {
            get => command;

            set => SetProperty(ref command, value);
        }

        public object CommandParameter
        {
            get => commandParameter;

            set => SetProperty(ref commandParameter, value);
        }

        public string ActionText
        {
            get => actionText;

            set => SetProperty(ref actionText, value);
        }
        #endregion
    }
}

/*
 * Holds one bindable string of inspector notes, raising change notification only when the assigned
 * text differs from the stored one.
 */
namespace Gallelio.InspectR.ViewModels
{
    public class InspectorNotesViewModel : ViewModelBase
    {
        #region Private Fields

        private string inspectorNotes;

        #endregion

        #region Public Properties
        public string InspectorNotes
        {
            get => inspectorNotes;

            set => SetProperty(ref inspectorNotes, value);
        }

        #endregion
    }
}

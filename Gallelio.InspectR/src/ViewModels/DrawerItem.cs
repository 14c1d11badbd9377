/*
 * Describes one entry in a navigation drawer: title, icon, selection and default flags, a width
 * flag and the drawer page it leads to. Taps arrive from outside through OnTapped and go on to
 * listeners of the Tapped event.
 */
using System;
using Gallelio.InspectR.Utility.UI.Pages;

namespace Gallelio.InspectR.ViewModels
{
    public class DrawerItem : ViewModelBase
    {
        #region Private Fields

        private string title;
        private string icon;
        private bool isSelected;
        private bool isDefault;
        private bool isFullWidth;

        private DrawerPage page;

        #endregion

        public event EventHandler Tapped;

        #region Public Properties
        public string Title
        {
            get => title;

            set => SetProperty(ref title, value);
        }

        public string Icon
        {
            get => icon;

            set => SetProperty(ref icon, value);
        }

        public bool IsSelected
        {
            get => isSelected;

            set => SetProperty(ref isSelected, value);
        }

        public bool IsDefault
        {
            get => isDefault;

            set => SetProperty(ref isDefault, value);
        }

        public bool IsFullWidth
        {
            get => isFullWidth;

            set => SetProperty(ref isFullWidth, value);
        }

        public DrawerPage Page
        {
            get => page;

            set => SetProperty(ref page, value);
        }

        #endregion

        /// <summary>
        /// Raises Tapped with the given sender rather than this item, and with empty event args;
        /// nothing happens when no handler is attached.
        /// </summary>
        public void OnTapped(object sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }
}

/*
 * Abstract content page that exposes, as bindable properties, a drawer item count and a flag
 * saying whether that count applies.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Pages
{
    public abstract class DrawerPage : ContentPage
    {
        #region Bindable Properties

        /// <summary>
        /// OneWayToSource by default: values set on the page are pushed to the bound source, such
        /// as a view model, and changes in the source are not read back.
        /// </summary>
        public static readonly BindableProperty DrawerItemCountProperty =
            BindableProperty.Create(nameof(DrawerItemCount), typeof(int), typeof(DrawerPage),
                defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty HasDrawerItemCountProperty =
            BindableProperty.Create(nameof(HasDrawerItemCount), typeof(bool), typeof(DrawerPage),
                defaultBindingMode: BindingMode.OneWayToSource);

        #endregion

        #region Property Definitions

        public int DrawerItemCount
        {
            get => (int)GetValue(DrawerItemCountProperty);
            set => SetValue(DrawerItemCountProperty, value);
        }

        public bool HasDrawerItemCount
        {
            get => (bool)GetValue(HasDrawerItemCountProperty);
            set => SetValue(HasDrawerItemCountProperty, value);
        }

        #endregion
    }
}

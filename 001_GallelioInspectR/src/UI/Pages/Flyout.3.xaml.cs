using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Gallelio.InspectR.ViewModels;
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Pages
{
    public partial class Flyout
    {
        /// <summary>
        /// defaultValueCreator runs per instance, so each Flyout gets its own empty collection; a
        /// plain defaultValue would share one list across every page using this property.
        /// </summary>
        public static readonly BindableProperty PrimaryItemsProperty = BindableProperty.Create(
            nameof(PrimaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout),
            defaultValueCreator: bindable => new ObservableCollection<DrawerItem>());

        public static readonly BindableProperty SecondaryItemsProperty = BindableProperty.Create(
            nameof(SecondaryItems), typeof(ICollection<DrawerItem>), typeof(Flyout),
            defaultValueCreator: bindable => new ObservableCollection<DrawerItem>());

        /// <summary>
        /// The default comes from CreateDailyQueueItemsDefaultValue rather than an inline lambda
        /// like the other two lists.
        /// </summary>
        public static readonly BindableProperty DailyQueueItemsProperty = BindableProperty.Create(
            nameof(DailyQueueItems), typeof(ICollection<DrawerItem>), typeof(Flyout),
            defaultValueCreator: CreateDailyQueueItemsDefaultValue);

        /// <summary>
        /// No default, so the command is null until bound.
        /// </summary>
        public static readonly BindableProperty DrawerItemCommandProperty =
            BindableProperty.Create(nameof(DrawerItemCommand), typeof(ICommand), typeof(Flyout));
    }
}

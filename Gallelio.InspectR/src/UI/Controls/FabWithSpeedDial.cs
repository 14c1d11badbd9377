/*
 * A Grid with two overlapping children: a StackLayout of action buttons and a circular floating
 * button, both anchored bottom-end. The floating button's image and colours bind to this control's
 * Fab properties. Clicking it flips IsOpen, whose change handler is the only thing that shows or
 * hides the stack. Actions is an observable list, and each SpeedDialAction added to it gets its
 * own MaterialButton appended to the stack. That button is bound to the action's text and icon and
 * to the shared Action colours. Clicking it closes the dial and then raises the action's Tapped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Controls
{
    /// <summary>
    /// A floating action button in the bottom right corner; tapping it shows or hides its
    /// SpeedDialActions above it, and choosing one hides them again. Only the buttons take touches,
    /// so the control can cover the whole page.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class FabWithSpeedDial : Grid
    {
        public static readonly BindableProperty FabImageSourceProperty = BindableProperty.Create(
            nameof(FabImageSource), typeof(ImageSource), typeof(FabWithSpeedDial));

        public static readonly BindableProperty FabBackgroundColorProperty = BindableProperty.Create(
            nameof(FabBackgroundColor), typeof(Color), typeof(FabWithSpeedDial), Color.Default);

        public static readonly BindableProperty FabRippleColorProperty = BindableProperty.Create(
            nameof(FabRippleColor), typeof(Color), typeof(FabWithSpeedDial), Color.White);

        public static readonly BindableProperty ActionBackgroundColorProperty = BindableProperty.Create(
            nameof(ActionBackgroundColor), typeof(Color), typeof(FabWithSpeedDial), Color.Default);

        public static readonly BindableProperty ActionRippleColorProperty = BindableProperty.Create(
            nameof(ActionRippleColor), typeof(Color), typeof(FabWithSpeedDial), Color.White);

        public static readonly BindableProperty ActionTextColorProperty = BindableProperty.Create(
            nameof(ActionTextColor), typeof(Color), typeof(FabWithSpeedDial), Color.Default);

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(FabWithSpeedDial), false,
            propertyChanged: (bindable, oldValue, newValue) => ((FabWithSpeedDial)bindable).actionsStack.IsVisible = (bool)newValue);

        private readonly StackLayout actionsStack;

        public FabWithSpeedDial()
        {
            // The grid itself ignores touches, so taps outside the buttons reach the page beneath.
            // With cascading off, the child buttons still take their own taps.
            InputTransparent = true;
            CascadeInputTransparent = false;

            actionsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(16, 16, 16, 88),
                IsVisible = false
            };

            var fab = new MaterialButton
            {
                AutomationId = "SpeedDialButton",
                IsCircular = true,
                WidthRequest = 56,
                HeightRequest = 56,
                CornerRadius = 28,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(16)
            };
            fab.SetBinding(Button.ImageSourceProperty, new Binding(nameof(FabImageSource), source: this));
            fab.SetBinding(BackgroundColorProperty, new Binding(nameof(FabBackgroundColor), source: this));
            fab.SetBinding(MaterialButton.RippleColorProperty, new Binding(nameof(FabRippleColor), source: this));
            fab.Clicked += (sender, e) => IsOpen = !IsOpen;

            Children.Add(actionsStack);
            // Added after the stack, so the floating button is drawn above it where the two
            // overlap.
            Children.Add(fab);

            var actions = new ObservableCollection<SpeedDialAction>();
            // The handler is attached before Actions is exposed, so actions added from XAML are
            // never missed.
            actions.CollectionChanged += OnActionsChanged;
            Actions = actions;
        }

        /// <summary>
        /// Read-only, so XAML adds its content items to this list rather than replacing it.
        /// </summary>
        public IList<SpeedDialAction> Actions { get; }

        public ImageSource FabImageSource
        {
            get => (ImageSource)GetValue(FabImageSourceProperty);
            set => SetValue(FabImageSourceProperty, value);
        }

        public Color FabBackgroundColor
        {
            get => (Color)GetValue(FabBackgroundColorProperty);
            set => SetValue(FabBackgroundColorProperty, value);
        }

        public Color FabRippleColor
        {
            get => (Color)GetValue(FabRippleColorProperty);
            set => SetValue(FabRippleColorProperty, value);
        }

        public Color ActionBackgroundColor
        {
            get => (Color)GetValue(ActionBackgroundColorProperty);
            set => SetValue(ActionBackgroundColorProperty, value);
        }

        public Color ActionRippleColor
        {
            get => (Color)GetValue(ActionRippleColorProperty);
            set => SetValue(ActionRippleColorProperty, value);
        }

        public Color ActionTextColor
        {
            get => (Color)GetValue(ActionTextColorProperty);
            set => SetValue(ActionTextColorProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Actions are only ever added (from XAML), each becoming a button in the list.
        /// </summary>
        private void OnActionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for a reset, and the empty array makes that a no-op.
            foreach (SpeedDialAction action in e.NewItems ?? new SpeedDialAction[0])
            {
                var button = new MaterialButton { HorizontalOptions = LayoutOptions.End };
                button.SetBinding(Button.TextProperty, new Binding(nameof(SpeedDialAction.Text), source: action));
                button.SetBinding(Button.ImageSourceProperty, new Binding(nameof(SpeedDialAction.IconImageSource), source: action));
                // These colours are bound to the control, so changing ActionBackgroundColor,
                // ActionTextColor or ActionRippleColor restyles every action button at once.
                button.SetBinding(BackgroundColorProperty, new Binding(nameof(ActionBackgroundColor), source: this));
                button.SetBinding(Button.TextColorProperty, new Binding(nameof(ActionTextColor), source: this));
                button.SetBinding(MaterialButton.RippleColorProperty, new Binding(nameof(ActionRippleColor), source: this));
                button.Clicked += (s, args) =>
                {
                    // The dial is already closed when the action's Tapped handlers run.
                    IsOpen = false;
                    action.SendTapped();
                };

                // Buttons are appended in the order actions are added, so the first action is at
                // the top of the list.
                actionsStack.Children.Add(button);
            }
        }
    }
}

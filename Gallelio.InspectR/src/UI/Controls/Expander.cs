/*
 * A vertical StackLayout with no spacing that holds at most two children: the Header at index 0
 * and the Content at index 1. Setting either property swaps the old view for the new one in
 * Children. The header view carries a shared tap recognizer that flips IsExpanded. Each change to
 * IsExpanded, and each time a view is placed, copies IsExpanded into the content's IsVisible, so
 * the content shows only while expanded.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.UI.Controls
{
    /// <summary>
    /// A Header that, when tapped, shows or hides the Content below it.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header),
            typeof(View),
            typeof(Expander),
            null,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Replace((View)oldValue, (View)newValue, 0));

        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            nameof(Content),
            typeof(View),
            typeof(Expander),
            null,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Replace((View)oldValue, (View)newValue, 1));

        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
            nameof(IsExpanded),
            typeof(bool),
            typeof(Expander),
            false,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).UpdateContentVisibility());

        private readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            // The one recognizer moves from header to header, so only the current header toggles
            // this expander.
            headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Measures the expander again, for when the content's size changed while it stayed
        /// expanded.
        /// </summary>
        public void ForceUpdateSize()
        {
            InvalidateLayout();
        }

        /// <summary>
        /// Index 0 is the header, 1 the content. For example, with content set first and no header,
        /// content goes in at 0; a later header inserted at 0 pushes it to 1.
        /// </summary>
        private void Replace(View oldView, View newView, int index)
        {
            if (oldView != null)
                Children.Remove(oldView);

            // Without this step, a removed header would keep toggling this expander.
            if (oldView != null && index == 0)
                oldView.GestureRecognizers.Remove(headerTap);

            if (newView == null)
                return;

            // The header always comes first, whichever of the two is set first.
            Children.Insert(index == 1 && Header == null ? 0 : index, newView);

            if (index == 0)
                newView.GestureRecognizers.Add(headerTap);

            // A newly set content starts hidden or shown to match the current IsExpanded rather
            // than keeping its own IsVisible.
            UpdateContentVisibility();
        }

        private void UpdateContentVisibility()
        {
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }
}

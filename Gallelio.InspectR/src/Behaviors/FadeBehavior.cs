using Xamarin.Forms;

namespace Gallelio.InspectR.Behaviors
{
    /// <summary>
    /// Attached IsShown fades the element in (true) or out (false). It starts as true, matching an
    /// element's full opacity, so binding false at start fades the element out.
    /// </summary>
    public static class FadeBehavior
    {
        private const uint FadeDuration = 250;

        public static readonly BindableProperty IsShownProperty = BindableProperty.CreateAttached(
            "IsShown",
            typeof(bool),
            typeof(FadeBehavior),
            true,
            propertyChanged: OnIsShownChanged);

        public static bool GetIsShown(BindableObject target) => (bool)target.GetValue(IsShownProperty);

        public static void SetIsShown(BindableObject target, bool value) => target.SetValue(IsShownProperty, value);

        private static void OnIsShownChanged(BindableObject target, object oldValue, object newValue)
        {
            if (!(target is VisualElement element))
                return;

            element.FadeTo((bool)newValue ? 1 : 0, FadeDuration, Easing.CubicOut);
        }
    }
}

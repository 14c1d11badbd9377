/*
 * Picks one of three bindable colors to match the app's requested light or dark theme, and falls
 * back to another set color when the matching one is unset. Value is worked out on every read
 * rather than stored. A change to any of the three colors, or to the app theme, raises a
 * property-changed notification for Value so that bindings read it again.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    public class ThemeColor : BindableObject
    {

        /// <summary>
        /// Requires Application.Current to exist at construction, because the theme event is hooked
        /// here.
        /// </summary>
        public ThemeColor()
        {
            // Let the stored value be refreshed automatically
            Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
        }

        public Color Default
        {
            get => (Color)GetValue(DefaultProperty);
            set => SetValue(DefaultProperty, value);
        }

        public Color Light
        {
            get => (Color)GetValue(LightProperty);
            set => SetValue(LightProperty, value);
        }

        public Color Dark
        {
            get => (Color)GetValue(DarkProperty);
            set => SetValue(DarkProperty, value);
        }

        // Themeing is reactive, so no need to cache the value, as it will be calculated on every request
        public Color Value
        {
            get
            {
                // This can be done more elegantly, but using this explicit checks makes the requirement more obvious

                var isDefaultSet = IsSet(DefaultProperty);
                var isLightSet = IsSet(LightProperty);
                var isDarkSet = IsSet(DarkProperty);

                // With nothing set there is no color to fall back to, so reading Value fails.
                if (!isDefaultSet && !isLightSet && !isDarkSet)
                {
                    throw new System.InvalidOperationException("At least one color property must be set for ThemeColor");
                }

                // For each theme the order is the matching color, then Default, then the opposite
                // color. For example, under Dark with only Light set, Value returns Light.
                switch (Application.Current.RequestedTheme)
                {
                    case OSAppTheme.Light:
                        if (isLightSet)
                        {
                            return Light;
                        }

                        return isDefaultSet ? Default : Dark;
                    case OSAppTheme.Dark:
                        if (isDarkSet)
                        {
                            return Dark;
                        }

                        return isDefaultSet ? Default : Light;
                    // Unspecified prefers Default, then Light, then Dark.
                    default: // Unspecified
                        if (isDefaultSet)
                        {
                            return Default;
                        }

                        return isLightSet ? Light : Dark;
                }
            }
        }

        void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            // The theme affects the resolved color, so force the Value to be refreshed

            OnPropertyChanged(nameof(Value));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Raising Value's notification re-enters this override with "Value", which matches
            // none of the three names, so the recursion stops after one level.
            if (propertyName == DefaultProperty.PropertyName ||
                propertyName == LightProperty.PropertyName ||
                propertyName == DarkProperty.PropertyName)
                OnPropertyChanged(nameof(Value));
        }

        public static readonly BindableProperty DefaultProperty =
            BindableProperty.Create(nameof(Default), typeof(Color), typeof(ThemeColor), null);

        public static readonly BindableProperty LightProperty =
            BindableProperty.Create(nameof(Light), typeof(Color), typeof(ThemeColor), null);

        public static readonly BindableProperty DarkProperty =
            BindableProperty.Create(nameof(Dark), typeof(Color), typeof(ThemeColor), null);
    }
}

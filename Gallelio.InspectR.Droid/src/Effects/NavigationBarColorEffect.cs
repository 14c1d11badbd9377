/*
 * Platform effect that sets the window's navigation bar color from its routing effect and restores
 * the previous appearance when removed. On attach it subscribes to the routing effect's
 * PropertyChanged and captures the activity window and its current navigation bar color. On API 26
 * and later it also records whether the bar used dark icons, then applies the current color. Later
 * changes to the NavBar color property reapply it. Detach unsubscribes and puts the saved color
 * and icon style back. Each step is wrapped so exceptions are reported asynchronously instead of
 * thrown.
 */
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using XamarinPlatform = Xamarin.Forms.Platform.Android.Platform;
using GallelioEffects = Gallelio.InspectR.Effects;
using GallelioUtility = Gallelio.InspectR.Utility;
using System.ComponentModel;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using Android.Util;

[assembly: ExportEffect(typeof(Gallelio.InspectR.Droid.Effects.NavigationBarColorEffect), "NavigationBarColorEffect")]

namespace Gallelio.InspectR.Droid.Effects
{
    public class NavigationBarColorEffect : PlatformEffect
    {
        private GallelioEffects.NavigationBarColorEffect routingEffect;
        private Android.Graphics.Color originalColor;
        private Android.Views.Window window;
        private bool wasLightNavBar;

        protected override void OnAttached()
        {
            try
            {
                routingEffect = Element.Effects.OfType<GallelioEffects.NavigationBarColorEffect>().FirstOrDefault();
                if (routingEffect == null)
                {
                    GallelioUtility.Log.Warning($"Warning: RoutingEffect instance not found for {nameof(NavigationBarColorEffect)} on {Element.GetType().Name} element");
                    return;
                }


                routingEffect.PropertyChanged += RoutingEffectPropertyChanged;

                // Only an Activity context yields a window. Otherwise window stays null,
                // UpdateNavigationBarColor returns early and detach restores nothing.
                window = (Container?.Context as Android.App.Activity)?.Window;
                // The color is saved before UpdateNavigationBarColor overwrites it.
                originalColor = new Android.Graphics.Color(window?.NavigationBarColor ?? 0);

                // Light navigation bar appearance is only read and written from API 26 (O) on,
                // matching the check in UpdateNavigationBarColor.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && window is not null)
                {
                    var navBarInsetsController = ViewCompat.GetWindowInsetsController(window.DecorView);
                    wasLightNavBar = navBarInsetsController.AppearanceLightNavigationBars;
                }

                UpdateNavigationBarColor();

            }
            catch (Exception ex) 
            {
                GallelioUtility.AsyncHelper.SafeAsyncVoid(() => GallelioUtility.ErrorUtility.ReportErrorAsync(ex));
            }
        }

        protected override void OnDetached()
        {
            try
            {
                if (routingEffect != null)
                {
                    routingEffect.PropertyChanged -= RoutingEffectPropertyChanged;
                }

                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && window is not null)
                {
                    var navBarInsetsController = ViewCompat.GetWindowInsetsController(window.DecorView);
                    navBarInsetsController.AppearanceLightNavigationBars = wasLightNavBar;
                }
                window?.SetNavigationBarColor(originalColor);
                window = null;
                routingEffect = null;
            }
            catch (Exception ex)
            {
                GallelioUtility.AsyncHelper.SafeAsyncVoid(() => GallelioUtility.ErrorUtility.ReportErrorAsync(ex));
            }

        }

        private void RoutingEffectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the NavBar color property triggers a reapply; other property changes are
            // ignored.
            if (e.PropertyName == GallelioEffects.NavBar.ColorProperty.PropertyName)
            {
                UpdateNavigationBarColor();
            }

        }

        private void UpdateNavigationBarColor()
        {
            try
            {
                if (window is null)
                {
                    return;
                }

                var androidColor = routingEffect.Color.ToAndroid();
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // Relative luminance runs from 0 for black to 1 for white. Above 0.5 the bar
                    // counts as light and gets dark icons: white (1.0) gives dark icons, while a
                    // navy near 0.03 keeps light icons.
                    var luminance = ColorUtils.CalculateLuminance(androidColor.ToArgb());
                    var useDarkIcons = luminance > 0.5;

                    var navBarInsetsController = ViewCompat.GetWindowInsetsController(window.DecorView);
                    navBarInsetsController.AppearanceLightNavigationBars = useDarkIcons;
                }


                window.SetNavigationBarColor(androidColor);
            }
            catch (Exception ex) 
            {
                GallelioUtility.AsyncHelper.SafeAsyncVoid(() => GallelioUtility.ErrorUtility.ReportErrorAsync(ex));
            }

        }

    }

}

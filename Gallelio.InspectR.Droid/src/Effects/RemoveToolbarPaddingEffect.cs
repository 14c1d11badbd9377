/*
 * Platform effect that removes the start and end content insets from the toolbar of the
 * NavigationPage holding the page it is attached to. It reaches the toolbar by reflection through
 * the private _toolbar field of NavigationPageRenderer. It saves the two original insets and sets
 * both to zero; OnDetached writes the saved values back. Any missing link in that chain (not a
 * Page, no NavigationPage parent, another renderer type, or no toolbar) logs a warning and leaves
 * the toolbar untouched.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinPlatform = Xamarin.Forms.Platform.Android.Platform;
using Debug = System.Diagnostics.Debug;
using GallelioUtility = Gallelio.InspectR.Utility;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: ExportEffect(typeof(Gallelio.InspectR.Droid.Effects.RemoveToolbarPaddingEffect), "RemoveToolbarPaddingEffect")]

namespace Gallelio.InspectR.Droid.Effects
{
    public class RemoveToolbarPaddingEffect : PlatformEffect
    {
        private const string LogTag = nameof(RemoveToolbarPaddingEffect);

        /// <summary>
        /// Looked up once for the type. It is null if the renderer has no such private instance
        /// field, and the null-conditional read in OnAttached turns that into the warning path.
        /// </summary>
        private static readonly FieldInfo NavigationPageRendererToolbarField =
         typeof(NavigationPageRenderer).GetField("_toolbar", BindingFlags.NonPublic | BindingFlags.Instance);

        private Toolbar toolbar;
        private int originalContentInsetStart;
        private int originalContentInsetEnd;

        protected override void OnAttached()
        {
            if ((Element is not Page page))
            {
                GallelioUtility.Log.Warning($"{nameof(RemoveToolbarPaddingEffect)} can only be used on a Page inside a NavigationPage");
                return;
            }

            if (page.Parent is not NavigationPage navigationPage)
            {
                GallelioUtility.Log.Warning($"{nameof(RemoveToolbarPaddingEffect)} can only be used on a Page inside a NavigationPage");
                return;
            }

            // Only the AppCompat NavigationPageRenderer is handled, since the reflected field
            // belongs to that type.
            if (XamarinPlatform.GetRenderer(navigationPage) is not NavigationPageRenderer navigationPageRenderer)
            {
                GallelioUtility.Log.Warning($"Warning in {nameof(RemoveToolbarPaddingEffect)}: NavigationPage's renderer was not a NavigationPageRenderer");
                return;
            }
            if (NavigationPageRendererToolbarField?.GetValue(navigationPageRenderer) is not Toolbar navigationPageToolbar)
            {
                
                GallelioUtility.Log.Warning($"Warning in {nameof(RemoveToolbarPaddingEffect)}: Could not get Toolbar instance of NavigationPageRenderer");
                return;
            }            
            
            toolbar = navigationPageToolbar;
            originalContentInsetStart = navigationPageToolbar.ContentInsetStart;
            originalContentInsetEnd = navigationPageToolbar.ContentInsetEnd;
            navigationPageToolbar.SetContentInsetsAbsolute(0, 0);
        }

        protected override void OnDetached()
        {
            // Null when OnAttached returned early, so there is nothing to restore.
            if (toolbar is null)
            {
                return;
            }
            toolbar.SetContentInsetsAbsolute(originalContentInsetStart, originalContentInsetEnd);
            toolbar = null;
        }
    }

}

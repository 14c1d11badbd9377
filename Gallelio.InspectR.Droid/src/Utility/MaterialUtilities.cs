/*
 * Builds the color state lists that the Material border renderers pass to their text input layouts
 * as box stroke colors.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

namespace Gallelio.InspectR.Droid.Utility
{
    internal static class MaterialUtilities
    {
        public static readonly int[][] EntryUnderlineStates = new[]
        {
            new[] { Android.Resource.Attribute.StateFocused },
            new[] { -Android.Resource.Attribute.StateFocused },
            new[] { Android.Resource.Attribute.StateEnabled },
            new[] { -Android.Resource.Attribute.StateEnabled },
            new int[] { }
        };

        public static ColorStateList CreateEntryUnderlineColors(Color focusedColor, Color unfocusedColor)
        {
            // These colors line up index by index with EntryUnderlineStates. Android picks the
            // first row whose states all match, so a focused view gets focusedColor before any
            // later row is checked. The empty last row matches any state.
            var colors = new[]
            {
                (int)focusedColor,
                (int)unfocusedColor,
                (int)focusedColor,
                (int)focusedColor,
                (int)unfocusedColor
            };

            return new ColorStateList(EntryUnderlineStates, colors);
        }
    }
}

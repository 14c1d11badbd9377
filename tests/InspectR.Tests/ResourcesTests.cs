using System;
using System.Globalization;
using System.IO;
using AndroidHost;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Utility;
using Xamarin.Forms;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>App.xaml and the theme dictionaries it merges, loaded by the app's own start on the stand-in phone.</summary>
    [Collection("App")]
    public class ResourcesTests
    {
        [Fact]
        public void AppResourcesHoldEveryThemeKeyAndTheirConvertersWork()
        {
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            using Phone phone = Phone.Start();
            ResourceDictionary resources = Application.Current.Resources;

            foreach (string key in new[] { "ThemePrimary", "ThemeAccent", "ThemeError", "ThemeSuccess" })
                Assert.True(resources.TryGetValue(key, out object color) && color is Color, key);
            foreach (string key in new[] { "ThemeTextPrimary", "ThemeTextSecondary", "ThemeDependentAccent", "ThemeBackgroundPrimary",
                "ThemeNavigationBarTextPrimary", "ThemeNavigationBarTextSecondary", "ThemeNavigationBarButtonRipple" })
                Assert.True(resources.TryGetValue(key, out object themeColor) && themeColor is ThemeColor, key);
            foreach (string key in new[] { "ThemeNavigationBarHeight", "BackButtonEquivalentMarginWithContextMenu" })
                Assert.True(resources.TryGetValue(key, out object size) && size is double, key);

            // The stand-in phone runs the light theme, so the ThemeColors resolve to LightTheme.xaml's colours.
            resources.TryGetValue("ThemeTextPrimary", out object textPrimary);
            resources.TryGetValue("LightTextPrimary", out object lightTextPrimary);
            Assert.Equal(lightTextPrimary, ((ThemeColor)textPrimary).Value);

            // A ComparisonValue typed in XAML is text; PhotoButton's and OrderListCell's photo counts rest on it comparing as a number.
            var hasPhotos = new ComparisonConverter { ComparisonMode = ComparisonMode.GreaterThan, ComparisonValue = "0" };
            Assert.Equal(true, hasPhotos.Convert(2, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, hasPhotos.Convert(0, typeof(bool), null, CultureInfo.InvariantCulture));
            resources.TryGetValue("AndConverter", out object and);
            Assert.Equal(false, ((IMultiValueConverter)and).Convert(new object[] { true, false }, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}

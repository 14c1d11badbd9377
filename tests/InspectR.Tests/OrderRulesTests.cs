/*
 * Checks two rules behind the order screens: DayOf moves a time to the start of its own day, and a
 * ComparisonConverter whose ComparisonValue is text compares a photo count as a number.
 */
using System;
using System.Globalization;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Extensions;
using Xunit;

namespace InspectR.Tests
{
    public class OrderRulesTests
    {
        [Fact]
        public void DayOfKeepsTheOffsetAndDropsTheTime()
        {
            var afternoon = new DateTimeOffset(2026, 3, 5, 14, 30, 0, TimeSpan.FromHours(2));

            // Assert.Equal compares DateTimeOffset values by instant, so 14:30 at +02:00 must give
            // midnight at +02:00.
            Assert.Equal(new DateTimeOffset(2026, 3, 5, 0, 0, 0, TimeSpan.FromHours(2)), afternoon.DayOf());
        }

        [Fact]
        public void APhotoCountComparesAsANumberWithTheTextTypedInXaml()
        {
            // PhotoButton's and OrderListCell's photo counts rest on a ComparisonValue typed in XAML as text.
            var hasPhotos = new ComparisonConverter { ComparisonMode = ComparisonMode.GreaterThan, ComparisonValue = "0" };

            Assert.Equal(true, hasPhotos.Convert(2, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, hasPhotos.Convert(0, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}

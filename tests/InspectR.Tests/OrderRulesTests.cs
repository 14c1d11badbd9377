using System;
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

            Assert.Equal(new DateTimeOffset(2026, 3, 5, 0, 0, 0, TimeSpan.FromHours(2)), afternoon.DayOf());
        }
    }
}

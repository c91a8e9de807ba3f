/*
 * Checks that aligning one UTC instant, via Unix milliseconds, rounds it down to each period's
 * start, converting back to DateTime for comparison.
 */
using System;
using Charting;
using Resources;
using Xunit;

namespace App.Tests
{
    public class TimeFramesTests
    {
        [Fact]
        public void BarsStartOnTheirPeriodsBoundary()
        {
            // One Wednesday 13:52 UTC instant feeds every assertion, so only the period argument
            // changes.
            long wednesday = TimeFrames.ToUnixMs(new DateTime(2024, 5, 15, 13, 52, 0, DateTimeKind.Utc));
            Assert.Equal(new DateTime(2024, 5, 15, 13, 45, 0, DateTimeKind.Utc), TimeFrames.FromUnixMs(TimeFrames.AlignToPeriod(wednesday, StringTable.FV())));
            Assert.Equal(new DateTime(2024, 5, 15, 12, 0, 0, DateTimeKind.Utc), TimeFrames.FromUnixMs(TimeFrames.AlignToPeriod(wednesday, StringTable.Fy())));
            // The expected May 13 is the Monday of that week.
            Assert.Equal(new DateTime(2024, 5, 13, 0, 0, 0, DateTimeKind.Utc), TimeFrames.FromUnixMs(TimeFrames.AlignToPeriod(wednesday, StringTable.fB())));
            Assert.Equal(new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc), TimeFrames.FromUnixMs(TimeFrames.AlignToPeriod(wednesday, StringTable.fb())));
        }
    }
}

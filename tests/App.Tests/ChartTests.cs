/*
 * Checks indicator maths on tiny hand-made series, the rescaling of server bars into larger
 * frames, and how ticks build bars. Doubles are compared through an absolute-tolerance comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Charting;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// The candles are flat, with O = H = L = C, and one minute apart.
        /// </summary>
        static List<Candle> Closes(params double[] closes)
        {
            return closes.Select((c, i) => new Candle { Ts = i * 60000L, O = c, H = c, L = c, C = c, V = 1 }).ToList();
        }

        /// <summary>
        /// Gives UTC midnight of the given day in 2024, in Unix ms.
        /// </summary>
        static long Day(int month, int day)
        {
            return TimeFrames.ToUnixMs(new DateTime(2024, month, day, 0, 0, 0, DateTimeKind.Utc));
        }

        [Fact]
        public void MovingAverageIsSimpleByDefaultAndSeedsTheEmaWithTheSimpleMean()
        {
            var candles = Closes(1, 2, 3, 5, 9);
            var sma = IndicatorCatalog.Calculate(candles, new GostergeAyar { Tur = "ma", Periyot = 3 })[0];
            Assert.True(double.IsNaN(sma[1]));
            // Windows of three: (1+2+3)/3 = 2, (2+3+5)/3 = 10/3, (3+5+9)/3 = 17/3. The first two
            // slots stay NaN.
            Assert.Equal(new[] { 2, 10 / 3.0, 17 / 3.0 }, sma.Skip(2), new Tolerance());

            var ema = IndicatorCatalog.Calculate(candles, new GostergeAyar { Tur = "ma", Periyot = 3, Yontem = "ema" })[0];
            // The EMA starts at the simple mean 2, with weight 2/(3+1) = 0.5: 2 + 0.5·(5−2) = 3.5,
            // then 3.5 + 0.5·(9−3.5) = 6.25.
            Assert.Equal(new[] { 2, 3.5, 6.25 }, ema.Skip(2), new Tolerance());

            var custom = new GostergeAyar { Tur = StringTable.GetString920() };
            Assert.True(IndicatorCatalog.IsCustom(custom));
            // A custom kind yields no lines here.
            Assert.Empty(IndicatorCatalog.Calculate(candles, custom));
        }

        [Fact]
        public void RsiAveragesGainsAndLossesTheWilderWayAndPinsAtHundredWithoutLosses()
        {
            var rsi = IndicatorCatalog.Calculate(Closes(1, 3, 2, 4), new GostergeAyar { Tur = "rsi", Periyot = 2 })[0];
            Assert.True(double.IsNaN(rsi[1]));
            // Gains 2, 0, 2 and losses 0, 1, 0: first averages 1 and 0.5, then 1.5 and 0.25.
            Assert.Equal(new[] { 100 - 100 / 3.0, 100 - 100 / 7.0 }, rsi.Skip(2), new Tolerance());

            // The closes 1, 2, 3 have no losses, so the value is 100.
            Assert.Equal(100, IndicatorCatalog.Calculate(Closes(1, 2, 3), new GostergeAyar { Tur = "rsi", Periyot = 2 })[0][2]);
        }

        [Fact]
        public void BollingerBandsSitDeviationsAroundTheSimpleMean()
        {
            var lines = IndicatorCatalog.Calculate(Closes(1, 3, 8), new GostergeAyar { Tur = "bb", Periyot = 2, Sapma = 2 });
            Assert.Equal(IndicatorCatalog.FindInfo("bb").LineNames.Length, lines.Count);
            // Windows (1, 3) and (3, 8): means 2 and 5.5, population deviations 1 and 2.5.
            Assert.Equal(new[] { 2, 5.5 }, lines[0].Skip(1), new Tolerance());
            // Upper band = mean + 2·deviation: 2+2 = 4 and 5.5+5 = 10.5. Lower band = mean −
            // 2·deviation: 0 and 0.5.
            Assert.Equal(new[] { 4, 10.5 }, lines[1].Skip(1), new Tolerance());
            Assert.Equal(new[] { 0, 0.5 }, lines[2].Skip(1), new Tolerance());
        }

        [Fact]
        public void FiveMinuteServerBarsPassToM5AndMergeIntoM10WithThePriceOffsetRemoved()
        {
            // 10:00 UTC on 7 May 2024.
            long ten = Day(5, 7) + 10 * 3600000L;
            var bars = new List<Candle>
            {
                new Candle { Ts = ten, O = 10, H = 12, L = 9, C = 11, V = 5 },
                new Candle { Ts = ten + 300000, O = 11, H = 15, L = 10, C = 14, V = 2 },
                new Candle { Ts = ten + 600000, O = 14, H = 14, L = 8, C = 9, V = 3 },
            };
            // With offset 0, each bar passes through with its timestamp unchanged.
            Assert.Equal(bars.Select(b => b.Ts), CandleSeries.RescaleBars(bars, 0, StringTable.FT()).Select(b => b.Ts));

            var merged = CandleSeries.RescaleBars(bars, 1, StringTable.FU());
            Assert.Equal(new[] { ten, ten + 600000 }, merged.Select(b => b.Ts));
            // The first bucket merges the first two bars and subtracts 1 from every price. Open is
            // 10−1, High is max(12,15)−1, Low is min(9,10)−1, Close is 14−1.
            Assert.Equal(new[] { 9.0, 14, 8, 13 }, new[] { merged[0].O, merged[0].H, merged[0].L, merged[0].C });
            // The volumes add up: 5+2.
            Assert.Equal(7, merged[0].V);
        }

        [Fact]
        public void TicksUpdateTheOpenBarStartANewOneAndOlderTicksAreDropped()
        {
            var bars = new List<Candle>();
            // In this frame bars start on Monday. Ticks on 7, 8 and 9 May go into the bar of 6
            // May, and the tick on 14 May opens the bar of 13 May.
            string week = StringTable.fB();
            // TryAddBar returns true only when a tick opens a new bar.
            Assert.True(CandleSeries.TryAddBar(bars, week, 10, Day(5, 7)));
            Assert.False(CandleSeries.TryAddBar(bars, week, 12, Day(5, 8)));
            Assert.False(CandleSeries.TryAddBar(bars, week, 9, Day(5, 9)));
            Assert.True(CandleSeries.TryAddBar(bars, week, 11, Day(5, 14)));
            // 10 May is older than the open bar of 13 May.
            Assert.False(CandleSeries.TryAddBar(bars, week, 50, Day(5, 10)));
            Assert.False(CandleSeries.TryAddBar(bars, week, 0, Day(5, 15)));

            Assert.Equal(new[] { Day(5, 6), Day(5, 13) }, bars.Select(b => b.Ts));
            // The first bar keeps its first price as open, 12 as high, and 9 as both low and
            // close; three ticks give V = 3.
            Assert.Equal(new[] { 10.0, 12, 9, 9 }, new[] { bars[0].O, bars[0].H, bars[0].L, bars[0].C });
            Assert.Equal(3, bars[0].V);
            Assert.Equal(11, bars[1].H);
        }

        /// <summary>
        /// The check is absolute at 1e-9. Every hash is 0, so only Equals decides.
        /// </summary>
        class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-9; }
            public int GetHashCode(double value) { return 0; }
        }
    }
}

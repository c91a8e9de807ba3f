/*
 * Tests for the trading terminal's core logic and look, driven without a server: translation
 * lookup order, profit and currency conversion in an InstrumentSet, tick chart drawing, scheduled
 * price windows, saved chart templates and profiles, account snapshots and the dark, light and
 * automatic themes. Several tests change process-wide state (the current language, the settings
 * folder environment variable, the active theme, a registry value), so each restores what it
 * changed in a finally block and the class is kept out of parallel runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Resources;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Xunit;

namespace App.Tests
{
    // These tests switch process-wide state (the theme, the settings folder), so they run alone.
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection { }

    /// <summary>
    /// All tests here share the non-parallel "App" collection because they switch the global
    /// language, theme and settings folder.
    /// </summary>
    [Collection("App")]
    public class AppTests
    {
        [Fact]
        public void TurkishWordingComesFirstThenTheTranslatorThenTheKeyItself()
        {
            // The language is process-wide, so it is saved here and put back in the finally block
            // for the other tests.
            string saved = Translator.CurrentLanguage;
            try
            {
                // Under this first language the asserted wording is Turkish, for keys that have
                // their own entry in Translations.
                Translator.CurrentLanguage = StringTable.GetString199();
                Assert.Equal("Para Yatır", Translations.Translate("Deposit"));
                Assert.Equal("Düzen", Translations.Translate("Edit"));
                // After switching languages, a key with no entry in either table comes back
                // unchanged ("no such text"), so the key itself is the last fallback.
                Translator.CurrentLanguage = StringTable.GetString201();
                Assert.Equal("Schließen", Translations.Translate("Close"));
                Assert.Equal("Einzahlen", Translations.Translate("Deposit"));
                Assert.Equal("no such text", Translations.Translate("no such text"));
                // Under this language "Edit" maps to itself.
                Translator.CurrentLanguage = StringTable.GetString197();
                Assert.Equal("Edit", Translations.Translate("Edit"));
            }
            finally { Translator.CurrentLanguage = saved; }
        }

        /// <summary>
        /// Builds one feed row in the shape InstrumentSet.Refresh reads. Keys stay as the feed
        /// sends them. The base and quote currencies are stored under the profit and margin mode
        /// keys, and the update time is fixed at 1000.
        /// </summary>
        static Dictionary<string, object> Quote(string code, double bid, int digits, double spread, string baseCurrency, string quoteCurrency)
        {
            return new Dictionary<string, object> { { "Kod", code }, { "Bid", bid }, { "Digits", digits }, { "Spread", spread }, { "SonGuncelleme", 1000.0 },
                { "ProfitCalcMode", baseCurrency }, { "MarginCalcMode", quoteCurrency } };
        }

        [Fact]
        public void OpenProfitIsPricedAtTheClosingSideAndConvertedToDollars()
        {
            // Three pairs give EURUSD a dollar profit directly and let EURJPY convert through
            // USDJPY.
            var set = new InstrumentSet();
            set.Refresh(new object[] { Quote("EURUSD", 1.1, 5, 20, "EUR", "USD"), Quote("USDJPY", 150, 3, 0, "USD", "JPY"), Quote("EURJPY", 165, 3, 0, "EUR", "JPY") });
            double price;
            // The profit works out as the price difference times 100000: the two numeric fields
            // are 1.0 and 100000.0.
            var buy = new Dictionary<string, object> { { StringTable.GetString386(), "EURUSD" }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString1239(), 1.09 }, { StringTable.GetString353(), 1.0 }, { StringTable.GetString708(), 100000.0 } };
            // EURUSD is quoted at 1.1 with 5 digits and a 20-point spread, so bid and ask sit half
            // a spread (0.0001) either side: 1.0999 and 1.1001. A buy closes at 1.0999, so (1.0999
            // − 1.09) × 100000 = 990.
            Assert.Equal(990.0, set.CalculateProfit(buy, out price), 6);
            Assert.Equal(1.0999, price, 9);
            buy[StringTable.GetString654()] = StringTable.GetString650();
            // A sell closes at the ask instead, giving (1.09 − 1.1001) × 100000 = −1010.
            Assert.Equal(-1010.0, set.CalculateProfit(buy, out price), 6);
            Assert.Equal(1.1001, price, 9);
            // A yen-quoted pair converts through USDJPY; a dollar-based pair through its own price.
            Assert.Equal(1 / set.Find("USDJPY").Volume, set.GetConversionFactor(set.Find("EURJPY"), 165), 12);
            // USDJPY's own price 150 gives a factor of 1/150 from yen to dollars.
            Assert.Equal(1 / 150.0, set.GetConversionFactor(set.Find("USDJPY"), 150), 12);
            // A currency with no quote in the set is priced at 0.
            Assert.Equal(0, set.GetPriceOf("CHF"));
        }

        /// <summary>The tick chart tab draws the selected instrument's ticks as its low (blue) and high (red) steps, with the time labels of its grid.</summary>
        [Fact]
        public void TickChartDrawsTheSelectedInstrumentsTicks()
        {
            // A lone Instrument outside any set is enough for the chart, once it has its settings
            // and ticks.
            var quote = new Instrument();
            quote.LoadSettings(Quote("EURUSD", 1.1, 5, 20, "EUR", "USD"));
            // Sixty ticks one second apart, cycling through seven levels from 1.1 to 1.1006, so
            // both lines have steps to draw.
            for (int i = 0; i < 60; i++) quote.RecordPosition(1.1 + (i % 7) * 0.0001, 1700000000000L + i * 1000L);
            using (var chart = new PriceChart { Size = new Size(400, 200), SelectedQuote = quote })
            using (var picture = new Bitmap(400, 200))
            {
                // Renders the control off screen so its pixels can be counted without showing a
                // window.
                chart.DrawToBitmap(picture, new Rectangle(0, 0, 400, 200));
                int blue = 0, red = 0;
                // Only the plot area is scanned, skipping the right-hand price scale and the top
                // and bottom strips where the time labels go.
                for (int x = 0; x < 350; x++)
                    for (int y = 20; y < 180; y++)
                    {
                        Color seen = picture.GetPixel(x, y);
                        // Exact ARGB matches are counted, so a change to the line colours makes
                        // this test fail.
                        if (seen.ToArgb() == Color.FromArgb(0, 102, 255).ToArgb()) blue++;
                        if (seen.ToArgb() == Color.FromArgb(240, 80, 80).ToArgb()) red++;
                    }
                // More than 100 pixels of each colour show that both the low and high steps were
                // drawn, not just a few anti-aliased dots.
                Assert.True(blue > 100 && red > 100, blue + " blue, " + red + " red");
            }
        }

        [Fact]
        public void FindStripsTradingSuffixesAndRefreshDropsWhatTheFeedNoLongerHas()
        {
            var set = new InstrumentSet();
            set.Refresh(new object[] { Quote("EURUSD", 1.1, 5, 20, "EUR", "USD"), Quote("USDJPY", 150, 3, 0, "USD", "JPY") });
            // "#" and ".5" after a code are removed before lookup, so both resolve to the very
            // same Instrument object.
            Assert.Same(set.Find("EURUSD"), set.Find("EURUSD#"));
            Assert.Same(set.Find("EURUSD"), set.Find("EURUSD.5"));
            // ".m" is not one of the removed endings, so nothing is found.
            Assert.Null(set.Find("EURUSD.m"));
            // A refresh replaces the set rather than merging: EURUSD is missing from this feed and
            // is dropped.
            set.Refresh(new object[] { Quote("USDJPY", 151, 3, 0, "USD", "JPY") });
            Assert.Null(set.Find("EURUSD"));
            Assert.Equal(new[] { "USDJPY" }, set.SortedInstruments.ConvertAll(i => i.DefaultName));
            double price;
            // GBPUSD has no quote in the set, so the profit stored on the order (12.5) is returned
            // as it is.
            var order = new Dictionary<string, object> { { StringTable.GetString386(), "GBPUSD" }, { StringTable.GetString1239(), 1.25 }, { StringTable.GetString687(), 12.5 } };
            Assert.Equal(12.5, set.CalculateProfit(order, out price));
            // With neither a quote nor a stored profit, the result is NaN, not zero.
            Assert.True(double.IsNaN(set.CalculateProfit(new Dictionary<string, object> { { StringTable.GetString386(), "GBPUSD" } }, out price)));
        }

        [Fact]
        public void ScheduledPriceMovesWithItsDailyWindowAndKeepsTheWholeStepAfterExpiry()
        {
            // One daily window from 10:00 to 12:00 with an oreFlat of 0.5.
            var daily = new Dictionary<string, object> { { "issueTime", "10:00" }, { "expiryTime", "12:00" }, { "repeat", "daily" }, { "oreFlat", 0.5 } };
            var item = new Dictionary<string, object> { { "priceByHour", new object[] { 1.0, 2.0 } }, { "ohlc", new object[] { daily } } };
            // All times are on one day, so only the hour changes between calls.
            Func<int, long> at = hour => ScheduleCalculator.ToUtcMilliseconds(2024, 0, 15, hour, 0, 0);
            // Before the window opens the value is 1.5, halfway between the two hourly prices 1.0
            // and 2.0.
            Assert.Equal(1.5, ScheduleCalculator.GetNominalValue(item, at(9)));
            // At 11:00 the window is half over, so the value has moved half the way from 1.5 to
            // 2.0: 1.75.
            Assert.Equal(1.75, ScheduleCalculator.GetNominalValue(item, at(11)));
            // After expiry the whole step to 2.0 is kept by default.
            Assert.Equal(2.0, ScheduleCalculator.GetNominalValue(item, at(13)));
            daily["dropAfterExpiry"] = false;
            // With dropAfterExpiry set to false, the value goes back to 1.5 once the window ends.
            Assert.Equal(1.5, ScheduleCalculator.GetNominalValue(item, at(13)));
            daily["delisted"] = true;
            // A delisted window no longer moves the price, even inside its hours.
            Assert.Equal(1.5, ScheduleCalculator.GetNominalValue(item, at(11)));
            // A single hourly price with no windows yields null, not a number.
            Assert.Null(ScheduleCalculator.GetNominalValue(new Dictionary<string, object> { { "priceByHour", new object[] { 1.0 } } }, at(11)));
        }

        [Fact]
        public void WindowsCrossingMidnightStillRunAfterMidnight()
        {
            // This window starts at 23:00 and ends at 02:00, so it runs across midnight.
            var night = new Dictionary<string, object> { { "issueTime", "23:00" }, { "expiryTime", "02:00" }, { "repeat", "daily" } };
            long one = ScheduleCalculator.ToUtcMilliseconds(2024, 0, 16, 1, 0, 0);
            // At 01:00 on the 16th, the window found is the one that began the evening before.
            var window = ScheduleCalculator.ResolveWindow(night, one, 0);
            Assert.True(window.CrossesMidnight);
            Assert.Equal(ScheduleCalculator.ToUtcMilliseconds(2024, 0, 15, 23, 0, 0), window.StartMilliseconds);
            Assert.Equal(ScheduleCalculator.ToUtcMilliseconds(2024, 0, 16, 2, 0, 0), window.EndMilliseconds);
            // runUntil is the last day a window may start on.
            night["runUntil"] = ScheduleCalculator.FormatDate(one, 0);
            // runUntil set to the 16th still allows the window that started on the 15th.
            Assert.NotNull(ScheduleCalculator.ResolveWindow(night, one, 0));
            night["runUntil"] = ScheduleCalculator.FormatDate(one - 2 * ScheduleCalculator.MillisecondsPerDay, 0);
            // Two days earlier puts runUntil before the 15th, so no window is returned.
            Assert.Null(ScheduleCalculator.ResolveWindow(night, one, 0));
            // An impossible calendar day and hour 24 are both rejected with null, not rolled over.
            Assert.Null(ScheduleCalculator.ParseDateParts("2024-02-30"));
            Assert.Null(ScheduleCalculator.ParseTimeOfDay("24:00"));
        }

        [Fact]
        public void ChartTemplatesAreSavedListedAndLoadedWithoutTheirSymbol()
        {
            // Points the settings folder at a new temporary directory so saved templates never
            // touch the user's files.
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N")));
            var chart = new GrafikAyar { Kod = "EURUSD", Tf = "H1", Log = true, Gostergeler = new List<GostergeAyar> { new GostergeAyar { Tur = "ma", Periyot = 14 } } };
            // The slash in the name is removed before saving, so the template is listed and loaded
            // as "Mychart".
            ChartStorage.SaveChart("My/chart", chart);
            Assert.Equal(new List<string> { "Mychart" }, ChartStorage.ListNames(StringTable.iv()));
            var other = new GrafikAyar { Kod = "USDJPY", Tf = "M5" };
            // Loading copies the template's settings onto another chart but keeps that chart's own
            // symbol and timeframe.
            Assert.True(ChartStorage.LoadChart("Mychart", other));
            Assert.Equal("USDJPY", other.Kod);
            Assert.True(other.Log);
            Assert.Equal(14, other.Gostergeler[0].Periyot);
            // The saved chart object itself is left unchanged by the load.
            Assert.Equal("EURUSD", chart.Kod);
            Assert.False(ChartStorage.LoadChart("missing", other));
            // A profile saved with an empty name can be loaded back under the name the StringTable
            // gives.
            ChartStorage.SaveProfile("", new List<GrafikAyar> { chart }, 0, "Tek");
            Assert.Equal("EURUSD", ChartStorage.LoadProfile(StringTable.GetString925()).Grafikler[0].Kod);
        }

        [Fact]
        public void AccountSnapshotPricesPositionsFromQuotesAndKeepsKnownOrders()
        {
            var set = new InstrumentSet();
            set.Refresh(new object[] { Quote("EURUSD", 1.1, 5, 20, "EUR", "USD") });
            // The session is never contacted here: BuildAccountSnapshot works only on the
            // dictionary it is handed.
            var monitor = new AccountMonitor(new ApiSession(new TSunucu { Url = "http://127.0.0.1:1/api" }), set);
            // A one-lot sell on EURUSD opened at 1.09, the same numbers as the profit test, so its
            // profit is again −1010.
            var sell = new Dictionary<string, object> { { StringTable.GetString661(), "p1" }, { "laye56", 100000.0 },
                { StringTable.GetString386(), "EURUSD" }, { StringTable.GetString654(), StringTable.GetString650() }, { StringTable.GetString1239(), 1.09 }, { StringTable.GetString353(), 1.0 }, { StringTable.GetString708(), 100000.0 } };
            // The account row has 10000 under laye17 and 500 under laye19. Of the two orders, one
            // has a known type code and one has an unknown type.
            var data = new Dictionary<string, object> { { "laye17", 10000.0 }, { "laye19", 500.0 }, { StringTable.GetString582(), new object[] { sell } },
                { StringTable.GetString583(), new object[] { new Dictionary<string, object> { { StringTable.GetString658(), StringTable.GetString657() + StringTable.GetString1222() }, { StringTable.GetString661(), "o1" }, { StringTable.GetString659(), 1.05 } }, new Dictionary<string, object> { { StringTable.GetString658(), "no such type" } } } } };
            double price;
            // Profits come from the quotes through CalculateProfit, not from any value sent with
            // the position.
            HesapAnlik snapshot = monitor.BuildAccountSnapshot(data, p => set.CalculateProfit(p, out price));
            Assert.Equal(PositionType.Sell, snapshot.Pozisyonlar[0].Type);
            Assert.Equal(-1010.0, snapshot.Pozisyonlar[0].Profit, 6);
            // Equity is the 10000 balance plus the open profit, 8990.
            Assert.Equal(10000 - 1010.0, snapshot.Varlik, 6);
            // Free margin subtracts the 500 margin from equity, 8490.
            Assert.Equal(10000 - 1010.0 - 500, snapshot.Serbest, 6);
            // The gross per symbol is a pair of totals. This one sell of 100000 fills only the
            // second slot.
            Assert.Equal(new[] { 0.0, 100000.0 }, snapshot.HedgeBrut["EURUSD"]);
            // The order with an unknown type is dropped, leaving only the buy limit.
            Assert.Equal(OrderType.BuyLimit, Assert.Single(snapshot.Emirler).Type);
            // Changing a field on a position after the snapshot must change the next snapshot's
            // signature.
            sell[StringTable.GetString668()] = 1.2;
            Assert.NotEqual(snapshot.Imza, monitor.BuildAccountSnapshot(data, null).Imza);
        }

        [Fact]
        public void DarkThemeRecoloursListsMenusAndControlsAndLightTakesItBack()
        {
            try
            {
                // Applying the dark theme also changes the shared list stripe colour and the
                // global tool strip renderer, not just a palette field.
                ThemeManager.ApplyTheme(StringTable.GetString1163());
                Assert.True(ThemeManager.IsDarkThemeActive);
                Assert.Equal(ThemeManager.DarkPalette.ColorSlot03, ThemeManager.Palette.Text);
                Assert.Equal(ThemeManager.DarkPalette.ColorSlot12, SortableListView.StripeColor);
                Assert.IsType<DarkToolStripRenderer>(ToolStripManager.Renderer);
                var panel = new Panel { BackColor = Color.White };
                var label = new Label { ForeColor = Color.Black };
                panel.Controls.Add(label);
                // A white panel with a black label takes the dark palette's background and text
                // colours even though the light palette is passed.
                ThemeManager.ApplyThemeToControl(panel, ThemeManager.LightPalette);
                Assert.Equal(ThemeManager.DarkPalette.ColorSlot02, panel.BackColor);
                Assert.Equal(ThemeManager.DarkPalette.ColorSlot03, label.ForeColor);
                ThemeManager.ApplyTheme(StringTable.GetString2127());
                Assert.False(ThemeManager.IsDarkThemeActive);
                // Going back to light clears the list header fill to Color.Empty and restores a
                // non-dark renderer.
                Assert.Equal(Color.Empty, SortableListView.HeaderFillColor);
                Assert.IsNotType<DarkToolStripRenderer>(ToolStripManager.Renderer);
                ThemeManager.ApplyTheme("no such theme");
                // An unknown theme name is not kept as it is: the stored setting becomes the
                // automatic one.
                Assert.Equal(StringTable.GetString3213(), ThemeManager.themeSetting);
            }
            finally { ThemeManager.ApplyTheme(StringTable.GetString2127()); }
        }

        [Fact]
        public void AutoThemeFollowsTheSystemSettingOnEveryOpenWindow()
        {
            // The panel sits in a window that is already shown, so this checks that applying a
            // theme recolours open windows, not only new ones.
            var panel = new Panel { BackColor = Color.White };
            using (var window = new Form())
            using (Microsoft.Win32.RegistryKey system = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(StringTable.PersonalizeKeyPath()))
            {
                window.Controls.Add(panel);
                window.Show();
                try
                {
                    // 0 under the system's personalisation key means dark apps, anything else light.
                    system.SetValue(StringTable.LightThemeValueName(), 0);
                    // With the value at 0 the automatic theme resolves to dark, and the open panel
                    // is recoloured.
                    ThemeManager.ApplyTheme(StringTable.GetString3213());
                    Assert.True(ThemeManager.IsDarkThemeActive);
                    Assert.Equal(ThemeManager.DarkPalette.ColorSlot02, panel.BackColor);
                    system.SetValue(StringTable.LightThemeValueName(), 1);
                    ThemeManager.ApplyTheme(StringTable.GetString3213());
                    Assert.False(ThemeManager.IsDarkThemeActive);
                    // When the system switches to light, the panel gets its original white back,
                    // compared as ARGB because the colour objects may differ by name.
                    Assert.Equal(Color.White.ToArgb(), panel.BackColor.ToArgb());
                }
                finally
                {
                    // Removes the personalisation key written during the test and leaves the light
                    // theme active for the tests that follow.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(StringTable.PersonalizeKeyPath(), false);
                    ThemeManager.ApplyTheme(StringTable.GetString2127());
                }
            }
        }
    }
}

/*
 * Drives chart features through a ChartPanel subclass that holds fixed data and renders to a
 * bitmap. The tests cover menu indicators and their own panes, trendlines drawn by dragging, the
 * colour scheme set in the settings dialog, kept indicator levels, and templates saved and loaded
 * from a fresh folder. They check results by counting pixels near a colour and by mapping the
 * pixels of an anchor back to price and time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using App;
using Charting;
using Resources;
using Xunit;
using ZalvaRa.Terminal;

namespace App.Tests
{
    public class ChartJobsTests
    {
        /// <summary>A chart as the main window opens it, with 120 hourly bars on a wave and the mouse as a user moves it.</summary>
        class Chart : ChartPanel
        {
            public Chart() : base(new GrafikAyar { Kod = "EURUSD" })
            {
                Size = new Size(800, 400);
                Series = new CandleSeries(null, this, "EURUSD", Settings.Tf, () => 0);
                // There are 120 hourly bars from a fixed start. The close is c = 1.1 +
                // 0.01·sin(i/8), so prices stay between 1.09 and 1.11, and each bar spans c ±
                // 0.002.
                for (int i = 0; i < 120; i++)
                {
                    double c = 1.1 + 0.01 * Math.Sin(i / 8.0);
                    Series.Bars.Add(new Candle { Ts = 1700000000000L + i * 3600000L, O = c - 0.001, H = c + 0.002, L = c - 0.002, C = c, V = 10 });
                }
                // A first render is made and thrown away before any test reads pixels or
                // coordinates.
                CaptureBitmap().Dispose();
            }

            /// <summary>
            /// The drag has one move event, so the tool sees only the start and end points.
            /// </summary>
            public void Drag(Point from, Point to)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            }

            public int Pixels(Color color, Rectangle area)
            {
                using (Bitmap picture = CaptureBitmap())
                {
                    int count = 0;
                    for (int x = area.Left; x < area.Right; x++)
                        for (int y = area.Top; y < area.Bottom; y++)
                        {
                            Color seen = picture.GetPixel(x, y);
                            // A pixel counts when its R, G and B differences add up to less than
                            // 90. For example, (220,20,10) against pure red gives 35+20+10 = 65,
                            // so it counts.
                            if (Math.Abs(seen.R - color.R) + Math.Abs(seen.G - color.G) + Math.Abs(seen.B - color.B) < 90) count++;
                        }
                    return count;
                }
            }
        }

        [Fact]
        public void MovingAverageFromTheMenuIsLabelledAndDrawnAndRsiGetsItsOwnPane()
        {
            var chart = new Chart();
            GostergeAyar ma = IndicatorCatalog.CreateSettings("ma"), rsi = IndicatorCatalog.CreateSettings("rsi");
            Assert.Equal("MA(14)", IndicatorCatalog.BuildLabel(ma));
            Assert.Contains(IndicatorCatalog.Catalog, j => j.Key == "ma" && j.Category == StringTable.GetString466());
            var whole = new Rectangle(0, 0, 800, 400);
            // With no red anywhere at first, any red that appears later must come from the moving
            // average.
            Assert.Equal(0, chart.Pixels(Color.Red, whole));

            chart.AddIndicator(ma);
            chart.AddIndicator(rsi);
            // The moving average draws red in the upper half. RSI draws DodgerBlue only in rows
            // 260–400, a pane of its own below the price.
            Assert.True(chart.Pixels(Color.Red, new Rectangle(0, 0, 800, 200)) > 100);
            Assert.True(chart.Pixels(Color.DodgerBlue, new Rectangle(0, 260, 800, 140)) > 100);

            chart.RemoveIndicator(ma);
            // Removing the average brings the red count back to zero.
            Assert.Equal(0, chart.Pixels(Color.Red, whole));
        }

        [Fact]
        public void TrendlineDrawnWithTheToolIsVisibleSelectedByAClickOnItAndItsAnchorsMapBackToPriceAndTime()
        {
            var chart = new Chart();
            // After this label is set, the drag below creates exactly one object, as Single()
            // requires.
            chart.PendingLabel = StringTable.GetString121();
            Point from = new Point(150, 80), to = new Point(550, 250);
            chart.Drag(from, to);

            NesneAyar line = chart.Settings.Nesneler.Single();
            // An alpha of 255 means the line's colour is fully opaque.
            Assert.Equal(255, Color.FromArgb(line.Renk).A);
            Assert.True(chart.Pixels(Color.Red, new Rectangle(150, 80, 400, 170)) > 200);
            // Each anchor maps back to the pixel it was dragged from, within the rounding of the
            // given precision.
            Assert.Equal(from.Y, chart.ValueToPixelY(line.P1), 0);
            Assert.Equal(to.Y, chart.ValueToPixelY(line.P2), 0);
            Assert.Equal(from.X, chart.IndexToPixelX(line.T1), 5);
            Assert.Equal(line.P2, chart.GetValueAtPixelY(to.Y), 6);

            chart.SelectedObject = null;
            // The point (350,165) is the midpoint of (150,80)–(550,250), so it lies on the line.
            // The point (350,330) is far below the line, and clicking there clears the selection.
            chart.SimulateClick(MouseButtons.Left, false, new Point(350, 165));
            Assert.Same(line, chart.SelectedObject);
            chart.SimulateClick(MouseButtons.Left, false, new Point(350, 330));
            Assert.Null(chart.SelectedObject);

            chart.RemoveObject(line);
            Assert.Empty(chart.Settings.Nesneler);
        }

        [Fact]
        public void ColourSchemeChosenInTheSettingsDialogGoesToThatChartOnlyOnOk()
        {
            // The second chart shows that a scheme applied to one chart leaves the other
            // unchanged.
            Chart chart = new Chart(), other = new Chart();
            int background = other.Settings.Renk.Zemin;
            // Cancel runs first and must leave the background unchanged. OK then applies scheme
            // 1's background.
            foreach (bool ok in new[] { false, true })
                using (var form = new ChartSettingsForm(chart))
                {
                    form.Show();
                    // The scheme box is the one whose items match GrafikRenk.Semalar.
                    ComboBox scheme = Controls(form).OfType<ComboBox>().Single(c => c.Items.Count == GrafikRenk.Semalar.Length && c.Items[0] as string == GrafikRenk.Semalar[0]);
                    scheme.SelectedIndex = 1;
                    form.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
                    form.Close();
                    Assert.Equal(ok ? GrafikRenk.FromName(GrafikRenk.Semalar[1]).Zemin : background, chart.Settings.Renk.Zemin);
                }
            Assert.Equal(GrafikRenk.Semalar[1], chart.Settings.Sema);
            Assert.Equal(background, other.Settings.Renk.Zemin);
        }

        [Fact]
        public void IndicatorLevelsAreKeptWhenItsSettingsAreReopenedAndOkIsPressed()
        {
            GostergeAyar rsi = IndicatorCatalog.CreateSettings("rsi");
            rsi.Seviyeler = new[] { 25.0, 75.0 };
            using (var form = new SettingsForm(rsi))
            {
                form.Show();
                form.DialogResult = DialogResult.OK;
                form.Close();
            }
            // Closing with OK must write back the levels that were set before the form opened.
            Assert.Equal(new[] { 25.0, 75.0 }, rsi.Seviyeler);
        }

        /// <summary>
        /// Walks the tree depth first and yields each control before its children.
        /// </summary>
        static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in Controls(child)) yield return inner;
            }
        }

        [Fact]
        public void TemplateKeepsIndicatorAndObjectSettingsAndAnEmptyNameIsTheOneThePromptRefuses()
        {
            // Each run gets a new, uniquely named temporary folder, so no earlier template shows
            // up in the list below.
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "chart-jobs-" + Guid.NewGuid().ToString("N")));
            var js = new JavaScriptSerializer();
            var ma = new GostergeAyar { Tur = "ma", Periyot = 20, Yontem = "ema", Seviyeler = new[] { 1.1 }, GizliTf = new[] { "M1" } };
            var back = js.Deserialize<GostergeAyar>(js.Serialize(ma));
            // Kalinlik was never set, yet it comes back as 1.
            Assert.Equal(new object[] { 20, "ema", 1.1, "M1", 1 }, new object[] { back.Periyot, back.Yontem, back.Seviyeler[0], back.GizliTf[0], back.Kalinlik });
            Assert.Equal("sma", new GostergeAyar().Yontem);

            var chart = new GrafikAyar { Kod = "EURUSD", Gostergeler = new List<GostergeAyar> { ma }, Nesneler = new List<NesneAyar> { new NesneAyar { Tur = StringTable.GetString121(), P1 = 1.2 } } };
            ChartStorage.SaveChartTemplate("trend", chart);
            Assert.Equal(new[] { "trend" }, ChartStorage.ListNames(StringTable.Jh()));
            GrafikAyar loaded = ChartStorage.LoadChartTemplate("trend");
            // Compare this with "MA(14)" for the default settings above.
            Assert.Equal("MA(20,EMA)", IndicatorCatalog.BuildLabel(loaded.Gostergeler[0]));
            // The object was saved with no colour and loads as red.
            Assert.Equal(Color.Red.ToArgb(), loaded.Nesneler[0].Renk);

            Assert.Equal(StringTable.GetString925(), ChartStorage.ToSafeFileName(" / "));
        }
    }
}

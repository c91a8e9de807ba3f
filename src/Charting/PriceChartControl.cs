/*
 * Draws a fixed set of twelve sample candles in the colors of a GrafikRenk scheme, with no
 * external charting library. Every repaint runs through OnPaint: it reads colors from Theme and
 * switches from the Func fields, maps prices to pixels with one fixed scale, then draws grid,
 * axis, volume, the series in the style LabelProvider names, and finally ask, bid and stop lines
 * on top. Nothing is cached, so a changed Theme or switch shows only after the control is
 * invalidated.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace Charting
{
    // ═════════════════════════════════════════════════════════════════════
    //  Yerli mum grafiği — dış kütüphane yok.
    //
    //  Örnek mumlar mum, OHLC çubuğu ya da çizgi olarak çizilir; altta
    //  hacim çubukları, sağda fiyat ekseni, bid/ask ve stop seviyeleri.
    // ═════════════════════════════════════════════════════════════════════
    public class PriceChartControl : Control
    {
        /// <summary>
        /// Each row is open, high, low, close, volume; prices stay inside the 26–62 band PriceToY
        /// maps onto the plot, and volumes top out at 70.
        /// </summary>
        private static readonly double[][] YumusakOrnekMumlar = {
            new[] {40.0, 46.0, 36.0, 44.0, 30.0},
            new[] {44.0, 50.0, 42.0, 48.0, 42.0},
            new[] {48.0, 52.0, 41.0, 43.0, 55.0},
            new[] {43.0, 45.0, 34.0, 36.0, 38.0},
            new[] {36.0, 40.0, 30.0, 38.0, 47.0},
            new[] {38.0, 47.0, 37.0, 45.0, 60.0},
            new[] {45.0, 49.0, 43.0, 47.0, 33.0},
            new[] {47.0, 56.0, 46.0, 54.0, 70.0},
            new[] {54.0, 58.0, 49.0, 51.0, 52.0},
            new[] {51.0, 53.0, 44.0, 46.0, 41.0},
            new[] {46.0, 51.0, 45.0, 50.0, 36.0},
            new[] {50.0, 57.0, 49.0, 55.0, 58.0}
        };

        /// <summary>
        /// While this is null OnPaint returns at once and nothing is drawn.
        /// </summary>
        public GrafikRenk Theme;
        /// <summary>
        /// These switches and the ones below are polled on every paint; a null delegate counts as
        /// off.
        /// </summary>
        public Func<bool> ShowGrid, ShowVolume;
        /// <summary>
        /// When null, OnPaint uses the same default style string that GrafikAyar.Tur starts with.
        /// </summary>
        public Func<string> LabelProvider;
        public Func<bool> ShowAskLine, ShowBidLine;

        public PriceChartControl()
        {
            // Double buffering plus painting the background inside OnPaint avoids flicker;
            // ResizeRedraw is needed because every position scales with Width and Height.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            Font = new Font(Resources.StringTable.Wu(), 7.5f);
        }

        private static Color ColorOf(int argb) { return Color.FromArgb(argb); }
        /// <summary>
        /// Elements whose color counts as none here are skipped, and a none background falls back
        /// to white.
        /// </summary>
        private static bool IsNone(int argb) { return ColorPickerControl.IsTransparent(argb); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics Canvas = e.Graphics;
            if (Theme == null) return;
            Canvas.Clear(IsNone(Theme.Zemin) ? Color.White : ColorOf(Theme.Zemin));

            int AxisWidth = 44, PlotWidth = Width - AxisWidth, PlotHeight = Height - 16;
            Color metin = ColorOf(Theme.OnPlan);

            // fiyat → y  (basit sentetik ölçek)
            Func<double, float> PriceToY = delegate(double fiyat)
            {
                // Price 62 lands 6 px from the top and 26 lands 6 px above the bottom; with
                // PlotHeight 200, price 44 gives 6 + 18/36 × 188 = 100.
                return (float)(6 + (62 - fiyat) / 36.0 * (PlotHeight - 12));
            };

            // ── Izgara ──
            if (ShowGrid != null && ShowGrid() && !IsNone(Theme.Izgara))
            {
                using (Pen kalem = new Pen(ColorOf(Theme.Izgara)) { DashStyle = DashStyle.Dot })
                {
                    for (int p = 30; p <= 60; p += 10)
                        Canvas.DrawLine(kalem, 0, PriceToY(p), PlotWidth, PriceToY(p));
                    for (int x = PlotWidth - 40; x > 0; x -= 60)
                        Canvas.DrawLine(kalem, x, 0, x, PlotHeight);
                }
            }

            // ── Fiyat ekseni (sağ) + çerçeve ──
            using (Pen cer = new Pen(metin))
            {
                Canvas.DrawLine(cer, PlotWidth, 0, PlotWidth, PlotHeight);
                Canvas.DrawLine(cer, 0, PlotHeight, PlotWidth, PlotHeight);
            }
            for (int p = 30; p <= 60; p += 10)
                TextRenderer.DrawText(Canvas, Resources.StringTable.WV() + p, Font,
                    new Point(PlotWidth + 3, (int)PriceToY(p) - 6), metin);

            TextRenderer.DrawText(Canvas, Resources.StringTable.Wv(), Font, new Point(4, PlotHeight + 2), metin);

            // Each candle gets a slot of day pixels, at least 8, and a body width ic of 60% of
            // that, forced odd by |1 so it centres on x. E.g. PlotWidth 380: day = 360/12 = 30, ic
            // = 18|1 = 19.
            int Log = YumusakOrnekMumlar.Length,
                day = Math.Max(8, (PlotWidth - 20) / Log),
                ic = Math.Max(3, (int)(day * 0.6) | 1);
            if (ShowVolume != null && ShowVolume.Invoke() && !IsNone(Theme.Hacim))
            using (SolidBrush firca = new SolidBrush(ColorOf(Theme.Hacim)))
            {
                for (int i = 0; i < Log; i++)
                {
                    // Same slot-centre formula as the candles, so volume bars line up under them.
                    int x = 10 + i * day + day / 2;
                    // Volume 70 fills one fifth of the plot height; with PlotHeight 200, volume 35
                    // gives a 20 px bar.
                    int boy = (int)(YumusakOrnekMumlar[i][4] * (PlotHeight / 5.0) / 70.0);
                    Canvas.FillRectangle(firca, x - ic / 2, PlotHeight - boy, ic, boy);
                }
            }

            // ── Mumlar ──
            string tur = LabelProvider != null ? LabelProvider() : Resources.StringTable.GetString259();
            // This style draws only the closes as one polyline; any other name draws per-candle
            // bars.
            if (tur == Resources.StringTable.GetString261())
            {
                PointF[] line = new PointF[Log];
                for (int i = 0; i < Log; i++)
                    line[i] = new PointF(10 + i * day + day / 2, PriceToY(YumusakOrnekMumlar[i][3]));
                if (!IsNone(Theme.Cizgi))
                {
                    using (Pen kalem = new Pen(ColorOf(Theme.Cizgi)))
                        Canvas.DrawLines(kalem, line);
                }
            }
            else
            {
                using (Pen pUp = new Pen(ColorOf(Theme.CubukYukari)))
                using (Pen pDn = new Pen(ColorOf(Theme.CubukAsagi)))
                using (SolidBrush bUp = new SolidBrush(ColorOf(Theme.BogaMum)))
                using (SolidBrush bDn = new SolidBrush(ColorOf(Theme.AyiMum)))
                for (int i = 0; i < Log; i++)
                {
                    double[] mum = YumusakOrnekMumlar[i];
                    int x = 10 + i * day + day / 2;
                    // A candle whose close equals its open counts as rising.
                    bool ank = mum[3] >= mum[0];
                    Pen renk = ank ? pUp : pDn;

                    float hi = PriceToY(mum[1]), lo = PriceToY(mum[2]), ac = PriceToY(mum[0]), cls = PriceToY(mum[3]);
                    if (tur == Resources.StringTable.GetString257())   // OHLC (bar)
                    {
                        Canvas.DrawLine(renk, x, hi, x, lo);
                        Canvas.DrawLine(renk, x - 3, ac, x, ac);
                        Canvas.DrawLine(renk, x, cls, x + 3, cls);
                    }
                    else                       // mum
                    {
                        // Screen y grows downward, so the smaller y is the body's upper edge;
                        // height is at least 1 px so an unchanged candle still shows.
                        float ust = Math.Min(ac, cls), alt = Math.Max(ac, cls);
                        Canvas.DrawLine(renk, x, hi, x, ust);
                        Canvas.DrawLine(renk, x, alt, x, lo);
                        Canvas.FillRectangle(ank ? bUp : bDn, x - ic / 2, ust, ic,
                            Math.Max(1, alt - ust));
                        Canvas.DrawRectangle(renk, x - ic / 2, ust, ic, Math.Max(1, alt - ust));
                    }
                }
            }

            // Draws a full-width line at a price and a 12 px tag centred on it in the axis strip;
            // does nothing when the color is none.
            Action<double, int, bool> yatay = delegate(double fiyat, int renkKodu, bool kesikli)
            {
                if (IsNone(renkKodu)) return;
                float Y = PriceToY(fiyat);
                using (Pen kalem = new Pen(ColorOf(renkKodu)) { DashStyle = kesikli ? DashStyle.Dash : DashStyle.Solid })
                    Canvas.DrawLine(kalem, 0, Y, PlotWidth, Y);
                using (SolidBrush firca = new SolidBrush(ColorOf(renkKodu)))
                    Canvas.FillRectangle(firca, PlotWidth + 1, Y - 6, AxisWidth - 2, 12);
            };
            // Fixed sample prices, drawn after the series so they sit on top.
            if (ShowAskLine != null && ShowAskLine()) yatay(55.6, Theme.AskCizgi, false);
            if (ShowBidLine != null && ShowBidLine()) yatay(55.0, Theme.BidCizgi, false);

            // Drawn regardless of any switch; its caption sits 13 px above the line and is skipped
            // with it when the color is none.
            yatay(33.0, Theme.StopSeviye, true);
            if (!IsNone(Theme.StopSeviye))
                TextRenderer.DrawText(Canvas, Resources.StringTable.Gt(), Font,
                    new Point(4, (int)PriceToY(33.0) - 13), ColorOf(Theme.StopSeviye));

            // Width-1 and Height-1 keep the border's right and bottom edges inside the control.
            using (Pen kalem = new Pen(SystemColors.ControlDark))
                Canvas.DrawRectangle(kalem, 0, 0, Width - 1, Height - 1);
        }
    }
}

/*
 * Builds a read-only account report window from raw deal dictionaries and order objects. The
 * constructor turns each deal into a TradeEntry, sorts them by time, then sums commission and swap
 * charges from orders that pass a state and time filter. BuildStats and BuildSymbols derive table
 * rows from those sorted entries, and BuildStats also records each figure in the public metrics
 * dictionary. The two nested chart controls keep a reference to the form and read its rows on
 * every paint, so the rows must be complete before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace App {
// Account activity report: net P&L, win rate, averages, streaks and a P&L path for the chart.
// Read-only; changes nothing about trading behaviour.
public class TradeReportForm : Form {
    /// <summary>
    /// Deal rows in ascending time order after the constructor sorts them; every statistic and both
    /// charts read this same list.
    /// </summary>
    private readonly List<TradeEntry> rows = new List<TradeEntry>();
    /// <summary>
    /// Running totals of absolute order commission values, filled only by the constructor's order
    /// loop.
    /// </summary>
    private readonly double commissions, swaps;
    private readonly string accountLabel;
    /// <summary>
    /// Metric translation key to the formatted value shown beside it; BuildStats fills it, so it
    /// stays empty until the grid is built.
    /// </summary>
    public Dictionary<string, string> metrics = new Dictionary<string, string>();

    // accountLabel names the account being reported; resolveSymbol maps a deal's symbol to its
    // instrument. from/to are an optional time filter on the orders (epoch ms; 0 = unbounded).
    public TradeReportForm(List<Dictionary<string, object>> dealsRaw, object[] orders, Func<string, Instrument> resolveSymbol, string accountLabel, long from, long to) {
        this.accountLabel = accountLabel;
        foreach (Dictionary<string, object> d in dealsRaw) {
            Instrument inst = resolveSymbol(JsonHelper.GetString(d, StringTable.GetString386()));
            string sym = JsonHelper.GetString(d, StringTable.GetString707());
            // Falls back from the deal's symbol field to the resolved instrument name, or to the
            // raw lookup value if resolveSymbol returned null.
            if (sym.Length == 0) sym = inst != null ? inst.Name : JsonHelper.GetString(d, StringTable.GetString386());
            // IsClosed is true only for buy deals; every other side counts as an entry in the
            // entry/exit rows.
            rows.Add(new TradeEntry { Time = DateTimeOffset.FromUnixTimeMilliseconds((long)JsonHelper.GetDouble(d, StringTable.GetString1272())).LocalDateTime, Symbol = sym, IsClosed = JsonHelper.GetString(d, StringTable.GetString654()) == StringTable.GetString651(), Profit = JsonHelper.GetDouble(d, StringTable.GetString687()) });
        }
        // Chronological order is required: streaks, drawdown, the equity path and the first and
        // last dates on the chart all assume it.
        rows.Sort(ByTime);

        if (orders != null) {
            foreach (object oraw in orders) {
                Dictionary<string, object> o = JsonHelper.AsDictionary(oraw);
                if (o == null) continue;
                string type = JsonHelper.GetString(o, "type");
                string state = JsonHelper.GetString(o, "state");
                // Orders with no state pass; orders with any state outside the three listed are
                // skipped.
                if (state.Length > 0 && state != "ORDER_STATE_FILLED" && state != "ORDER_STATE_PARTIAL" && state != "ORDER_STATE_STOP_LIMIT") continue;
                DateTime t;
                // Orders whose time does not parse are dropped rather than failing the report.
                if (!DateTime.TryParse(JsonHelper.GetString(o, "time"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out t)) continue;
                long tm = new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeMilliseconds();
                // Both bounds are inclusive and a value of 0 disables that side, so from=1000,
                // to=0 keeps every order at or after 1000 ms.
                if (from > 0 && tm < from) continue;
                if (to > 0 && tm > to) continue;
                double comm = Math.Abs(JsonHelper.GetDouble(o, "commission"));
                // Commission-type orders add only to commissions; swap, buy and sell orders add
                // their commission field to swaps, and other types add to neither.
                if (type == "ORDER_TYPE_COMMISSION" || type == "ORDER_TYPE_COMMISSION_DAILY") { commissions += comm; continue; }
                if (type == "ORDER_TYPE_SWAP" || type == "ORDER_TYPE_BUY" || type == "ORDER_TYPE_SELL") swaps += comm;
            }
        }
        Text = Translations.Translate("ac_title") + " — " + accountLabel; StartPosition = FormStartPosition.CenterParent; ClientSize = new Size(1000, 660); MinimumSize = new Size(820, 560); Font = new Font("Segoe UI", 9f); ShowInTaskbar = false; MinimizeBox = false;

        // Two by two layout: stats top left, equity curve top right, per-symbol table bottom left,
        // hourly bars bottom right.
        TableLayoutPanel grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Padding = new Padding(8) };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42f)); grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58f));
        grid.RowStyles.Add(new RowStyle(SizeType.Percent, 55f)); grid.RowStyles.Add(new RowStyle(SizeType.Percent, 45f));
        grid.Controls.Add(BuildStats(), 0, 0);
        grid.Controls.Add(new EquityCurveChart(this) { Dock = DockStyle.Fill }, 1, 0);
        grid.Controls.Add(BuildSymbols(), 0, 1);
        grid.Controls.Add(new HourlyProfitChart(this) { Dock = DockStyle.Fill }, 1, 1);

        var bottomBar = new Panel { Dock = DockStyle.Bottom, Height = 32 };
        Button exportButton = ScreenCapture.CreateCaptureButton(this, () => "ac_export", Translations.Translate(StringTable.GetString182()), null); exportButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        // Keeps the export button 14 px from the bar's right edge, never left of x = 0.
        bottomBar.Resize += delegate { exportButton.Location = new Point(Math.Max(0, bottomBar.Width - exportButton.Width - 14), 3); };
        bottomBar.Controls.Add(exportButton);
        Controls.Add(grid); Controls.Add(bottomBar);
        // KeyPreview lets the form see Escape even when a child control has focus.
        KeyPreview = true; KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); };
    }

    // The summary figures laid out as a two-column table: label | value.
    private Control BuildStats() {
        SortableListView t = SortableListView.CreateGrid(new ColumnSpec[] { ColumnSpec.Create("con_instrument", 190), ColumnSpec.CreateRightAligned("ni_price", 150) });
        t.Dock = DockStyle.Fill; t.AutoFit(true);

        // Rows with zero profit are neither winners nor losers but still count in total, so win
        // and loss percentages can sum below 100.
        List<TradeEntry> winners = rows.Where(r => r.Profit > 0).ToList();
        List<TradeEntry> losers = rows.Where(r => r.Profit < 0).ToList();
        double grossWin = winners.Sum(r => r.Profit); double grossLoss = losers.Sum(r => r.Profit);
        double net = grossWin + grossLoss;
        int total = rows.Count;

        int curW = 0, curL = 0, best = 0, worst = 0;
        // Peak starts at 0, so losses before any gain count as drawdown.
        double peak = 0, run = 0, drawdown = 0;
        foreach (TradeEntry r in rows) {
            // A zero-profit row leaves both streak counters unchanged.
            if (r.Profit > 0) { curW++; curL = 0; } else if (r.Profit < 0) { curL++; curW = 0; }
            best = Math.Max(best, curW); worst = Math.Max(worst, curL);
            // Profits +50, -30, -40, +10 give run 50, 20, -20, -10; peak stays 50, so drawdown
            // ends at 70.
            run += r.Profit; peak = Math.Max(peak, run); drawdown = Math.Max(drawdown, peak - run);
        }

        List<TradeEntry> entries = rows.Where(r => !r.IsClosed).ToList();
        List<TradeEntry> exits = rows.Where(r => r.IsClosed).ToList();

        // Gross win over the size of gross loss, e.g. 300 and -150 give 2.00; with no losses it
        // shows ∞ if there were wins, else a dash.
        string ratio = grossLoss >= 0 ? (grossWin > 0 ? "∞" : "—") : (grossWin / -grossLoss).ToString("F2", CultureInfo.InvariantCulture);
        // Net result divided by maximum drawdown; a dash when drawdown is zero.
        string recovery = drawdown > 0 ? (net / drawdown).ToString("F2", CultureInfo.InvariantCulture) : "—";

        // Stores the untranslated key in metrics and shows the translated label; a repeated key
        // would overwrite in metrics but add a second visible row.
        void Row(string label, string value) { metrics[label] = value; t.Items.Add(new ListViewItem(new string[] { Translations.Translate(label), value })); }
        Row("ac_account", accountLabel); Row("ac_net", Formatter.FormatNumber(net)); Row("ac_gross_win", Formatter.FormatNumber(grossWin)); Row("ac_gross_loss", Formatter.FormatNumber(grossLoss));
        Row("ac_ratio", ratio); Row("ac_avg", total > 0 ? Formatter.FormatNumber(net / total) : "—"); Row("ac_max_dd", Formatter.FormatNumber(drawdown)); Row("ac_recovery", recovery);
        Row("ac_trades", total.ToString());
        Row("ac_wins", winners.Count + StringTable.GetString172() + (total > 0 ? (winners.Count * 100d / total).ToString("F1", CultureInfo.InvariantCulture) : "n/a") + "%");
        Row("ac_losses", losers.Count + StringTable.GetString172() + (total > 0 ? (losers.Count * 100d / total).ToString("F1", CultureInfo.InvariantCulture) : "n/a") + "%");
        Row("ac_entries", Pct(entries)); Row("ac_exits", Pct(exits));
        // Min is used for the largest loss because losses are negative.
        Row("ac_largest_w", winners.Count > 0 ? Formatter.FormatNumber(winners.Max(r => r.Profit)) : "—"); Row("ac_largest_l", losers.Count > 0 ? Formatter.FormatNumber(losers.Min(r => r.Profit)) : "—");
        Row("ac_avg_w", winners.Count > 0 ? Formatter.FormatNumber(grossWin / winners.Count) : "—"); Row("ac_avg_l", losers.Count > 0 ? Formatter.FormatNumber(grossLoss / losers.Count) : "—");
        Row("ac_best", best.ToString()); Row("ac_worst", worst.ToString()); Row("ac_comm", Formatter.FormatNumber(commissions)); Row("ac_swap", Formatter.FormatNumber(swaps));
        t.ApplyStripes();
        return t;
    }

    // Net P&L per symbol, largest absolute result first, with its win rate.
    private Control BuildSymbols() {
        SortableListView t = SortableListView.CreateGrid(new ColumnSpec[] { ColumnSpec.Create("col_symbol", 120), ColumnSpec.CreateRightAligned("col_trades", 70), ColumnSpec.CreateRightAligned("ac_winrate", 70), ColumnSpec.CreateRightAligned("ac_net", 110) });
        t.Dock = DockStyle.Fill; t.AutoFit(true);
        IEnumerable<IGrouping<string, TradeEntry>> groups = rows.GroupBy(delegate(TradeEntry r) { return r.Symbol; });
        // Ordering by absolute net ranks a large losing symbol alongside a large winner.
        foreach (IGrouping<string, TradeEntry> g in groups.OrderByDescending(x => Math.Abs(x.Sum(r => r.Profit)))) {
            double sum = g.Sum(delegate(TradeEntry r) { return r.Profit; });
            // Each group has at least one row, so the win-rate division cannot be by zero.
            string[] cells = new string[] { g.Key, g.Count().ToString(), (g.Count(p => p.Profit > 0) * 100d / g.Count()).ToString("F1", CultureInfo.InvariantCulture), Formatter.FormatNumber(sum) };
            // Without this, the subitem colour below would be ignored in favour of the item's
            // style.
            ListViewItem li = new ListViewItem(cells); li.UseItemStyleForSubItems = false;
            li.SubItems[3].ForeColor = sum > 0 ? ThemeManager.currentTheme.Up : (sum < 0 ? ThemeManager.currentTheme.Down : ThemeManager.currentTheme.Text);
            t.Items.Add(li);
        }
        t.ApplyStripes();
        return t;
    }

    private static int ByTime(TradeEntry a, TradeEntry b) { return a.Time.CompareTo(b.Time); }
    /// <summary>
    /// Count, separator and share of profitable rows to one decimal, or "n/a" for an empty list.
    /// </summary>
    private static string Pct(List<TradeEntry> rs) { return rs.Count == 0 ? "n/a" : rs.Count + StringTable.GetString172() + (rs.Count(r => r.Profit > 0) * 100d / rs.Count).ToString("F1", CultureInfo.InvariantCulture) + "%"; }

    /// <summary>
    /// One deal: local time, display symbol, the flag from the deal's side field, and its profit.
    /// </summary>
    private class TradeEntry {
        public DateTime Time;
        public string Symbol;
        public bool IsClosed;
        public double Profit;
    }

    // Cumulative P&L over the account's life, filled down to the zero line.
    private class EquityCurveChart : Control {
        private readonly TradeReportForm host;
        public EquityCurveChart(TradeReportForm h) {
            // ResizeRedraw repaints the whole control on resize, and double buffering avoids
            // flicker while OnPaint redraws everything.
            host = h; SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics; g.Clear(ThemeManager.currentTheme.Back);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            TextRenderer.DrawText(g, Translations.Translate("ac_path"), new Font(Font, FontStyle.Bold), new Point(8, 6), ThemeManager.currentTheme.Text);
            // The 64 px left margin leaves room for the value labels drawn in the 60 px gutter.
            Rectangle rc = new Rectangle(64, 30, Width - 80, Height - 56);
            if (rc.Width < 40 || rc.Height < 40) return;
            if (host.rows.Count == 0) { TextRenderer.DrawText(g, Translations.Translate("ac_nothing"), Font, rc, ThemeManager.currentTheme.Subtle, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter); return; }
            // The path starts at 0, so n deals give n + 1 points.
            List<double> pts = new List<double> { 0 }; double run = 0;
            foreach (TradeEntry r in host.rows) { run += r.Profit; pts.Add(run); }
            // The range always includes zero so the zero line is visible; a flat all-zero path
            // gets a span of 1 to avoid dividing by zero in Y.
            double mn = Math.Min(0, pts.Min()), mx = Math.Max(0, pts.Max());
            if (mx - mn < 1e-9) mx = mn + 1;
            // Spreads points evenly by index, not by time; Max(1, ...) guards the divisor.
            Func<int, float> X = delegate(int i) { return rc.Left + (float)(rc.Width * i / Math.Max(1d, pts.Count - 1)); };
            // Screen y grows downward, so higher values map nearer rc.Top.
            Func<double, float> Y = delegate(double v) { return rc.Bottom - (float)((v - mn) / (mx - mn) * rc.Height); };
            // Five evenly spaced grid lines from mn to mx, each labelled as a whole number.
            using (Pen trans = new Pen(ThemeManager.currentTheme.Track)) for (int i = 0; i <= 4; i++) { double v = mn + (mx - mn) * i / 4; float y = Y(v); g.DrawLine(trans, rc.Left, y, rc.Right, y); TextRenderer.DrawText(g, v.ToString("F0", CultureInfo.InvariantCulture), Font, new Rectangle(0, (int)y - 8, 60, 16), ThemeManager.currentTheme.Subtle, TextFormatFlags.Right | TextFormatFlags.VerticalCenter); }
            using (Pen keep = new Pen(ThemeManager.currentTheme.Grid)) g.DrawLine(keep, rc.Left, Y(0), rc.Right, Y(0));
            PointF[] pts2 = pts.Select(new Func<double, int, PointF>(delegate(double v, int i) { return new PointF(X(i), Y(v)); })).ToArray();
            // Closes the polygon down to the zero line, so shading sits between the curve and zero
            // on either side.
            List<PointF> fill = new List<PointF>(pts2) { new PointF(pts2[pts2.Length - 1].X, Y(0)), new PointF(pts2[0].X, Y(0)) };
            using (SolidBrush b = new SolidBrush(Color.FromArgb(50, 30, 144, 255))) g.FillPolygon(b, fill.ToArray());
            using (Pen line = new Pen(Color.FromArgb(30, 144, 255), 2f)) g.DrawLines(line, pts2);
            // First and last deal dates are shown under the axis ends in the current culture's
            // short date format.
            TextRenderer.DrawText(g, host.rows[0].Time.ToString("d"), Font, new Point(rc.Left, rc.Bottom + 4), ThemeManager.currentTheme.Subtle);
            string end = host.rows[host.rows.Count - 1].Time.ToString("d"); int w = TextRenderer.MeasureText(end, Font).Width;
            TextRenderer.DrawText(g, end, Font, new Point(rc.Right - w, rc.Bottom + 4), ThemeManager.currentTheme.Subtle);
        }
    }

    // Net P&L by hour of day, in local time.
    private class HourlyProfitChart : Control {
        private readonly TradeReportForm host;
        public HourlyProfitChart(TradeReportForm h) {
            host = h; SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics; g.Clear(ThemeManager.currentTheme.Back);
            TextRenderer.DrawText(g, Translations.Translate("ac_hours"), new Font(Font, FontStyle.Bold), new Point(8, 6), ThemeManager.currentTheme.Text);
            Rectangle rc = new Rectangle(40, 30, Width - 52, Height - 54);
            if (rc.Width < 48 || rc.Height < 30) return;
            double[] by = new double[24];
            // Buckets by the hour of the local time stored in TradeEntry.Time.
            foreach (TradeEntry r in host.rows) by[r.Time.Hour] += r.Profit;
            // The 1e-9 floor keeps an all-zero day from dividing by zero; every bar then has zero
            // height.
            double max = Math.Max(1e-9, by.Max(x => Math.Abs(x)));
            float mid = rc.Top + rc.Height / 2f; float bw = rc.Width / 24f;
            using (Pen keep = new Pen(ThemeManager.currentTheme.Grid)) g.DrawLine(keep, rc.Left, mid, rc.Right, mid);
            for (int h = 0; h < 24; h++) {
                // Bars scale to half the plot height less 2 px; with max 200, v = -50 and
                // rc.Height 202, bh = 50/200 × 99 = 24.75, drawn below the middle.
                double v = by[h]; float bh = (float)(Math.Abs(v) / max * (rc.Height / 2f - 2));
                using (SolidBrush b = new SolidBrush(v >= 0 ? ThemeManager.currentTheme.Up : ThemeManager.currentTheme.Down)) g.FillRectangle(b, rc.Left + h * bw + 2, v >= 0 ? mid - bh : mid, Math.Max(2, bw - 4), bh);
                // Labels only every third hour: 00, 03, … 21.
                if (h % 3 == 0) TextRenderer.DrawText(g, h.ToString("D2"), Font, new Point((int)(rc.Left + h * bw), rc.Bottom + 4), ThemeManager.currentTheme.Subtle);
            }
        }
    }
}
}

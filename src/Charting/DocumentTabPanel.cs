/*
 * Hosts chart panels in one content area and arranges them by a layout string. In one layout only
 * the active panel is shown, filling the area. Otherwise the visible panels form a grid, each with
 * a drawn caption strip carrying minimize, maximize and close buttons, while minimized panels are
 * hidden and drawn as tiles in a tray along the bottom. Each change of documents, activation,
 * minimizing or layout ends in Relayout, which rebuilds the header and tray rectangle lists that
 * PaintHeaders draws and HandleMouse hit-tests. Listeners learn of activation, layout changes and
 * close requests through events; closing itself is left to them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    public class DocumentTabPanel : Panel
    {
        /// <summary>
        /// Relayout uses the literals 20 and 170 for header height and tile size; tiles step by 172
        /// and 22 pixels, which leaves 2-pixel gaps between them.
        /// </summary>
        public const int RowHeight = 20;
        const int SlotWidth = 170;

        ChartPanel activeDocument;

        public ChartPanel ActiveDocument
        {
            get => activeDocument;
            private set => activeDocument = value;
        }

        public readonly List<ChartPanel> Charts = new List<ChartPanel>();
        public readonly TabStrip Strip;

        /// <summary>
        /// Starts in the layout that Relayout treats as single view. This is a public field, so
        /// assigning it directly skips the previousLayout bookkeeping and does not relayout.
        /// </summary>
        public string CurrentLayout = StringTable.fS();
        /// <summary>
        /// Layout that PlaceDocument and RestoreLayout return to when leaving single view;
        /// ShowSingle and SetLayout keep it updated.
        /// </summary>
        string previousLayout = StringTable.NZ();

        readonly BufferedPanel content = new BufferedPanel
        {
            Dock = DockStyle.Fill,
            BackColor = ThemeManager.Palette.Workspace,
        };

        /// <summary>
        /// Caption strip rectangle for each visible document, rebuilt by every Relayout and read by
        /// painting and hit testing.
        /// </summary>
        readonly List<KeyValuePair<ChartPanel, Rectangle>> headers = new List<KeyValuePair<ChartPanel, Rectangle>>();
        /// <summary>
        /// Minimized documents mapped to their tray seat; a seat number fixes the tile's column and
        /// row.
        /// </summary>
        readonly Dictionary<ChartPanel, int> minimized = new Dictionary<ChartPanel, int>();
        /// <summary>
        /// Tray tile rectangle for each minimized document, rebuilt with headers.
        /// </summary>
        readonly List<KeyValuePair<ChartPanel, Rectangle>> tray = new List<KeyValuePair<ChartPanel, Rectangle>>();
        /// <summary>
        /// Created once and shared by every paint pass instead of being built per paint.
        /// </summary>
        readonly Font boldFont = new Font(StringTable.GetString13(), 9f, FontStyle.Bold);
        readonly Font regularFont = new Font(StringTable.GetString13(), 9f);

        public event Action<ChartPanel> ActiveDocumentChanged;
        public event Action<ChartPanel> CloseRequested;
        public event Action<string> LayoutChanged;

        public DocumentTabPanel()
        {
            this.BackColor = ThemeManager.Palette.Workspace;
            Strip = new TabStrip(this) { Dock = DockStyle.Bottom };
            // The fill panel is added before the bottom-docked strip, so under WinForms docking
            // order it gets only the space the strip leaves.
            this.Controls.Add(content);
            this.Controls.Add(Strip);
            content.Resize += OnContentResize;
            content.Paint += OnContentPaint;
            content.MouseDown += OnContentMouseDown;
            content.MouseDoubleClick += OnContentMouseDoubleClick;
        }

        public bool HasDocument(ChartPanel document) => minimized.ContainsKey(document);
        /// <summary>
        /// Counts minimized documents only; Charts.Count is the total.
        /// </summary>
        public int DocumentCount => minimized.Count;

        public bool IsSingleView => CurrentLayout == StringTable.fS();
        /// <summary>
        /// True when single view is hiding at least one other chart.
        /// </summary>
        public bool HasSiblings => CurrentLayout == StringTable.fS() && Charts.Count > 1;

        /// <summary>
        /// Minimizes a document; a null or already minimized document is ignored.
        /// </summary>
        public void PlaceDocument(ChartPanel document)
        {
            if (document == null || minimized.ContainsKey(document)) return;

            // Leaving single view first, so the tray and the remaining documents can be shown in
            // the previous layout.
            if (CurrentLayout == StringTable.fS())
            {
                CurrentLayout = previousLayout;
                LayoutChanged?.Invoke(CurrentLayout);
            }

            // first free seat
            int seat = 0;
            while (minimized.ContainsValue(seat)) seat++;
            // The seat is the lowest unused number, for example seats {0, 2} in use give seat 1,
            // so gaps left by restored tiles are refilled.
            minimized[document] = seat;

            // Minimizing the active document hands activation to the first non-minimized chart in
            // Charts order. ActivateDocument already relayouts and invalidates the strip, hence
            // the early return. If every chart is minimized, ActiveDocument stays unchanged.
            if (ActiveDocument == document)
            {
                var next = this.Charts.FirstOrDefault(o => !minimized.ContainsKey(o));
                if (next != null)
                {
                    ActivateDocument(next);
                    return;
                }
            }

            Relayout();
            this.Strip.Invalidate();
        }

        public void HideDocument(ChartPanel document)
        {
            // Restores a minimized document by removing its seat and making it active; documents
            // that are not minimized are left alone.
            if (document != null && minimized.Remove(document))
                ActivateDocument(document);
        }

        /// <summary>
        /// Renumbers seats to 0..n-1 in their current order, for example seats 0, 3, 5 become 0, 1,
        /// 2, so the tray has no holes.
        /// </summary>
        public void CompactSlots()
        {
            var minis = minimized
                .OrderBy(kvp => kvp.Value)
                .Select(kvp => kvp.Key)
                .ToList();

            for (int i = 0; i < minis.Count; i++)
                minimized[minis[i]] = i;

            Relayout();
        }

        public string SlotSummary
        {
            get
            {
                // Titles and seats in seat order, joined with separators from StringTable.
                return string.Join(StringTable.fn(), minimized
                    .OrderBy(kvp => kvp.Value)
                    .Select(kvp => $"{kvp.Key.GetTitle()}{StringTable.TT()}{kvp.Value}")
                    .ToArray());
            }
        }

        void OnContentResize(object sender, EventArgs e) => Relayout();
        void OnContentPaint(object sender, PaintEventArgs e) => PaintHeaders(e.Graphics);
        void OnContentMouseDown(object sender, MouseEventArgs e) => HandleMouse(e, false);
        void OnContentMouseDoubleClick(object sender, MouseEventArgs e) => HandleMouse(e, true);

        void OnDocumentActivated(ChartPanel document) => ActivateDocument(document);

        public void AddDocument(ChartPanel document)
        {
            Charts.Add(document);
            content.Controls.Add(document);

            // The callback activates whichever document invokes it.
            document.AddRedrawn(OnDocumentActivated);

            ActivateDocument(document);
        }

        /// <summary>
        /// Detaches and disposes the document, so the caller must not use it afterwards. Unknown
        /// documents are ignored.
        /// </summary>
        public void RemoveDocument(ChartPanel document)
        {
            int index = Charts.IndexOf(document);
            if (index < 0)
                return;

            Charts.RemoveAt(index);
            content.Controls.Remove(document);
            minimized.Remove(document);
            document.Dispose();

            if (ActiveDocument == document)
            {
                // Clearing ActiveDocument first makes ActivateDocument see a switch and raise
                // ActiveDocumentChanged. The replacement is the chart that moved into the removed
                // index, or the last one: removing index 2 of 3 leaves 2 charts and picks Min(2,
                // 1) = 1. With no charts left, listeners get null.
                ActiveDocument = null;

                if (Charts.Count > 0)
                    ActivateDocument(Charts[Math.Min(index, Charts.Count - 1)]);
                else
                    ActiveDocumentChanged?.Invoke(null);
            }

            Relayout();
            this.Strip.Invalidate();
        }

        public void ActivateDocument(ChartPanel document)
        {
            if (document == null) return;

            // Activation also restores a minimized document.
            minimized.Remove(document); // an active document is never minimized

            bool switched = this.ActiveDocument != document;
            ActiveDocument = document;

            // Only documents whose frame flag actually changes are invalidated, so the others are
            // not repainted.
            foreach (var scr in Charts)
            {
                bool active = scr == document;
                if (scr.ShowFrame != active)
                {
                    scr.ShowFrame = active;
                    scr.Invalidate();
                }
            }

            Relayout();
            this.Strip.Invalidate();

            // Re-activating the current document relayouts but raises no event.
            if (switched)
                ActiveDocumentChanged?.Invoke(document);
        }

        public void ShowSingle(ChartPanel document)
        {
            if (document == null) return;

            // The outgoing layout is remembered unless it is already single view, so
            // previousLayout never holds single view from this path.
            if (CurrentLayout != StringTable.fS()) previousLayout = CurrentLayout;
            CurrentLayout = StringTable.fS();
            ActivateDocument(document);
            LayoutChanged?.Invoke(CurrentLayout);
        }

        public void RestoreLayout()
        {
            // With fewer than two charts there is nothing to arrange beside the active one, so
            // single view is kept.
            if (Charts.Count < 2) return;

            CurrentLayout = previousLayout;
            Relayout();
            this.Strip.Invalidate();
            LayoutChanged?.Invoke(CurrentLayout);
        }

        /// <summary>
        /// Unlike ShowSingle and RestoreLayout, this raises no LayoutChanged, so a caller applying
        /// a stored layout gets no echo.
        /// </summary>
        public void SetLayout(string layout)
        {
            if (layout != StringTable.fS()) previousLayout = layout;
            CurrentLayout = layout;
            Relayout();
            this.Strip.Invalidate();
        }

        public void Relayout()
        {
            // Cleared first so that on the early returns below nothing stale is painted or
            // clickable.
            headers.Clear();
            tray.Clear();

            var area = content.ClientRectangle;
            int count = Charts.Count;
            if (count == 0 || area.Width < 10)
            {
                content.Invalidate();
                return;
            }

            content.SuspendLayout();

            // Single view ignores the tray. Minimized entries keep their seats but get no tiles or
            // headers until another layout is chosen.
            if (CurrentLayout == StringTable.fS())
            {
                foreach (var document in Charts)
                {
                    bool active = document == ActiveDocument;
                    document.Visible = active;
                    if (active) document.Bounds = area;
                }
                if (this.ActiveDocument != null) this.ActiveDocument.BringToFront();
            }
            else
            {
                if (minimized.Count > 0)
                {
                    // Tiles per tray row, at least 1. For a 700-pixel width: across 4. Seat 5 goes
                    // to column 1, row 1, at x 172 and 44 pixels above the bottom. With max seat
                    // 5, trayRows is 5 / 4 + 1 = 2.
                    int across = Math.Max(1, area.Width / 172);
                    int maxSeat = minimized.Values.Max();
                    int trayRows = maxSeat / across + 1;

                    foreach (var kvp in minimized)
                    {
                        kvp.Key.Visible = false;
                        int column = kvp.Value % across;
                        int row = kvp.Value / across;
                        tray.Add(new KeyValuePair<ChartPanel, Rectangle>(
                            kvp.Key,
                            new Rectangle(column * 172, area.Bottom - (row + 1) * 22, 170, 20)));
                    }

                    // Shrinks the grid area above the tray by trayRows * 22 + 2 pixels, but to no
                    // less than 40. It runs after the tiles are placed, because tile positions use
                    // the unshrunk bottom.
                    area = new Rectangle(area.X, area.Y, area.Width, Math.Max(40, area.Height - trayRows * 22 - 2));
                }

                var visibleList = this.Charts.Where(o => !minimized.ContainsKey(o)).ToList();
                count = visibleList.Count;
                if (count == 0)
                {
                    // Every chart is minimized. ResumeLayout is still needed to balance the
                    // SuspendLayout above.
                    content.ResumeLayout();
                    content.Invalidate();
                    return;
                }

                // Columns per row: 1 for the Nz layout (a vertical stack), all documents for the
                // nA layout (one row), and otherwise a near-square grid. For example, 5 documents
                // give ceil(sqrt 5) = 3 columns and ceil(5 / 3) = 2 rows.
                int cap = CurrentLayout == StringTable.Nz() ? 1 : CurrentLayout == StringTable.nA() ? count : (int)Math.Ceiling(Math.Sqrt(count));
                int rows = (int)Math.Ceiling(count / (double)cap);

                for (int i = 0; i < count; i++)
                {
                    var scr = visibleList[i];
                    scr.Visible = true;

                    int h = (int)(i % cap);
                    int v = (int)(i / cap);
                    int w = area.Width / cap;
                    int ht = area.Height / rows;
                    // The last column and row absorb the division remainder, and 1 pixel is
                    // trimmed for a gap. At 901x600 with 3 columns, cells are 300 wide and the
                    // third is 301 - 1 = 300.
                    var rect = new Rectangle(
                        h * w,
                        v * ht,
                        (h == cap - 1 ? area.Width - (h * w) : w) - 1,
                        (v == rows - 1 ? area.Height - (v * ht) : ht) - 1);

                    headers.Add(new KeyValuePair<ChartPanel, Rectangle>(scr, new Rectangle(rect.X, rect.Y, rect.Width, 20)));
                    // The top 20 pixels of the cell hold the painted caption; the document sits
                    // below it and is kept at least 10 pixels tall.
                    scr.Bounds = new Rectangle(rect.X, rect.Y + 20, rect.Width, Math.Max(10, rect.Height - 20));
                }
            }

            content.ResumeLayout();
            content.Invalidate();
        }

        /// <summary>
        /// Buttons are 17 pixels wide, right-aligned at 20, 38 and 56 pixels from the strip's right
        /// edge. The caption text is clipped 68 pixels short, 50 on tray tiles, to keep clear of
        /// them.
        /// </summary>
        static Rectangle CloseButtonBounds(Rectangle bounds) => new Rectangle(bounds.Right - 20, bounds.Y + 2, 17, bounds.Height - 4);
        static Rectangle MaximizeButtonBounds(Rectangle bounds) => new Rectangle(bounds.Right - 38, bounds.Y + 2, 17, bounds.Height - 4);
        static Rectangle MinimizeButtonBounds(Rectangle bounds) => new Rectangle(bounds.Right - 56, bounds.Y + 2, 17, bounds.Height - 4);

        static void DrawMinimizeGlyph(Graphics g, Rectangle bounds, Color tint)
        {
            using var pen = new Pen(tint, 1.6f);
            int cx = bounds.X + bounds.Width / 2;
            int cy = bounds.Y + bounds.Height / 2;
            g.DrawLine(pen, cx - 4, cy + 3, cx + 4, cy + 3);
        }

        void PaintHeaders(Graphics g)
        {
            foreach (var entry in this.headers)
            {
                var bounds = entry.Value;
                bool active = entry.Key == this.ActiveDocument;

                using var fill = new SolidBrush(active ? ThemeManager.Palette.ActiveCaption : ThemeManager.Palette.InactiveCaption);
                g.FillRectangle(fill, bounds);

                var text = active ? ThemeManager.Palette.ActiveCaptionText : ThemeManager.Palette.InactiveCaptionText;
                string seat = entry.Key.GetTitle();
                var font = active ? boldFont : regularFont;

                // Caption text is clipped with an ellipsis, and NoPrefix keeps '&' in titles
                // literal.
                TextRenderer.DrawText(g, seat, font,
                    new Rectangle(bounds.X + 6, bounds.Y, Math.Max(0, bounds.Width - 68), bounds.Height),
                    text, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

                DrawMinimizeGlyph(g, MinimizeButtonBounds(bounds), text);
                DrawButtonGlyph(g, MaximizeButtonBounds(bounds), false, text, 4);
                DrawButtonGlyph(g, CloseButtonBounds(bounds), true, text, 4);
            }

            foreach (var entry in tray)
            {
                var bounds = entry.Value;

                using var fill = new SolidBrush(ThemeManager.Palette.InactiveCaption);
                g.FillRectangle(fill, bounds);
                using var pen = new Pen(ThemeManager.Palette.Border);
                g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);

                string caption = entry.Key.GetTitle();
                TextRenderer.DrawText(g, caption, regularFont,
                    new Rectangle(bounds.X + 6, bounds.Y, Math.Max(0, bounds.Width - 50), bounds.Height),
                    ThemeManager.Palette.InactiveCaptionText, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

                // Tray tiles reuse the maximize slot for the restore icon, which HandleMouse
                // treats as a click on the tile body.
                DrawRestoreIcon(g, MaximizeButtonBounds(bounds), ThemeManager.Palette.InactiveCaptionText);
                DrawButtonGlyph(g, CloseButtonBounds(bounds), true, ThemeManager.Palette.InactiveCaptionText, 4);
            }
        }

        /// <summary>
        /// With cross set, draws an X; otherwise draws a square. Either glyph spans 2 * half pixels
        /// around the centre of bounds.
        /// </summary>
        public static void DrawButtonGlyph(Graphics g, Rectangle bounds, bool cross, Color tint, int half)
        {
            using var pen = new Pen(tint, 1.4f);
            int cx = bounds.X + bounds.Width / 2;
            int cy = bounds.Y + bounds.Height / 2;

            if (cross)
            {
                g.DrawLine(pen, cx - half, cy - half, cx + half, cy + half);
                g.DrawLine(pen, cx + half, cy - half, cx - half, cy + half);
            }
            else
            {
                g.DrawRectangle(pen, cx - half, cy - half, half * 2, half * 2);
            }
        }

        public static void DrawRestoreIcon(Graphics g, Rectangle bounds, Color tint)
        {
            int cx = bounds.X + bounds.Width / 2;
            int cy = bounds.Y + bounds.Height / 2;
            using var pen = new Pen(tint);
            // Two overlapping 7x6 frames offset by 3 pixels.
            g.DrawRectangle(pen, cx - 2, cy - 5, 7, 6);
            g.DrawRectangle(pen, cx - 5, cy - 2, 7, 6);
        }

        /// <summary>
        /// Iterates copies because the actions call Relayout, which clears both lists mid-loop. The
        /// tray is tested before headers, and only the first hit is handled.
        /// </summary>
        void HandleMouse(MouseEventArgs e, bool dbl)
        {
            foreach (var entry in tray.ToArray())
            {
                var bounds = entry.Value;
                if (!bounds.Contains(e.Location)) continue;

                // On a tray tile, a middle click or a left click on the close box requests
                // closing, and a left click elsewhere restores the tile. Double clicks and other
                // buttons do nothing but still end the search.
                if (e.Button == MouseButtons.Middle || (e.Button == MouseButtons.Left && CloseButtonBounds(entry.Value).Contains(e.Location)))
                {
                    if (!dbl) this.RequestClose(entry.Key);
                }
                else if (e.Button == MouseButtons.Left && !dbl)
                {
                    this.HideDocument(entry.Key);
                }
                return;
            }

            foreach (var entry in headers.ToArray())
            {
                var bounds = entry.Value;
                if (!bounds.Contains(e.Location)) continue;

                var target = entry.Key;

                // On a caption, a middle click requests closing even on a double click. Other
                // non-left buttons just activate.
                if (e.Button == MouseButtons.Middle)
                {
                    this.RequestClose(target);
                }
                else if (e.Button != MouseButtons.Left)
                {
                    this.ActivateDocument(target);
                }
                else if (CloseButtonBounds(entry.Value).Contains(e.Location))
                {
                    // The buttons act on single clicks only, so the second click of a double click
                    // does not repeat the action.
                    if (!dbl) this.RequestClose(target);
                }
                else if (MaximizeButtonBounds(entry.Value).Contains(e.Location))
                {
                    if (!dbl) this.ShowSingle(target);
                }
                else if (MinimizeButtonBounds(entry.Value).Contains(e.Location))
                {
                    if (!dbl) this.PlaceDocument(target);
                }
                else if (dbl)
                {
                    this.ShowSingle(target);
                }
                else
                {
                    this.ActivateDocument(target);
                }

                return;
            }
        }

        /// <summary>
        /// Only raises CloseRequested. The document stays in Charts until RemoveDocument is called.
        /// </summary>
        public void RequestClose(ChartPanel document)
        {
            CloseRequested?.Invoke(document);
        }
    }
}

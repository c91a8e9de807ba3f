/*
 * Passes chart input and program notifications to the custom indicator programs and hit-tests the
 * objects those programs draw. Mouse, wheel, key, edit and timer handlers turn events into a
 * numeric code and call NotifyCommand. NotifyCommand raises ActionInvoked, runs each custom
 * indicator through the result cache, and redraws once if any output reports a change.
 * ReentryDepth limits how deeply these calls can nest. Hit testing checks the main plot first and
 * then each indicator pane, and an inline TextBox edits text objects until Enter, Escape or loss
 * of focus ends it.
 */
#pragma warning disable CS0108 // member hides inherited member; missing new keyword

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Month names come from the invariant culture, so labels do not change with the user's
        /// locale.
        /// </summary>
        private static readonly string[] MonthNames = CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames;
        private static readonly JavaScriptSerializer JsonSerializer = new JavaScriptSerializer();

        private static readonly Font LabelFont = new Font(Resources.StringTable.GetString2414(), 10);
        /// <summary>
        /// Keys are compared without regard to case, so two keys that differ only in case share one
        /// cached image.
        /// </summary>
        private static readonly Dictionary<string, Image> ImageCache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds nine entries, the same count as PeriodScales, so one index can address both
        /// arrays.
        /// </summary>
        private static readonly string[] PeriodNames = new[] { Resources.StringTable.GetString2417(), Resources.StringTable.GetString2418(), Resources.StringTable.GetString2419(), Resources.StringTable.GetString2420(), Resources.StringTable.GetString2375(),
            Resources.StringTable.GetString2421(), Resources.StringTable.GetString2422(), Resources.StringTable.GetString2423(), Resources.StringTable.GetString2424() };
        /// <summary>
        /// Scales rise from one eighth to eight; 1.0 / 3.0 is computed in floating point rather
        /// than written as a rounded literal.
        /// </summary>
        private static readonly double[] PeriodScales = new[] { 0.125, 0.25, 1.0 / 3.0, 0.5, 1, 2, 3, 4, 8 };
        private static readonly Dictionary<string, int> NameIndex = new Dictionary<string, int>();
        /// <summary>
        /// Codes are not in key order, and 25 and 27 have no entry here. A collection initializer
        /// calls Add, so two equal keys would throw when the type initializes.
        /// </summary>
        private static readonly Dictionary<string, int> SeriesTypeCodes = new Dictionary<string, int>
        {
            { Resources.StringTable.GetString119(), 0 }, { Resources.StringTable.GetString120(), 1 }, { Resources.StringTable.GetString121(), 2 },
            { Resources.StringTable.GetString122(), 3 }, { Resources.StringTable.GetString124(), 5 }, { Resources.StringTable.GetString125(), 6 },
            { Resources.StringTable.GetString126(), 4 }, { Resources.StringTable.GetString127(), 19 }, { Resources.StringTable.GetString135(), 7 },
            { Resources.StringTable.GetString136(), 8 }, { Resources.StringTable.GetString137(), 9 }, { Resources.StringTable.GetString129(), 10 },
            { Resources.StringTable.GetString130(), 11 }, { Resources.StringTable.GetString131(), 12 }, { Resources.StringTable.GetString132(), 13 },
            { Resources.StringTable.GetString285(), 15 }, { Resources.StringTable.GetString133(), 14 }, { Resources.StringTable.GetString139(), 16 },
            { Resources.StringTable.GetString140(), 17 }, { Resources.StringTable.GetString141(), 18 }, { Resources.StringTable.GetString280(), 20 },
            { Resources.StringTable.GetString150(), 21 }, { Resources.StringTable.GetString151(), 23 }, { Resources.StringTable.GetString482(), 28 },
            { Resources.StringTable.GetString144(), 31 }, { Resources.StringTable.GetString145(), 32 }, { Resources.StringTable.GetString480(), 22 },
            { Resources.StringTable.GetString142(), 29 }, { Resources.StringTable.GetString143(), 30 }, { Resources.StringTable.GetString146(), 33 },
            { Resources.StringTable.GetString147(), 34 }, { Resources.StringTable.GetString478(), 37 }, { Resources.StringTable.GetString479(), 38 },
            { Resources.StringTable.GetString148(), 35 }, { Resources.StringTable.GetString149(), 36 }, { Resources.StringTable.GetString483(), 42 },
            { Resources.StringTable.GetString484(), 26 }, { Resources.StringTable.GetString485(), 24 }, { Resources.StringTable.GetString279(), 39 },
            { Resources.StringTable.GetString472(), 40 }, { Resources.StringTable.GetString473(), 41 }
        };
        /// <summary>
        /// Kept apart from ImageCache, with the same case-insensitive keys.
        /// </summary>
        private static readonly Dictionary<string, Image> ThumbnailCache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Applies one numeric setting code to Settings or its palette. Codes not listed are
        /// ignored. For flag codes, any nonzero value means enabled.
        /// </summary>
        private void ApplySetting(int code, double value)
        {
            ColorValue colorValue = new ColorValue { Value = value };
            bool enabled = value != 0;
            // The colour conversion is bound here but runs only in the palette cases that call it.
            Func<int> color = colorValue.ToArgb2;
            GrafikRenk palette = Settings.Renk;

            switch (code)
            {
                // 0 and 2 each select their own string, and every other value, such as 1 or -1,
                // selects the third.
                case 11: Settings.Tur = value == 0 ? Resources.StringTable.GetString257() : value == 2 ? Resources.StringTable.GetString261() : Resources.StringTable.GetString259(); break;
                case 27: Settings.Izgara = enabled; break;
                case 28: Settings.Hacim = enabled; break;
                case 23: Settings.BidCizgi = enabled; break;
                case 24: Settings.AskCizgi = enabled; break;
                case 22: Settings.OHLC = enabled; break;
                case 26: Settings.DonemAyirici = enabled; break;
                case 14: Settings.OtoKaydir = enabled; break;
                case 13: Settings.Kaydirma = enabled; break;
                case 52: Settings.IslemSeviyeleri = enabled; break;
                case 21: Settings.Ticker = enabled; break;
                // A percentage is turned into a fraction clamped to 0.1–0.5; for example 25 gives
                // 0.25, 80 gives 0.5 and 5 gives 0.1.
                case 101: Settings.KaydirmaOran = Math.Max(0.1, Math.Min(0.5, value / 100.0)); break;
                // The value is truncated and then clamped, so 3.7 gives 3 and -2 gives 0, never
                // more than MaxScale.
                case 17: Settings.Olcek = Math.Max(0, Math.Min(MaxScale, (int)value)); break;
                case 39: palette.Zemin = color(); break;
                case 40: palette.OnPlan = color(); break;
                case 41: palette.Izgara = color(); break;
                case 43: palette.CubukYukari = color(); break;
                case 44: palette.CubukAsagi = color(); break;
                case 46: palette.BogaMum = color(); break;
                case 47: palette.AyiMum = color(); break;
                case 45: palette.Cizgi = color(); break;
                case 42: palette.Hacim = color(); break;
                case 48: palette.BidCizgi = color(); break;
                case 49: palette.AskCizgi = color(); break;
                case 51: palette.StopSeviye = color(); break;
            }
        }

        /// <summary>
        /// Passes one event code with its parameters to every custom indicator program. Codes used
        /// in this file: 0 key, 1 object click, 3 text commit, 4 plot click, 9 hold timer, 10 mouse
        /// move, 11 wheel.
        /// </summary>
        public void NotifyCommand(int code, long param1, double param2, string name, string extra)
        {
            if (ReentryDepth > 8) return;  // rekürsif kuyruk patlamasını sınırla
            // Depth is checked before the increment, so up to nine calls can be active at once,
            // and deeper calls are dropped silently.
            ReentryDepth++;
            try
            {
            // Raised for every accepted command, before any program runs and even when no custom
            // indicator exists. A null name becomes a fixed resource string, here and in the call
            // below.
            ActionInvoked?.Invoke(code, param1, param2, name ?? Resources.StringTable.GetString18(), extra);

            bool changed = false;
            // Loops over a copy, so changes to the indicator collection made while outputs are
            // handled do not affect this pass.
            foreach (GostergeAyar indicator in Settings.Gostergeler.ToList())
            {
                if (!IndicatorCatalog.IsCustom(indicator)) continue;
                ProgramCikti output = global::App.ResultCache.RunProgram(indicator, code, param1, param2, name ?? Resources.StringTable.GetString18(), extra, LiveFeed);
                if (output == null) continue;
                OnProgramOutput(indicator, output);
                if (output.Degisti) changed = true;
            }
            // Invalidates at most once, after all programs have run, however many of them reported
            // a change.
            if (changed) Invalidate();
            }
            finally { ReentryDepth--; }
        }

        /// <summary>
        /// Returns the topmost object under the point and sets area to the rectangle the object was
        /// tested in. The main plot is checked before the indicator panes, so where they overlap
        /// the plot wins. With no series or no bars it returns null and leaves area as plotBounds.
        /// </summary>
        private PNesne HitTestObject(Point location, out Rectangle area)
        {
            area = plotBounds;
            if (Series == null || Series.Bars.Count == 0) return null;
            if (plotBounds.Contains(location))
            {
                List<PNesne> objects = CollectObjects();
                // Walks the list backward, so an object later in the list is found before an
                // earlier one at the same spot.
                for (int i = objects.Count - 1; i >= 0; i--)
                {
                    if (IsPointOnObject(objects[i], plotBounds, PriceToY, location)) return objects[i];
                }
            }
            foreach (KeyValuePair<Rectangle, GostergeAyar> entry in indicatorPanels)
            {
                // Only panes of custom indicators are searched, and each needs a cached result
                // with objects and a recorded value range.
                if (!entry.Key.Contains(location) || entry.Value == null || !IndicatorCatalog.IsCustom(entry.Value)) continue;
                OzelSonuc result = global::App.ResultCache.GetCachedResult(entry.Value);
                if (result == null || result.Nesneler == null || !indicatorRanges.TryGetValue(entry.Value, out double[] range)) continue;
                // range[0] is the low end of the pane and range[1] the high end, the same layout
                // RangeMapper reads.
                LinearScale scale = new LinearScale { Bounds = entry.Key, Min = range[0], Max = range[1] };
                Func<double, float> toY = scale.ValueToY;
                for (int i = result.Nesneler.Length - 1; i >= 0; i--)
                {
                    // Objects with a Pencere of zero or less are skipped in panes; those are
                    // handled through the main plot.
                    if (result.Nesneler[i].Pencere <= 0) continue;
                    if (IsPointOnObject(result.Nesneler[i], entry.Key, toY, location)) { area = entry.Key; return result.Nesneler[i]; }
                }
            }
            return null;
        }

        /// <summary>
        /// Places an anchored object from its offsets (keys 102 and 103) and corner flags. Text
        /// (Tur 23) is measured and aligned around the anchor. Every other type gets a box whose
        /// top-left corner is the offset point, even when measured from the right or bottom.
        /// </summary>
        private RectangleF GetObjectBounds(PNesne item, Rectangle area)
        {
            ReadFlags(item, out bool fromRight, out bool fromBottom);
            float offsetX = (float)item.Int(102, 0);
            float offsetY = (float)item.Int(103, 0);
            if (item.Tur == 23)
            {
                PointF anchor = new PointF(fromRight ? area.Right - offsetX : area.Left + offsetX, fromBottom ? area.Bottom - offsetY : area.Top + offsetY);
                // Key 1009 overrides alignment when present. Otherwise, when Dil is 4, alignment
                // follows the corner: right-bottom 4, right-top 6, left-bottom 2, left-top 0. In
                // all other cases it is 0.
                int alignment = item.I.ContainsKey(PNesne.Anahtar(1009, 0)) ? (int)item.Int(1009, 0) : (item.Dil == 4 ? (fromRight ? (fromBottom ? 4 : 6) : (fromBottom ? 2 : 0)) : 0);
                Size size = TextRenderer.MeasureText(item.Str(1003, Resources.StringTable.GetString2392()), ReadFont(item, 10), Size.Empty, TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
                return new RectangleF(AlignText(alignment, anchor, size), size);
            }
            // Width defaults to 100 and height to 50 for Tur 28 or 20 for others, each at least 1
            // pixel.
            float width = Math.Max(1, item.Int(1010, 100));
            float height = Math.Max(1, item.Int(1011, item.Tur == 28 ? 50 : 20));
            if (item.Tur == 24)
            {
                Image image = LoadImageFor(item);
                // An image that loads replaces the configured size with its own pixel size.
                if (image != null) { width = image.Width; height = image.Height; }
            }
            // With area.Right 500, offsetX 120 and width 100, a right-anchored box spans x 380 to
            // 480.
            return new RectangleF((fromRight ? area.Right - offsetX : area.Left + offsetX), (fromBottom ? area.Bottom - offsetY : area.Top + offsetY), width, height);
        }

        /// <summary>
        /// Decides whether a point hits an object, using a pixel tolerance for each shape. toY maps
        /// prices into the area being tested, so the same code serves the plot and the panes.
        /// </summary>
        private bool IsPointOnObject(PNesne item, Rectangle area, Func<double, float> toY, Point location)
        {
            if (!IsObjectVisible(item)) return false;
            switch (item.Tur)
            {
                case 23: case 24: case 25: case 27: case 28:
                    RectangleF bounds = GetObjectBounds(item, area);
                    return bounds.Contains(location);
                // Horizontal lines hit within 4 pixels vertically, and vertical lines (case 0)
                // within 4 pixels horizontally.
                case 1: return Math.Abs(location.Y - toY(item.P[0])) <= 4;
                case 0: return Math.Abs(location.X - TimeToX(area, item.T[0])) <= 4;
                case 2: case 3: case 39:
                    PointF start = new PointF(TimeToX(area, item.T[0]), toY(item.P[0]));
                    PointF end = new PointF(TimeToX(area, item.T[1]), toY(item.P[1]));
                    float dx = end.X - start.X, dy = end.Y - start.Y, lengthSquared = dx * dx + dy * dy;
                    // A segment shorter than one pixel is treated as a point and hit by Manhattan
                    // distance of 4 or less.
                    if (lengthSquared < 1) return Math.Abs(location.X - start.X) + Math.Abs(location.Y - start.Y) <= 4;
                    // t is the position of the click projected onto the segment, where 0 is the
                    // start and 1 is the end.
                    float t = ((location.X - start.X) * dx + (location.Y - start.Y) * dy) / lengthSquared;
                    // When Dil is 4, key 10 controls extension and defaults to extended. Otherwise
                    // key 1016 does and defaults to not extended.
                    bool extended = item.Dil == 4 ? item.Int(10, 1) != 0 : item.Int(1016, 0) != 0;
                    // t below 0 is always rejected, so an extended line reaches only beyond its
                    // second point.
                    if (t < 0 || (!extended && t > 1)) return false;
                    float projX = start.X + t * dx, projY = start.Y + t * dy;
                    // A distance of up to 4 pixels counts as a hit. From (0,0) to (10,0), a click
                    // at (5,3) gives t 0.5 and distance squared 9, a hit. A click at (15,0) gives
                    // t 1.5, a hit only when extended.
                    return (location.X - projX) * (location.X - projX) + (location.Y - projY) * (location.Y - projY) <= 16;
                case 5: case 10: case 16: case 17: case 18:
                    float x1 = TimeToX(area, item.T[0]), x2 = TimeToX(area, item.T[1]), y1 = toY(item.P[0]), y2 = toY(item.P[1]);
                    // Box-like shapes hit anywhere inside the rectangle spanned by their two
                    // points, widened by 3 pixels on every side.
                    return RectangleF.FromLTRB(Math.Min(x1, x2) - 3, Math.Min(y1, y2) - 3, Math.Max(x1, x2) + 3, Math.Max(y1, y2) + 3).Contains(location);
                case 21: case 26:
                    PointF labelPoint = new PointF(TimeToX(area, item.T[0]), toY(item.P[0]));
                    return Math.Abs(location.X - labelPoint.X) <= 40 && Math.Abs(location.Y - labelPoint.Y) <= 10;
                default:
                    // Markers of Tur 22 and 29–38 use a tolerance of 8 pixels across and 10 pixels
                    // down. Any other type never hits.
                    if ((item.Tur >= 29 && item.Tur <= 38) || item.Tur == 22)
                    {
                        PointF markerPoint = new PointF(TimeToX(area, item.T[0]), toY(item.P[0]));
                        return Math.Abs(location.X - markerPoint.X) <= 8 && Math.Abs(location.Y - markerPoint.Y) <= 10;
                    }
                    return false;
            }
        }

        /// <summary>
        /// Records the press for HandleMouseUp whatever the button. It returns true only for a left
        /// press on an object of Tur 24, 25, 27 or 28, which is then kept as pressedObject.
        /// </summary>
        private bool HandleMouseDown(MouseEventArgs e)
        {
            MouseDownLeft = e.Button == MouseButtons.Left;
            MouseDownLocation = e.Location;
            pressedObject = null;
            if (e.Button != MouseButtons.Left || !HasIndicators()) return false;
            PNesne hit = HitTestObject(e.Location, out Rectangle _);
            if (hit == null) return false;
            if (hit.Tur == 25 || hit.Tur == 27 || hit.Tur == 28 || hit.Tur == 24)
            {
                pressedObject = hit;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A left click counts only if the pointer moved 3 pixels or less on each axis, no label is
        /// pending and indicators exist. Every path clears pressedObject.
        /// </summary>
        private void HandleMouseUp(MouseEventArgs e)
        {
            if (!MouseDownLeft || e.Button != MouseButtons.Left) return;
            MouseDownLeft = false;
            if (Math.Abs(e.X - MouseDownLocation.X) > 3 || Math.Abs(e.Y - MouseDownLocation.Y) > 3 || PendingLabel != null || !HasIndicators())
            {
                pressedObject = null;
                return;
            }
            // Coordinates are sent relative to the plot's top-left corner.
            long x = e.X - plotBounds.Left;
            double y = e.Y - plotBounds.Top;
            // The object pressed at mouse-down is used in preference to a new hit test at the
            // release point.
            PNesne clicked = pressedObject ?? HitTestObject(e.Location, out Rectangle _);
            pressedObject = null;
            if (clicked != null)
            {
                NotifyCommand(1, x, y, clicked.Ad, null);
                if (clicked.Tur == 27 && clicked.Int(1021, 0) == 0) BeginTextEdit(clicked);        // metin düzenlemesi
            }
            // The plot click is sent for every accepted click, after the object click when there
            // is one.
            NotifyCommand(4, x, y, Resources.StringTable.GetString18(), null);
        }

        /// <summary>
        /// Runs only when bit 1 of CombineFlags is set, and sends at most one move every 30
        /// milliseconds. The timestamp is updated only when a move is sent.
        /// </summary>
        private void NotifyMouseMove(MouseEventArgs e)
        {
            int flags = CombineFlags();
            if ((flags & 1) == 0) return;
            if ((DateTime.UtcNow - LastMouseMoveTime).TotalMilliseconds < 30) return;   // osilasyon damgalarını seyrelt
            LastMouseMoveTime = DateTime.UtcNow;
            // Packs buttons and modifiers as left 1, right 2, Shift 4, Ctrl 8, middle 16; a left
            // drag with Shift is sent as the string "5".
            int buttons = (e.Button.HasFlag(MouseButtons.Left) ? 1 : 0) | (e.Button.HasFlag(MouseButtons.Right) ? 2 : 0)
                | ((ModifierKeys & Keys.Shift) != 0 ? 4 : 0) | ((ModifierKeys & Keys.Control) != 0 ? 8 : 0)
                | (e.Button.HasFlag(MouseButtons.Middle) ? 16 : 0);
            NotifyCommand(10, e.X - plotBounds.Left, e.Y - plotBounds.Top, buttons.ToString(), null);
        }

        private void HandleMouseWheel(MouseEventArgs e)
        {
            // Runs only when bit 8 of CombineFlags is set.
            if ((CombineFlags() & 8) == 0) return;
            long x = e.X - plotBounds.Left, y = e.Y - plotBounds.Top;
            // x goes in the low 16 bits and y in the next 16, so x 10 and y 20 give 1310730. A
            // negative coordinate is masked to its 16-bit two's complement form.
            NotifyCommand(11, (x & 0xFFFF) | ((y & 0xFFFF) << 16), e.Delta, Resources.StringTable.GetString18(), null);
        }

        private void HandleKeyDown(KeyEventArgs e)
        {
            if (!HasIndicators() || EditBox != null) return;
            // Keys modifier bits start at bit 16, so Shift gives 1, Ctrl 2 and Alt 4; Ctrl+Shift
            // is sent as "3". Keys are not passed on while the text editor is open.
            NotifyCommand(0, e.KeyValue, 1, ((int)e.Modifiers >> 16).ToString(), null);
        }

        private void BeginTextEdit(PNesne item)
        {
            // Any editor already open is closed without committing, so only one exists at a time.
            EndTextEdit(false);
            // The bounds are always taken within plotBounds, even for objects that live in a pane.
            Rectangle bounds = Rectangle.Round(GetObjectBounds(item, plotBounds));
            EditingObject = item;
            EditBox = new TextBox
            {
                Bounds = bounds, Text = item.Str(1003, Resources.StringTable.GetString18()), Font = ReadFont(item, 10), BorderStyle = BorderStyle.FixedSingle,
                BackColor = ReadColor(item, 1012, (int)ColorTranslator.ToWin32(Color.White)),
                ForeColor = ReadColor(item, 6, (int)ColorTranslator.ToWin32(Color.Black))
            };
            EditBox.KeyDown += OnEditKeyDown;
            EditBox.LostFocus += OnEditLostFocus;
            Controls.Add(EditBox);
            // The box takes focus before its text is selected, so typing replaces the whole text.
            EditBox.Focus();
            EditBox.SelectAll();
        }

        /// <summary>
        /// Closes the editor and, when commit is true, sends its text with the object's name as
        /// command 3.
        /// </summary>
        private void EndTextEdit(bool commit)
        {
            TextBox editor = EditBox;
            PNesne item = EditingObject;
            if (editor == null) return;
            // The fields are cleared before the control is removed. A re-entrant call, such as one
            // from the LostFocus handler while the box is removed, then finds EditBox null and
            // returns.
            EditBox = null;
            EditingObject = null;
            // The text is read before Dispose, so it is still available for the command below.
            string text = editor.Text;
            Controls.Remove(editor);
            editor.Dispose();
            if (commit && item != null) NotifyCommand(3, 0, 0, item.Ad, text);
            // Focus returns to the chart, so its own key handling starts again.
            Focus();
        }

        private void OnEditKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The key press is suppressed, so the Enter or Escape character never reaches the
                // text box.
                e.SuppressKeyPress = true;
                EndTextEdit(true);
                return;
            }
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                EndTextEdit(false);
            }
        }

        private void OnEditLostFocus(object sender, EventArgs e)
        {
            // Losing focus commits, so clicking elsewhere keeps what was typed.
            EndTextEdit(true);
        }

        private void OnHoldTimerTick(object sender, EventArgs e)
        {
            // The timer stops before notifying, so each start produces only one command 9.
            ReleaseTimer.Stop();
            NotifyCommand(9, 0, 0, Resources.StringTable.GetString18(), null);
        }

        /// <summary>
        /// Finds the first object with this exact name and returns the centre of its bounds in
        /// plotBounds, truncated to whole pixels. Returns null when no object matches.
        /// </summary>
        internal Point? FindObjectCenter(string name)
        {
            foreach (PNesne item in CollectObjects())
            {
                if (item.Ad != name) continue;
                RectangleF bounds = GetObjectBounds(item, plotBounds);
                return new Point((int)(bounds.X + bounds.Width / 2), (int)(bounds.Y + bounds.Height / 2));
            }
            return null;
        }

        internal void SimulateClick(Point location)
        {
            // Press and release happen at the same point, so the movement check in HandleMouseUp
            // passes.
            this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
            this.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, location.X, location.Y, 0));
        }

        /// <summary>
        /// Returns false when no editor is open. Otherwise it replaces the editor's text and
        /// commits it as if Enter were pressed.
        /// </summary>
        internal bool CommitText(string text)
        {
            if (EditBox == null) return false;
            EditBox.Text = text;
            EndTextEdit(true);
            return true;
        }

        private bool ShouldShowIndicator(GostergeAyar indicator)
        {
            // Uses the same test as IsIndicatorEnabled.
            return IndicatorCatalog.GetInfo(indicator).SeparatePane && IsIndicatorVisible(indicator);
        }

        private void OnVolumeChanged(object sender, EventArgs e)
        {
            // While IsSyncing is set, changes to the input do not update Volume.
            if (IsSyncing == false)
            {
                Volume = (double)(VolumeInput.Value / VolumeDivisor);
            }
        }

        private void OnSellClicked(object sender, EventArgs e)
        {
            // false marks a sell and true a buy; both pass GetVolume's current value.
            if (TradeRequested != null) TradeRequested(this, false, GetVolume());
        }

        private void OnBuyClicked(object sender, EventArgs e)
        {
            if (TradeRequested != null) TradeRequested(this, true, GetVolume());
        }

        private void OnGripPaint(object sender, PaintEventArgs e)
        {
            // The border is drawn one pixel inside the panel's width and height so it stays
            // visible.
            using (Pen border = new Pen(GripBorderColor)) e.Graphics.DrawRectangle(border, 0, 0, TradePanel.Width - 1, TradePanel.Height - 1);
            using (SolidBrush dots = new SolidBrush(GripDotColor))
            {
                // Draws five rows (y 8, 13, 18, 23, 28) in two columns, ten dots of 2 by 2 pixels.
                for (int y = 8; y <= 28; y += 5)
                {
                    e.Graphics.FillRectangle(dots, 4, y, 2, 2);
                    e.Graphics.FillRectangle(dots, 8, y, 2, 2);
                }
            }
        }

        private void OnGripMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            IsDragging = true;
            // The start point is stored in screen coordinates, so moving the panel does not change
            // the measured offset.
            DragStartScreen = TradePanel.PointToScreen(e.Location);
            DragStartOrigin = TradePanel.Location;
        }

        private void OnGripMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragging) return;
            Point screen = TradePanel.PointToScreen(e.Location);
            // The panel moves by the screen offset. Start (100,100), origin (20,30) and current
            // (130,90) give (50,20).
            PositionPanel(new Point(DragStartOrigin.X + (screen.X - DragStartScreen.X), DragStartOrigin.Y + (screen.Y - DragStartScreen.Y)));
        }

        private void OnGripMouseUp(object sender, MouseEventArgs e)
        {
            if (!IsDragging) return;
            IsDragging = false;
            // Raised once when the drag ends, with the final location.
            if (TradePanelMoved != null) TradePanelMoved(this, TradePanel.Location);
        }

        private void OnGripLayoutChanged(object sender, EventArgs e)
        {
            // The current position is applied again through PositionPanel, but only while the
            // panel is visible.
            if (TradePanel.Visible) PositionPanel(TradePanel.Location);
        }

        private string FormatValue(double value)
        {
            // With no instrument, the value is formatted with a fixed pattern in the invariant
            // culture.
            return Instrument == null ? value.ToString(Resources.StringTable.GetString2337(), CultureInfo.InvariantCulture) : Instrument.FormatPrice(value);
        }

        private static string FormatPair(KeyValuePair<string, string> pair) { return pair.Key + Resources.StringTable.GetString1435() + pair.Value; }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            ShowTooltip();
        }

        private void OnRedrawTimerDisposed(object sender, EventArgs e)
        {
            RedrawTimer.Dispose();
        }

        private static bool IsNotNull(PNesne item) { return item != null; }

        private static bool HasPositiveWeight(GostergeAyar indicator) { return indicator.PencereAgirlik > 0; }

        private static double GetWeight(GostergeAyar indicator) { return indicator.PencereAgirlik; }

        private bool IsIndicatorEnabled(GostergeAyar indicator)
        {
            return IndicatorCatalog.GetInfo(indicator).SeparatePane && IsIndicatorVisible(indicator);
        }

        private static string FormatPair(KeyValuePair<string, object[]> pair)
        {
            // Needs at least six values in the array; they are joined after the key with the same
            // separator.
            return pair.Key + Resources.StringTable.GetString1435() + pair.Value[0] + Resources.StringTable.GetString609() + pair.Value[1] + Resources.StringTable.GetString609() + pair.Value[2] + Resources.StringTable.GetString609() + pair.Value[3] + Resources.StringTable.GetString609() + pair.Value[4] + Resources.StringTable.GetString609() + pair.Value[5];
        }

        /// <summary>
        /// Drops alpha and packs the colour as 0x00BBGGRR; ARGB 0xFF112233 gives 0x332211.
        /// </summary>
        private static int ToWin32Color(int argb)
        {
            Color color = Color.FromArgb(argb);
            return color.R | (color.G << 8) | (color.B << 16);
        }

        private static class GdiNative
        {
            private static readonly Dictionary<long, IntPtr> PenCache = new Dictionary<long, IntPtr>();

            [DllImport("gdi32.dll")]
            public static extern IntPtr CreatePen(int style, int width, int color);

            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

            [DllImport("gdi32.dll")]
            public static extern bool MoveToEx(IntPtr hdc, int x, int y, IntPtr previous);

            [DllImport("gdi32.dll")]
            public static extern bool LineTo(IntPtr hdc, int x, int y);

            [DllImport("gdi32.dll")]
            public static extern int SetBkMode(IntPtr hdc, int mode);

            public static IntPtr GetPen(Color color, bool dashed)
            {
                // The Win32 colour is shifted left one bit to leave room for the dashed flag, so
                // each colour and style pair has its own key.
                long key = ((long)System.Drawing.ColorTranslator.ToWin32(color) << 1) | (dashed ? 1L : 0L);
                // A pen is created the first time a colour and style pair is seen, and the same
                // handle is returned after that.
                if (!PenCache.TryGetValue(key, out IntPtr pen)) { pen = CreatePen(dashed ? 2 : 0, 1, System.Drawing.ColorTranslator.ToWin32(color)); PenCache[key] = pen; }
                return pen;
            }
        }
        private sealed class PriceAxis
        {
            public IndicatorInfo Model;
            public double MinValue, MaxValue;
            public ChartPanel Owner;
            public Rectangle Bounds;
            public GostergeAyar Indicator;

            /// <summary>
            /// Maps a value into the bounds with a 2-pixel margin: MaxValue goes to Top+2 and
            /// MinValue to Bottom-2. With Top 100, Height 104, range 0–50, the value 25 maps to
            /// 152.
            /// </summary>
            public float ToY(double value)
            {
                return (float)(Bounds.Top + 2 + (MaxValue - value) / (MaxValue - MinValue) * (Bounds.Height - 4));
            }

            public string FormatLabel(double value)
            {
                // Checks run in order: one indicator type gets whole numbers, then large values or
                // models with a set Max get a fixed pattern. A supported type with an instrument
                // gets a pattern with Decimals+2 appended, so Decimals 5 adds 7.
                return Indicator.Tur == Resources.StringTable.GetString2079() ? ((long)value).ToString(CultureInfo.InvariantCulture) :
                    (Math.Abs(value) >= 100 || Model.Max.HasValue ? value.ToString(Resources.StringTable.GetString793(), CultureInfo.InvariantCulture) :
                    (Owner.Instrument != null && ChartPanel.IsSupportedType(Indicator.Tur) ? value.ToString(Resources.StringTable.GetString2403() + (Owner.Instrument.Decimals + 2), CultureInfo.InvariantCulture) :
                    value.ToString(Resources.StringTable.GetString793(), CultureInfo.InvariantCulture)));
            }
        }
        private sealed class ColorShade
        {
            public Color BaseColor;
            public Color Shade(int amount)
            {
                // Adds the amount to each channel, capped at 255. A result below zero makes
                // Color.FromArgb throw.
                return Color.FromArgb(Math.Min(255, BaseColor.R + amount), Math.Min(255, BaseColor.G + amount), Math.Min(255, BaseColor.B + amount));
            }
        }
        private sealed class ChartFrame
        {
            public ChartPanel Chart;
            public Rectangle Area;
        }
        private sealed class CurveClosure
        {
            public ChartFrame Frame;
            public double Scale, Offset;

            public float ToPixel(float x)
            {
                // The pixel x is truncated to a bar index, the line Offset + Scale × index is
                // evaluated, and the result is mapped to a price Y.
                return (float)Frame.Chart.PriceToY(this.Offset + this.Scale * Frame.Chart.XToIndex(Frame.Area, (int)x));
            }
        }
        private sealed class TooltipFormatter
        {
            public Func<double, string> Formatter;
            public double Divisor;
            public CultureInfo Culture;
            public ChartPanel Owner;
            public NesneAyar Settings;

            public string FormatTooltip(double value)
            {
                // Works on the absolute value. The percentage is measured against Settings.P1, so
                // -30 with P1 200 gives 15, and a fallback string is used when P1 is zero.
                return Formatter(Math.Abs(value)) + Resources.StringTable.GetString172() + (Math.Abs(value) / Divisor).ToString(Resources.StringTable.GetString1043(), Culture)
                    + Resources.StringTable.GetString4819() + (Settings.P1 != 0 ? (Math.Abs(value) / Settings.P1 * 100).ToString(Resources.StringTable.GetString793(), Culture) : Resources.StringTable.GetString592()) + Resources.StringTable.GetString4820();
            }
        }
        private sealed class RangeMapper
        {
            public double[] Range;
            public Rectangle Bounds;

            public float ToPixelY(double value)
            {
                // Range[0] is the low end and Range[1] the high end, with the same 2-pixel margin
                // as PriceAxis.ToY.
                return (float)(Bounds.Top + 2 + (Range[1] - value) / (Range[1] - Range[0]) * (Bounds.Height - 4));
            }
        }
        private sealed class XTransform
        {
            public double Offset;
            public ChartPanel Owner;

            public long Transform(long time)
            {
                // Shifts a time by Offset bars by converting it to a bar index and back again.
                return Owner.IndexToTime(Owner.TimeToIndex(time) + Offset);
            }
        }
        private sealed class IndicatorWriter
        {
            public PNesne Target;

            public void SetValue(int key, long value)
            {
                // Writes the key with sub-index 0, replacing any earlier value.
                Target.I[PNesne.Anahtar(key, 0)] = value;
            }
        }
        private sealed class PendingCommands
        {
            public List<KeyValuePair<int, string>> Items;
            public ChartPanel Owner;

            public void ReplayAll()
            {
                // Replays commands in list order with zero parameters and no extra text. Each goes
                // through NotifyCommand, so its depth limit applies.
                foreach (KeyValuePair<int, string> item in Items) Owner.NotifyCommand(item.Key, 0, 0, item.Value, null);
            }
        }
        private sealed class TargetMatcher
        {
            public PNesne Target;

            public bool MatchesTarget(NesneAyar setting)
            {
                // String equality here is ordinal and case-sensitive.
                return setting.Ad == Target.Ad;
            }
        }
        private sealed class NameMatcher
        {
            public string Name;

            public bool MatchesName(NesneAyar setting)
            {
                return setting.Ad == Name;
            }
        }
        private sealed class RenderArgs
        {
            public ChartPanel Owner;
            public Rectangle Area;
            public GostergeAyar Indicator;
        }
        private sealed class CustomDrawHolder
        {
            public OzelCizim Drawer;
        }
        private sealed class ColorLookup
        {
            public CustomDrawHolder DrawerHolder;
            public RenderArgs Args;
            public int Offset;
            public Color FallbackColor;

            public Color ColorAt(int index)
            {
                // The fallback colour is used when there is no index array, the index is out of
                // range or the stored index is NaN. Otherwise the stored double is truncated to a
                // colour index.
                return DrawerHolder.Drawer.RenkIdx == null || index < 0 || index >= DrawerHolder.Drawer.RenkIdx.Length || double.IsNaN(DrawerHolder.Drawer.RenkIdx[index])
                    ? FallbackColor : ChartPanel.ResolveLineColor(Args.Indicator, DrawerHolder.Drawer, (int)DrawerHolder.Drawer.RenkIdx[index]);
            }

            public float ValueAt(int index)
            {
                // The index is shifted by Offset before BarX is computed, so this returns a
                // horizontal bar position.
                return Args.Owner.BarX(Args.Area, index + Offset);
            }
        }
    }
}

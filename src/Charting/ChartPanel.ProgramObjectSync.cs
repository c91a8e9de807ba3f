/*
 * Handles the chart panel's keyboard input and keeps user-drawn objects in sync between their
 * stored settings (NesneAyar) and the runtime objects (PNesne) that indicator programs see. It
 * also draws the custom plots those programs return. RebuildVisibleObjects turns settings into
 * runtime objects through ToRuntimeObject and caches them under a combined signature string. It
 * also compares per-name signatures with the previous pass and queues change commands.
 * ApplyProgramOutput runs the other way: it copies program-written objects back through WriteBack,
 * removes deleted ones, and clears lastSignature and previousObjects2 so the next rebuild starts
 * fresh. DrawSeries renders each OzelCizim in an OzelSonuc, using the ResolveLine* helpers and
 * ToDashStyle to pick pen settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Subscribers are combined into one multicast delegate, so each added handler runs once
        /// per accepted key, in the order added.
        /// </summary>
        public void AddKeyPressed(Action<ChartPanel, char> handler)
        {
            keyPressListeners += handler;
        }

        /// <summary>
        /// Removing a handler that was never added leaves the delegate unchanged.
        /// </summary>
        public void RemoveKeyPressed(Action<ChartPanel, char> handler)
        {
            keyPressListeners -= handler;
        }

        /// <summary>
        /// Listeners only receive plain typed characters, so shortcuts pass through to the rest of
        /// the form.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Stops when an earlier handler already consumed the key or nobody is listening, and
            // also while Ctrl or Alt is held, so key combinations are not treated as typed text.
            if (e.Handled || keyPressListeners == null || (ModifierKeys & (Keys.Control | Keys.Alt)) != Keys.None) return;
            char key = e.KeyChar;
            // Only space, letters and digits are forwarded; punctuation and control characters
            // such as backspace go back to normal processing.
            if (key != ' ' && !char.IsLetterOrDigit(key)) return;
            // The key is marked handled before listeners run, so it stays consumed even if a
            // listener throws.
            e.Handled = true;
            keyPressListeners(this, key);
        }

        /// <summary>Ok tuşları bu kontrol odaktayken OnKeyDown'a ulaşsın.</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            // Without this override, arrow keys move focus to the next control and never reach
            // OnKeyDown's scrolling cases.
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // HandleKeyDown sees every key, including Ctrl+Z and keys this switch ignores, and it
            // runs before the switch below.
            HandleKeyDown(e);
            // Ctrl+Z is checked before the switch so Undo runs instead of any plain Z handling
            // below.
            if (e.Control && e.KeyCode == Keys.Z)
            {
                Undo();
                e.Handled = true;
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Left:  ScrollByIndex(-1); break;
                case Keys.Right: ScrollByIndex(1); break;
                // Page keys scroll by the number of bars that fit in the control's width. For
                // example, Width 800 and step width 8 scroll 100 bars; a result of 0 is raised to
                // 1 so the key always moves.
                case Keys.PageUp:   ScrollByIndex(-Math.Max(1, Width / GetStepWidth())); break;
                case Keys.PageDown: ScrollByIndex(Math.Max(1, Width / GetStepWidth())); break;
                // Home puts the hover on the bar one screen-width from the start, capped at the
                // last bar. With 500 bars, Width 800 and step 8, hoverIndex becomes 100; with no
                // series it becomes 0. LoadMore is then asked for more data.
                case Keys.Home:   { hoverIndex = Math.Min((Series != null ? Series.Bars.Count - 1 : 0), Math.Max(0, Width / GetStepWidth())); if (Series != null) Series.LoadMore(); Invalidate(); } break;
                case Keys.End:  ClearHover(); break;
                case Keys.Delete:
                    // With nothing selected, Delete returns early without setting Handled, so the
                    // key stays available to other handlers.
                    if (SelectedObject == null) return;
                    RemoveObject(SelectedObject);
                    break;
                case Keys.Back: RemoveLastObject(); break;
                // Escape cancels every transient mode in turn: measuring (also releasing mouse
                // capture), crosshair mode, a pending label tool and any drag in progress.
                case Keys.Escape:
                    if (IsMeasuring) { IsMeasuring = false; Capture = false; }
                    // The cursor is reset only when it matches the value LoadCustomCursor returns,
                    // so a cursor set by other code is left alone.
                    if (CrosshairMode && Cursor == LoadCustomCursor())
                        Cursor = System.Windows.Forms.Cursors.Default;
                    CrosshairMode = false;
                    if (this.PendingLabel != null)
                        ResetTool();
                    DraggedObject = null;
                    Invalidate();
                    break;
                case Keys.Add: case Keys.Oemplus: ChangeScale(1); break;
                case Keys.Subtract: case Keys.OemMinus: ChangeScale(-1); break;
                case Keys.F12: MoveHoverNext(); break;
                // Keys not listed return here without setting Handled.
                default: return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Renders the control as it currently looks into a new bitmap, which the caller owns and
        /// must dispose.
        /// </summary>
        public Bitmap CaptureBitmap()
        {
            // Bitmap needs a positive size, so a collapsed control still yields a 1x1 image
            // instead of failing.
            Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }

        /// <summary>
        /// Converts a .NET ARGB colour into a packed value with red in the low byte, green in the
        /// next and blue in the third. For example, ARGB 0xFF112233 gives 0x332211. A fully
        /// transparent colour becomes -1, which ToArgbColor maps back to transparent.
        /// </summary>
        private static int ToRgbValue(int argb)
        {
            Color color = Color.FromArgb(argb);
            if (color.A == 0)
                return -1;
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// Reverses ToRgbValue: a negative value gives Color.Transparent, and any other value is
        /// unpacked with alpha forced to 255. A partly transparent colour therefore comes back
        /// fully opaque after a round trip.
        /// </summary>
        private static int ToArgbColor(long rgb)
        {
            if (rgb < 0)
            {
                Color transparent = Color.Transparent;
                return transparent.ToArgb();
            }
            // Only the low three bytes are used. For example, 0x332211 gives R=0x11, G=0x22 and
            // B=0x33.
            Color color = Color.FromArgb(255, (int)(rgb & 0xFF), (int)((rgb >> 8) & 0xFF), (int)((rgb >> 16) & 0xFF));
            return color.ToArgb();
        }

        /// <summary>
        /// Builds the runtime object a program sees from one stored drawing setting. It returns
        /// null when the setting's type is not in SeriesTypeCodes, and callers filter those nulls
        /// out.
        /// </summary>
        private static PNesne ToRuntimeObject(NesneAyar setting)
        {
            int typeCode;
            var writer = new IndicatorWriter();
            if (!SeriesTypeCodes.TryGetValue(setting.Tur ?? Resources.StringTable.GetString18(), out typeCode))
                return null;
            writer.Target = new PNesne
            {
                Ad = setting.Ad ?? Resources.StringTable.GetString18(), Tur = typeCode, Kullanici = true, Dil = 5
            };
            // Settings keep times 1000 times larger than the runtime object does. Integer division
            // truncates, so 5999 becomes 5, and WriteBack turns that into 5000.
            writer.Target.T[0] = setting.T1 / 1000L;
            writer.Target.T[1] = setting.T2 / 1000L;
            writer.Target.T[2] = setting.T3 / 1000L;
            writer.Target.P[0] = setting.P1;
            writer.Target.P[1] = setting.P2;
            writer.Target.P[2] = setting.P3;
            if (setting.TEk != null)
            {
                // Extra points fill only slots 3 and 4 because of the index + 3 < 5 bound, so any
                // third or later TEk entry is ignored. A missing PEk price defaults to 0.0.
                for (int index = 0; index < setting.TEk.Length && index + 3 < 5; index++)
                {
                    writer.Target.T[index + 3] = setting.TEk[index] / 1000L;
                    writer.Target.P[index + 3] = ((setting.PEk != null && index < setting.PEk.Length) ? setting.PEk[index] : 0.0);
                }
            }
            // The numeric keys passed to SetValue here are the same keys WriteBack reads, so both
            // methods must change together.
            Action<int, long> setValue = writer.SetValue;
            setValue(6, ToRgbValue(setting.Renk));
            setValue(7, setting.Stil);
            setValue(8, setting.Kalinlik);
            setValue(9, setting.ArkaPlan ? 1L : 0L);
            // The SagaUzat flag is written under two keys, 10 and 1016. WriteBack treats the flag
            // as set if either key is non-zero.
            setValue(10, setting.SagaUzat ? 1L : 0L);
            setValue(1016, setting.SagaUzat ? 1L : 0L);
            setValue(1005, 1L);
            setValue(102, setting.EX);
            setValue(103, setting.EY);
            setValue(1010, setting.EW);
            setValue(1011, setting.EH);
            writer.Target.S[PNesne.Anahtar(1003, 0)] = setting.Metin ?? Resources.StringTable.GetString18();
            // Only for this type family, the chosen level list is copied: its count goes under key
            // 1022, then each level and its description under keys 1023 and 1024 with the level
            // index.
            if (setting.Tur == Resources.StringTable.GetString129() || setting.Tur.StartsWith(Resources.StringTable.GetString129()))
            {
                double[] levels = setting.FiboKullan;
                setValue(1022, levels.Length);
                for (int index = 0; index < levels.Length; index++)
                {
                    // Levels are stored as percentages and handed over as fractions. For example,
                    // 61.8 becomes 0.618.
                    writer.Target.D[PNesne.Anahtar(1023, index)] = levels[index] / 100.0;
                    // A description is used only when the array is long enough and the entry is
                    // non-null; otherwise the default string from the string table is used.
                    writer.Target.S[PNesne.Anahtar(1024, index)] = ((setting.FiboAciklama != null && index < setting.FiboAciklama.Length) ? (setting.FiboAciklama[index] ?? Resources.StringTable.GetString18()) : Resources.StringTable.GetString18());
                }
            }
            return writer.Target;
        }

        /// <summary>
        /// Copies a program-modified runtime object back into its setting, multiplying times by
        /// 1000 to undo ToRuntimeObject's scaling.
        /// </summary>
        private static void WriteBack(NesneAyar setting, PNesne source)
        {
            setting.T1 = source.T[0] * 1000L;
            setting.T2 = source.T[1] * 1000L;
            setting.T3 = source.T[2] * 1000L;
            setting.P1 = source.P[0];
            setting.P2 = source.P[1];
            setting.P3 = source.P[2];
            // The packed colour goes back through ToArgbColor, so a negative stored value makes
            // the setting transparent.
            setting.Renk = ToArgbColor(source.Int(6, 255L));
            setting.Stil = (int)source.Int(7, 0L);
            // Line width is clamped to 1..10. For example, 15 becomes 10 and 0 becomes 1.
            setting.Kalinlik = (int)Math.Max(1L, Math.Min(10L, source.Int(8, 1L)));
            setting.ArkaPlan = source.Int(9, 0L) != 0L;
            setting.SagaUzat = source.Int(1016, 0L) != 0L || source.Int(10, 0L) != 0L;
            // For the extra position and size fields, the setting's current value is passed as
            // Int's second argument.
            setting.EX = (int)source.Int(102, setting.EX);
            setting.EY = (int)source.Int(103, setting.EY);
            setting.EW = (int)source.Int(1010, setting.EW);
            setting.EH = (int)source.Int(1011, setting.EH);
            setting.Metin = source.Str(1003, setting.Metin ?? Resources.StringTable.GetString18());
        }

        /// <summary>
        /// Builds a comparable fingerprint of every field that affects drawing.
        /// RebuildVisibleObjects compares these strings to decide whether the runtime objects must
        /// be rebuilt and which names changed.
        /// </summary>
        private static string BuildSignature(NesneAyar setting)
        {
            return "" + setting.Tur + Resources.StringTable.GetString609() + setting.T1 + Resources.StringTable.GetString609() + setting.P1.ToString(Resources.StringTable.GetString1155()) + Resources.StringTable.GetString609() + setting.T2 + Resources.StringTable.GetString609() + setting.P2.ToString(Resources.StringTable.GetString1155()) + Resources.StringTable.GetString609() + setting.T3 + Resources.StringTable.GetString609() + setting.P3.ToString(Resources.StringTable.GetString1155()) + Resources.StringTable.GetString609() + setting.Renk + Resources.StringTable.GetString609() + setting.Stil + Resources.StringTable.GetString609() + setting.Kalinlik + Resources.StringTable.GetString609() + setting.Metin + Resources.StringTable.GetString609() + setting.SagaUzat + Resources.StringTable.GetString609() + setting.ArkaPlan + Resources.StringTable.GetString609() + setting.EX + Resources.StringTable.GetString609() + setting.EY;
        }

        /// <summary>
        /// Splits both signatures on '|' and reports true if any part 1 to 6, part 13 or part 14
        /// differs. Differences confined to other parts return false.
        /// </summary>
        private static bool DiffersInGeometry(string oldSignature, string newSignature)
        {
            string[] oldParts = oldSignature.Split('|');
            string[] newParts = newSignature.Split('|');
            for (int index = 1; index <= 6; index++)
                if (oldParts[index] != newParts[index])
                    return true;
            return oldParts[13] != newParts[13] || oldParts[14] != newParts[14];
        }

        /// <summary>
        /// Returns the cached runtime objects when nothing relevant changed; otherwise it rebuilds
        /// them and queues change commands for the indicators. The signature state it keeps is
        /// cleared by ApplyProgramOutput.
        /// </summary>
        private PNesne[] RebuildVisibleObjects()
        {
            // While LastObject is set, the cached array is returned unchanged and no signatures
            // are compared.
            if (this.LastObject != null)
            {
                return this.items;
            }
            var signatures = new Dictionary<string, string>();
            // Only named settings of a known type take part in change detection. With duplicate
            // names, the later setting's signature replaces the earlier one.
            foreach (NesneAyar setting in this.Settings.Nesneler)
            {
                if (!string.IsNullOrEmpty(setting.Ad) && SeriesTypeCodes.ContainsKey((setting.Tur ?? Resources.StringTable.GetString18())))
                    signatures[setting.Ad] = BuildSignature(setting);
            }
            string separator = Resources.StringTable.GetString453();
            string signature = string.Join(separator, signatures.Select(FormatPair).ToArray());
            // The combined string covers every named object, so an unchanged result skips the
            // rebuild and the diff entirely.
            if (signature == this.lastSignature)
                return this.items;
            this.lastSignature = signature;
            // The array is rebuilt from all settings, named or not, and settings whose type is
            // unknown drop out as nulls.
            this.items = this.Settings.Nesneler.Select(ToRuntimeObject).Where(IsNotNull).ToArray();
            // The previous per-name map is swapped out before the diff, so each change is reported
            // once. On the first pass previous is null, and the map only becomes the baseline
            // without producing commands.
            Dictionary<string, string> previous = this.previousObjects2;
            this.previousObjects2 = signatures;
            if (previous != null && this.HasIndicators())
            {
                var pending = new PendingCommands();
                pending.Owner = this;
                int flags = this.CombineFlags();
                pending.Items = new List<KeyValuePair<int, string>>();
                foreach (KeyValuePair<string, string> entry in signatures)
                {
                    string oldSignature;
                    if (!previous.TryGetValue(entry.Key, out oldSignature))
                    {
                        // A name absent from the previous map is queued with code 7, but only when
                        // bit 2 of CombineFlags is set.
                        if ((flags & 2) != 0)
                        {
                            pending.Items.Add(new KeyValuePair<int, string>(7, entry.Key));
                        }
                    }
                    else if (oldSignature != entry.Value)
                    {
                        // A changed signature is queued with code 2 when DiffersInGeometry reports
                        // a difference, otherwise with code 8.
                        pending.Items.Add(new KeyValuePair<int, string>(DiffersInGeometry(oldSignature, entry.Value) ? 2 : 8, entry.Key));
                    }
                }
                // Names that disappeared are queued with code 6 only when bit 4 of the flags is
                // set.
                if ((flags & 4) != 0)
                {
                    foreach (string key in previous.Keys)
                    {
                        if (!signatures.ContainsKey(key))
                        {
                            pending.Items.Add(new KeyValuePair<int, string>(6, key));
                        }
                    }
                }
                // Replay is posted to the UI thread's queue rather than run inline, so the
                // commands execute after this rebuild returns. Nothing is posted before the window
                // handle exists, and those commands are dropped.
                if (pending.Items.Count > 0 && this.IsHandleCreated)
                {
                    this.BeginInvoke(new Action(pending.ReplayAll));
                }
            }
            return this.items;
        }

        /// <summary>EA sonucundaki KullaniciYaz ve KullaniciSil bilgilerini
        /// nesne ayarlarına işler.</summary>
        private void ApplyProgramOutput(ProgramCikti output)
        {
            // Applies a program result: objects the program wrote are copied into matching
            // settings, and objects it deleted are removed by name.
            bool changed = false;
            PNesne[] writtenObjects = output.KullaniciYaz;
            for (int index = 0; index < writtenObjects.Length; index++)
            {
                var matcher = new TargetMatcher();
                matcher.Target = writtenObjects[index];
                // Only the first setting that TargetMatcher accepts receives the written values;
                // written objects with no match are skipped.
                NesneAyar setting = this.Settings.Nesneler.FirstOrDefault(matcher.MatchesTarget);
                if (setting != null)
                {
                    WriteBack(setting, matcher.Target);
                    changed = true;
                }
            }
            string[] removedNames = output.KullaniciSil;
            for (int index = 0; index < removedNames.Length; index++)
            {
                var nameMatcher = new NameMatcher();
                nameMatcher.Name = removedNames[index];
                // RemoveAll removes every setting the name matcher accepts, so duplicates go
                // together.
                int removedCount = this.Settings.Nesneler.RemoveAll(nameMatcher.MatchesName);
                if (removedCount > 0)
                {
                    changed = true;
                    // The selection is cleared when the selected object's name is one just
                    // removed, so it does not point at an object that is gone.
                    if (SelectedObject != null && this.SelectedObject.Ad == nameMatcher.Name)
                        SelectedObject = null;
                }
            }
            if (!changed)
                return;
            // Clearing both caches forces the next RebuildVisibleObjects to rebuild. Because
            // previous becomes null there, the program's own edits are not queued back as change
            // commands.
            previousObjects2 = null;
            lastSignature = null;
            RaiseReset();
            Invalidate();
        }

        /// <summary>
        /// Picks a plot colour. For colour slot 0, a non-zero per-plot override in the indicator's
        /// CizimRenk array wins. Otherwise the plot's own colours are cycled: colorIndex 5 with
        /// three colours gives index 2, and a negative index is treated as 0. With no colours at
        /// all the result is red.
        /// </summary>
        internal static Color ResolveLineColor(GostergeAyar indicator, OzelCizim drawing, int colorIndex)
        {
            if (colorIndex == 0 && indicator.CizimRenk != null && drawing.Indeks < indicator.CizimRenk.Length && indicator.CizimRenk[drawing.Indeks] != 0)
                return Color.FromArgb(indicator.CizimRenk[drawing.Indeks]);
            Color[] colors = drawing.Renkler;
            if (colors == null || colors.Length == 0)
                return Color.Red;
            return colors[Math.Max(0, colorIndex) % colors.Length];
        }

        /// <summary>
        /// A positive per-plot width override in the indicator wins; otherwise the plot's own width
        /// is used, raised to at least 1.
        /// </summary>
        private static int ResolveLineWidth(GostergeAyar indicator, OzelCizim drawing)
        {
            if (indicator.CizimKalinlik != null && drawing.Indeks < indicator.CizimKalinlik.Length && indicator.CizimKalinlik[drawing.Indeks] > 0)
                return indicator.CizimKalinlik[drawing.Indeks];
            return Math.Max(1, drawing.Kalinlik);
        }

        /// <summary>
        /// Override styles are stored one-based so that 0 means no override. For example, an
        /// override of 3 gives style 2, which ToDashStyle maps to Dot.
        /// </summary>
        private static int ResolveLineStyle(GostergeAyar indicator, OzelCizim drawing)
        {
            if (indicator.CizimStil != null && drawing.Indeks < indicator.CizimStil.Length && indicator.CizimStil[drawing.Indeks] > 0)
                return indicator.CizimStil[drawing.Indeks] - 1;
            return drawing.Stil;
        }

        /// <summary>
        /// Maps style codes 1 to 4 to dash patterns; 0 and any unknown code draw solid.
        /// </summary>
        internal static DashStyle ToDashStyle(int style)
        {
            switch (style)
            {
                case 1:
                    return DashStyle.Dash;
                case 2:
                    return DashStyle.Dot;
                case 3:
                    return DashStyle.DashDot;
                case 4:
                    return DashStyle.DashDotDot;
                default:
                    return DashStyle.Solid;
            }
        }

        /// <summary>
        /// Draws every plot of one custom indicator result for the visible bar range
        /// firstIndex..lastIndex. Values become pixels through toY and the lookup's ValueAt, and
        /// colours come per bar from the lookup's ColorAt.
        /// </summary>
        private void DrawSeries(Graphics g, Rectangle area, GostergeAyar indicator, OzelSonuc result, int firstIndex, int lastIndex, Func<double, float> toY, bool option)
        {
            var args = new RenderArgs();
            args.Area = area;
            args.Indicator = indicator;
            args.Owner = this;
            // Results that carry an error message draw nothing.
            if (result == null || result.Hata != null)
                return;
            foreach (OzelCizim drawing in result.Cizimler)
            {
                var holder = new CustomDrawHolder();
                holder.Drawer = drawing;
                var lookup = new ColorLookup();
                lookup.DrawerHolder = holder;
                lookup.Args = args;
                // Plots with type 0 or no value arrays are skipped.
                if (drawing.Tur == 0 || drawing.V == null || drawing.V.Length == 0)
                    continue;
                int width = ResolveLineWidth(indicator, drawing);
                lookup.Offset = drawing.Kaydirma;
                // Dash patterns apply only to 1-pixel lines; wider lines are always solid.
                DashStyle dashStyle = width == 1 ? ToDashStyle(ResolveLineStyle(indicator, drawing)) : DashStyle.Solid;
                lookup.FallbackColor = ResolveLineColor(indicator, drawing, 0);
                Func<int, Color> colorAt = lookup.ColorAt;
                double[] values = drawing.V[0];
                int count = values.Length;
                // The range is shifted by the plot's offset and widened by one bar on each side so
                // that lines entering or leaving the view are drawn. For example, firstIndex 100,
                // lastIndex 150, offset 2 and 200 values give the range 97..149.
                int first = Math.Max(0, firstIndex - lookup.Offset - 1);
                int last = Math.Min(count - 1, lastIndex - lookup.Offset + 1);
                Func<int, float> xAt = lookup.ValueAt;
                switch (drawing.Tur)
                {
                    case 1:
                    case 10:
                        // With no per-bar colour indices, one pen draws polylines. A fully
                        // transparent fallback colour skips the plot.
                        if (drawing.RenkIdx == null)
                        {
                            if (lookup.FallbackColor.A == 0)
                                continue;
                            using (Pen pen = new Pen(lookup.FallbackColor, width) { DashStyle = dashStyle })
                            {
                                var points = new List<PointF>();
                                for (int i = first; i <= last; i++)
                                {
                                    double value = values[i];
                                    // A NaN ends the current run of points: the run is drawn if it
                                    // has at least two points, and a lone point is dropped.
                                    if (double.IsNaN(value))
                                    {
                                        if (points.Count > 1)
                                            g.DrawLines(pen, points.ToArray());
                                        points.Clear();
                                    }
                                    else
                                    {
                                        points.Add(new PointF(xAt(i), toY(value)));
                                    }
                                }
                                if (points.Count > 1)
                                    g.DrawLines(pen, points.ToArray());
                            }
                            break;
                        }
                        else
                        {
                            // Per-bar colours need separate segments. Each segment from i-1 to i
                            // takes bar i's colour, which is why the loop starts at 1 or later.
                            for (int i = Math.Max(1, first); i <= last; i++)
                            {
                                if (!double.IsNaN(values[i]) && !double.IsNaN(values[i - 1]))
                                {
                                    Color segmentColor = colorAt(i);
                                    if (segmentColor.A != 0)
                                    {
                                        using (Pen pen = new Pen(segmentColor, width) { DashStyle = dashStyle })
                                        {
                                            g.DrawLine(pen, xAt(i - 1), toY(values[i - 1]), xAt(i), toY(values[i]));
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case 2:
                    case 6:
                    case 11:
                    case 15:
                        {
                            // Types 6 and 15 interleave a second array at each bar, so consecutive
                            // points zigzag between the two series.
                            bool paired = drawing.Tur == 6 || drawing.Tur == 15;
                            double[] secondValues = ((paired && drawing.V.Length > 1) ? drawing.V[1] : null);
                            int start = first;
                            int end = last;
                            // Searches up to 5000 bars beyond each edge for the nearest non-NaN
                            // value, so a sparse line crossing the view edge still connects to its
                            // off-screen neighbour.
                            for (int i = first - 1, steps = 0; i >= 0 && steps < 5000; i--, steps++)
                            {
                                if (!double.IsNaN(values[i]) || (secondValues != null && !double.IsNaN(secondValues[i])))
                                {
                                    start = i;
                                    break;
                                }
                            }
                            for (int i = last + 1, steps = 0; i < count && steps < 5000; i++, steps++)
                            {
                                if (!double.IsNaN(values[i]) || (secondValues != null && !double.IsNaN(secondValues[i])))
                                {
                                    end = i;
                                    break;
                                }
                            }
                            var points = new List<KeyValuePair<PointF, int>>();
                            for (int i = start; i <= end; i++)
                            {
                                if (!double.IsNaN(values[i]))
                                    points.Add(new KeyValuePair<PointF, int>(new PointF(xAt(i), toY(values[i])), i));
                                if (secondValues != null && !double.IsNaN(secondValues[i]))
                                    points.Add(new KeyValuePair<PointF, int>(new PointF(xAt(i), toY(secondValues[i])), i));
                            }
                            // Each segment takes the colour of the bar of its later point.
                            for (int i = 1; i < points.Count; i++)
                            {
                                Color segmentColor = colorAt(points[i].Value);
                                if (segmentColor.A != 0)
                                {
                                    using (Pen pen = new Pen(segmentColor, width) { DashStyle = dashStyle })
                                    {
                                        g.DrawLine(pen, points[i - 1].Key, points[i].Key);
                                    }
                                }
                            }
                            break;
                        }
                    case 3:
                    case 12:
                        {
                            // Histogram bars grow from the y position of zero, clamped to the
                            // drawing area so a zero outside the visible scale still anchors the
                            // bars at the area edge.
                            float baseline = Math.Max(area.Top, Math.Min(area.Bottom, toY(0.0)));
                            // A line width above 1 sets the bar width; otherwise the chart's bar
                            // width is used, at least 1.
                            int barWidth = ((width > 1) ? width : Math.Max(1, this.GetBarWidth()));
                            for (int i = first; i <= last; i++)
                            {
                                double value = values[i];
                                if (!double.IsNaN(value))
                                {
                                    Color barColor = colorAt(i);
                                    if (barColor.A != 0)
                                    {
                                        float y = toY(value);
                                        using (SolidBrush brush = new SolidBrush(barColor))
                                        {
                                            // Bars are at least 1 pixel tall, so values at zero
                                            // stay visible.
                                            g.FillRectangle(brush, xAt(i) - barWidth / 2, Math.Min(y, baseline), barWidth, Math.Max(1f, Math.Abs(baseline - y)));
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case 4:
                    case 13:
                        {
                            // Types 4 and 13 fill a bar between two series and need the second
                            // array; without it the plot is skipped.
                            double[] secondValues = ((drawing.V.Length > 1) ? drawing.V[1] : null);
                            if (secondValues == null)
                                continue;
                            for (int i = first; i <= last; i++)
                            {
                                if (!double.IsNaN(values[i]) && !double.IsNaN(secondValues[i]))
                                {
                                    Color barColor = colorAt(i);
                                    if (barColor.A != 0)
                                    {
                                        float top = toY(values[i]);
                                        float bottom = toY(secondValues[i]);
                                        using (SolidBrush brush = new SolidBrush(barColor))
                                        {
                                            // The bar's width is the resolved line width, centred
                                            // on the bar's x position.
                                            g.FillRectangle(brush, xAt(i) - width / 2, Math.Min(top, bottom), width, Math.Max(1f, Math.Abs(bottom - top)));
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case 5:
                    case 14:
                        for (int i = first; i <= last; i++)
                        {
                            double value = values[i];
                            if (!double.IsNaN(value))
                            {
                                Color markerColor = colorAt(i);
                                if (markerColor.A != 0)
                                {
                                    // The marker is moved vertically by the plot's OkKaydir and
                                    // uses its Ok value and the line width.
                                    DrawMarker(g, markerColor, xAt(i), toY(value) + drawing.OkKaydir, drawing.Ok, width);
                                }
                            }
                        }
                        break;
                    case 7:
                        {
                            // Fills the band between two lines. Without a second array the plot is
                            // skipped.
                            double[] lowerValues = ((drawing.V.Length > 1) ? drawing.V[1] : null);
                            if (lowerValues == null)
                                continue;
                            // The fill uses alpha 110 of 255, but a fully transparent base colour
                            // stays invisible.
                            Color upColor = Color.FromArgb((lookup.FallbackColor.A == 0) ? 0 : 110, lookup.FallbackColor);
                            Color secondColor = ((drawing.Renkler != null && drawing.Renkler.Length > 1) ? drawing.Renkler[1] : lookup.FallbackColor);
                            Color downColor = Color.FromArgb(secondColor.A == 0 ? 0 : 110, secondColor);
                            using (SolidBrush upBrush = new SolidBrush(upColor))
                            {
                                using (SolidBrush downBrush = new SolidBrush(downColor))
                                {
                                    // Each slice from bar i-1 to i is filled only when all four
                                    // corner values exist, in the first colour where the first
                                    // series is at or above the second at bar i, else in the
                                    // second.
                                    for (int i = Math.Max(1, first); i <= last; i++)
                                    {
                                        if (!double.IsNaN(values[i]) && !double.IsNaN(lowerValues[i]) && !double.IsNaN(values[i - 1]) && !double.IsNaN(lowerValues[i - 1]))
                                        {
                                            PointF[] polygon = new PointF[]
                                            {
                                            new PointF(xAt(i - 1), toY(values[i - 1])),
                                            new PointF(xAt(i), toY(values[i])),
                                            new PointF(xAt(i), toY(lowerValues[i])),
                                            new PointF(xAt(i - 1), toY(lowerValues[i - 1]))
                                            };
                                            g.FillPolygon((values[i] >= lowerValues[i]) ? upBrush : downBrush, polygon);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case 8:
                    case 9:
                    case 16:
                    case 17:
                        {
                            // Price bars need four arrays in the order open, high, low, close;
                            // with fewer the plot is skipped.
                            if (drawing.V.Length < 4)
                                continue;
                            double[] open = drawing.V[0];
                            double[] high = drawing.V[1];
                            double[] low = drawing.V[2];
                            double[] close = drawing.V[3];
                            bool candles = drawing.Tur == 9 || drawing.Tur == 17;
                            int candleWidth = this.GetBarWidth();
                            int halfWidth = candleWidth / 2;
                            for (int i = first; i <= last; i++)
                            {
                                if (!double.IsNaN(open[i]) && !double.IsNaN(high[i]) && !double.IsNaN(low[i]) && !double.IsNaN(close[i]))
                                {
                                    bool rising = close[i] >= open[i];
                                    Color lineColor = ((drawing.RenkIdx != null) ? colorAt(i) : lookup.FallbackColor);
                                    Color bodyColor = lineColor;
                                    // Without per-bar colour indices, at least three colours give
                                    // rising bodies colour 1 and falling bodies colour 2, while
                                    // colour 0 stays the outline.
                                    if (drawing.RenkIdx == null && drawing.Renkler != null && drawing.Renkler.Length >= 3)
                                    {
                                        bodyColor = (rising ? drawing.Renkler[1] : drawing.Renkler[2]);
                                    }
                                    if (lineColor.A != 0 || bodyColor.A != 0)
                                    {
                                        float x = xAt(i);
                                        float yHigh = toY(high[i]);
                                        float yLow = toY(low[i]);
                                        float yOpen = toY(open[i]);
                                        float yClose = toY(close[i]);
                                        // When the outline colour is transparent, the pen uses the
                                        // body colour so wicks still show.
                                        using (Pen pen = new Pen((lineColor.A != 0) ? lineColor : bodyColor))
                                        {
                                            if (!candles)
                                            {
                                                g.DrawLine(pen, x, yHigh, x, yLow);
                                                // Bar mode draws open as a left tick and close as a
                                                // right tick, a third of the step width long and at
                                                // least 1 pixel.
                                                int tick = Math.Max(1, this.GetStepWidth() / 3);
                                                g.DrawLine(pen, x - tick, yOpen, x, yOpen);
                                                g.DrawLine(pen, x, yClose, x + tick, yClose);
                                            }
                                            else
                                            {
                                                g.DrawLine(pen, x, yHigh, x, yLow);
                                                float bodyTop = Math.Min(yOpen, yClose);
                                                float bodyBottom = Math.Max(yOpen, yClose);
                                                // Candle bodies are drawn only when the bar width
                                                // exceeds 1 pixel; narrower candles show just the
                                                // high-low line.
                                                if (candleWidth > 1)
                                                {
                                                    using (SolidBrush brush = new SolidBrush((bodyColor.A != 0) ? bodyColor : lineColor))
                                                    {
                                                        g.FillRectangle(brush, x - halfWidth, bodyTop, (float)candleWidth, Math.Max(1f, bodyBottom - bodyTop));
                                                        g.DrawRectangle(pen, x - halfWidth, bodyTop, (float)candleWidth, Math.Max(1f, bodyBottom - bodyTop));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Unknown plot types are skipped without drawing.
                    default:
                        continue;
                }
            }
        }

    }
}

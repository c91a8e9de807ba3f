/*
 * Draws the objects that running programs emit onto the chart and keeps the related panel state in
 * step. DrawObjects is called once per layer: a pass with mod set draws objects whose property 9
 * is nonzero and clears extraData, and a pass with mod clear draws the rest and then turns
 * extraData into a caption that queues SyncPanels. DrawObject dispatches on the object type, and
 * LoadImageFor supplies cached bitmaps for image types. BuildSettings converts the other program
 * object types into NesneAyar records and remembers their source in ownerByObject for FindObject.
 * UpdateRenderState publishes a GrafikAnlik snapshot to LiveFeed, and OnProgramOutput records
 * incoming resources and request flags, then queues the rest of the output onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using ZalvaRa;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

using App;
using Resources;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Returns null when no image can be produced; the image cases in DrawObject then draw a
        /// dotted placeholder frame. Paths that start with the special prefix go to RenderImage and
        /// never touch ThumbnailCache. Other paths are normalised and looked up in the cache before
        /// any disk read.
        /// </summary>
        Image LoadImageFor(PNesne pne)
        {
            // Chooses between two path slots of property 1034: slot 1 only when the type is 24,
            // integer 1018 is nonzero and slot 1 exists; otherwise slot 0.
            var tas = pne.Tur == 24 && pne.Int(1018, 0) != 0 && pne.S.ContainsKey(PNesne.Anahtar(1034, 1)) ? 1 : 0;
            var yol = pne.Str(1034, tas, StringTable.GetString18()) ?? StringTable.GetString18();
            // Drops the first two characters and any leading slashes, so the rest reaches
            // RenderImage as a bare name.
            if (yol.StartsWith(StringTable.GetString2415())) return RenderImage(yol.Substring(2).TrimStart('\\', '/'));

            // Normalises separators and strips leading colons, then backslashes; for example
            // ":/img/a.bmp" becomes "\img\a.bmp" and then the cache key "img\a.bmp".
            var rgc = yol.Replace('/', '\\').TrimStart(':');
            var rgd = rgc.TrimStart('\\');
            if (rgd.Length == 0 || rgd.Contains(StringTable.GetString2361()) || Path.IsPathRooted(rgd)) return null; // masaüstü/diğer ağaç ve mutlak yol önleme

            lock (ThumbnailCache)
                if (ThumbnailCache.TryGetValue(rgd, out var img))
                    return img;

            Image? tri = null;
            // Two locations are tried in order, directly under TAyar.Klasor and then under a
            // subfolder of it; the first existing, decodable file wins.
            foreach (var aday in new[] {
                Path.Combine(TAyar.Klasor, rgd),
                Path.Combine(TAyar.Klasor, StringTable.GetString2393(), rgd) })
            {
                try
                {
                    if (File.Exists(aday))
                    {
                        using var akt = File.OpenRead(aday);
                        using var src = Image.FromStream(akt);
                        // Image.FromStream needs its stream for as long as the image lives, so the
                        // Bitmap copy is what allows both usings to dispose the file and the
                        // decoded source.
                        tri = new Bitmap(src);                                       // akıştan bağımsız kopya
                        break;
                    }
                }
                catch { }
            }
            lock (ThumbnailCache)
            {
                // The cache is emptied as a whole rather than trimmed, so it never holds more than
                // 65 entries: at 64 entries a new key makes 65, and the next new key clears it
                // first.
                if (ThumbnailCache.Count > 64) ThumbnailCache.Clear();
                ThumbnailCache[rgd] = tri; // yokluk da önbelleğe alınır (her örgüde yeniden okuma yok)
            }
            return tri;
        }

        /// <summary>
        /// Object times are in seconds while bar indexing works in milliseconds, so ts is scaled by
        /// 1000 before being mapped to a fractional bar position.
        /// </summary>
        float TimeToX(Rectangle rect, long ts) => FractionalBarX(rect, TimeToIndex(ts * 1000));
        /// <summary>
        /// The background pass (mod true) must run before the foreground pass (mod false) in the
        /// same paint. The first clears extraData and the second reads it, so reversing them would
        /// lose the embedded charts of that frame. gizle suppresses both the clearing and the
        /// caption sync.
        /// </summary>
        void DrawObjects(Graphics grf, Rectangle rect, IList<PNesne> liste, Func<double, float> dffy, Boolean mod, Boolean gizle)
        {
            if (gizle == false)
                if (mod == true)
                    extraData.Clear();
            // The finally makes the caption check run even when the drawing pass throws.
            try { DrawObjectsPass(grf, rect, liste, dffy, mod, gizle); }
            finally
            {
                if (gizle == false && mod == false)
                {
                    // Each extraData entry is formatted with FormatPair and joined with a
                    // separator. A changed string, or a childGraphs count that differs from
                    // extraData, means the embedded panels must be rebuilt.
                    string ayv = StringTable.GetString798(); var ayw = extraData; var ayx = string.Join(ayv, ayw.Select(FormatPair).ToArray());
                    if (ayx != caption || childGraphs.Count != extraData.Count)
                        if (IsHandleCreated)
                        {
                            // caption is updated before queuing, so later paints with the same
                            // content do not queue SyncPanels again. BeginInvoke runs SyncPanels
                            // after the current paint returns, and it needs a window handle, hence
                            // the IsHandleCreated test.
                            caption = ayx;
                            BeginInvoke(new Action(SyncPanels));
                        }
                }
            }
        }
        void DrawObjectsPass(Graphics grf, Rectangle rect, IList<PNesne> liste, Func<double, float> dffy, Boolean mod, Boolean gizle)
        {
            // With no objects, or no bars to map times onto, nothing is drawn.
            if (liste == null || liste.Count == 0 || Series == null || Series.Bars.Count == 0) return;

            var smodd = grf.SmoothingMode;
            grf.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Selects the layer by property 9. Each object is wrapped in its own try, so one
            // object that throws, for example because its T or P array is shorter than its type
            // reads, does not stop the others.
            foreach (PNesne pne in liste)
                if (IsSupportedCode(pne.Tur) && (pne.Int(9, 0) == 0) != mod)
                    if (IsObjectVisible(pne))
                        try { DrawObject(grf, rect, pne, dffy, gizle); }
                        catch { }

            grf.SmoothingMode = smodd;
        }
        /// <summary>
        /// The colour (property 6), line width (8, clamped to 1..10, so 0 gives 1 and 25 gives 10)
        /// and dash style (7) are read once for all types. Most point types return early when the
        /// colour's alpha is zero, which treats a transparent colour as hidden.
        /// </summary>
        void DrawObject(Graphics grf, Rectangle rect, PNesne pne, Func<double, float> dffy, Boolean gizle)
        {
            var rnk = ReadColor(pne, 6, 255);
            var knl = (int)Math.Max(1, Math.Min(10, pne.Int(8, 1)));
            var stl = (int)pne.Int(7, 0);
            switch (pne.Tur)
            {
                case 23: // ETİKET: köşeye göre konum
                    // The two flags anchor the offsets to the right and bottom edges. With both
                    // offsets 10 and 20 in a rect of (0,0,800,600), flags (true,false) give the
                    // point (790,20).
                    ReadFlags(pne, out bool tcs5sy7a_A, out bool tcs5a_A);
                    float dxx = pne.Int(102, 0), dyy = pne.Int(103, 0);
                    var pntk = new PointF(tcs5sy7a_A ? rect.Right - dxx : rect.Left + dxx, tcs5a_A ? rect.Bottom - dyy : rect.Top + dyy);
                    // An explicit integer 1009 wins. Otherwise, when Dil is 4, the alignment
                    // follows the corner: right-bottom 4, right-top 6, left-bottom 2, left-top 0.
                    // Any other Dil uses 0.
                    var dzz = pne.I.ContainsKey(PNesne.Anahtar(1009, 0)) ? (int)pne.Int(1009, 0) : pne.Dil == 4 ? (tcs5sy7a_A ? (tcs5a_A ? 4 : 6) : tcs5a_A ? 2 : 0) : (int)0;
                    DrawAlignedText(grf, pne.Str(1003, StringTable.GetString2392()), ReadFont(pne, 10), rnk, pntk, dzz, pne.Dbl(13, 0, 0));
                    break;
                case 25: // PANEL/TABLO: zemin, çerçeve, hizalı başlık
                case 27: // GÖRSEL DÜĞME: zemin + çerçeve + etiket
                case 28: // DÜĞME: zemin + etiket renginde çerçeve
                    ReadFlags(pne, out bool tcs5sy7a_y, out bool tcs5a_y);
                    float dsxx = pne.Int(102, 0), dsyy = pne.Int(103, 0);
                    // The width defaults to 100 for all three types, and the height defaults to 50
                    // for type 28 and 20 otherwise; both are at least 1 pixel.
                    float gen = Math.Max(1, pne.Int(1010, pne.Tur == 28 ? 100 : 100));
                    float yuk = Math.Max(1, pne.Int(1011, pne.Tur == 28 ? 50 : 20));
                    var rfd = new RectangleF(tcs5sy7a_y ? rect.Right - dsxx : rect.Left + dsxx, tcs5a_y ? rect.Bottom - dsyy : rect.Top + dsyy, gen, yuk);
                    var zemin = ReadColor(pne, 1012, pne.Tur == 25 ? 0xD8E9EC : 0xFFFFFF); // tablo: açık zemin
                    // The fill is drawn only when the resolved background colour has nonzero
                    // alpha.
                    if (zemin.A > 0) using (var bsd = new SolidBrush(zemin)) grf.FillRectangle(bsd, rfd);
                    // 0 means a flat pen border. Any other value draws two-tone edges, and 2 swaps
                    // the light and dark colours.
                    var edg = (int)pne.Int(1014, 0);
                    var tng = pne.Tur == 28 ? rnk : ReadColor(pne, 1013, pne.Tur == 25 ? (int)Color.White.ToArgb() : 8421504); // düğme: etiket rengiyle çerçeve
                    if (pne.Tur == 25 && tng.A == 0) edg = (int)(pne.Int(1018, 0) != 0 ? 2 : 1); // tablo: çerçevesiz seçilirse çıkık/gömük kenar
                    if (edg == 0)
                    {
                        // Buttons use the object's line width and the others use 1. The border is
                        // reduced by one pixel so it stays inside the box.
                        if (tng.A > 0) using (var ped = new Pen(tng, pne.Tur == 28 ? knl : (float)1)) { ApplyDashStyle(ped, stl); grf.DrawRectangle(ped, rfd.X, rfd.Y, rfd.Width - 1, rfd.Height - 1); }
                    }
                    else
                    {
                        // The edge colours are derived from the fill, or from silver when the fill
                        // is transparent. Value 1 draws light top and left edges with dark bottom
                        // and right edges; any nonzero value other than 2 looks the same as 1.
                        var taban = zemin.A > 0 ? zemin : Color.Silver;
                        var acik = ControlPaint.LightLight(taban);
                        var koyu = ControlPaint.Dark(taban);
                        if (edg == 2) { var swp = acik; acik = koyu; koyu = swp; }
                        using (var aaa = new Pen(acik)) using (var bbb = new Pen(koyu))
                        {
                            grf.DrawLine(aaa, rfd.Left, rfd.Top, rfd.Right - 1, rfd.Top);
                            grf.DrawLine(aaa, rfd.Left, rfd.Top, rfd.Left, rfd.Bottom - 1);
                            grf.DrawLine(bbb, rfd.Left, rfd.Bottom - 1, rfd.Right - 1, rfd.Bottom - 1);
                            grf.DrawLine(bbb, rfd.Right - 1, rfd.Top, rfd.Right - 1, rfd.Bottom - 1);
                        }
                    }
                    // Type 28 ends after its frame, so the label below is drawn only for types 25
                    // and 27.
                    if (pne.Tur == 28) break;
                    var yzi = pne.Tur == 28 ? rnk : ReadColor(pne, 6, 0);
                    var zis = pne.Str(1003, pne.Tur == 25 ? StringTable.GetString2416() : StringTable.GetString18());
                    // Integer 1020 sets the horizontal alignment: 2 centres, 1 right-aligns and
                    // anything else left-aligns. Tables default to centred.
                    var jim = (int)pne.Int(1020, pne.Tur == 25 ? 2 : 0);
                    var atac = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter
                        | (jim == 2 ? TextFormatFlags.HorizontalCenter : jim == 1 ? TextFormatFlags.Right : TextFormatFlags.Left);
                    // The text is inset 2 pixels on each side, kept to one line and ellipsised
                    // when too long.
                    if (yzi.A > 0) TextRenderer.DrawText(grf, zis, ReadFont(pne, 10), Rectangle.Round(new RectangleF(rfd.X + 2, rfd.Y, rfd.Width - 4, rfd.Height)), yzi, atac);
                    break;
                case 43: // GÖMÜLÜ GRAFİK: gri çerçeve + kaynak ve periyot adı
                    // The source name comes from string 1035, falling back to the instrument's
                    // default name. The timeframe name comes from integer 1030, falling back to
                    // the chart's own timeframe.
                    var bne = Rectangle.Round(GetObjectBounds(pne, rect));
                    var ved = pne.Str(1035, StringTable.GetString18());
                    if (string.IsNullOrEmpty(ved) && Instrument != null) ved = Instrument.DefaultName;
                    var wed = TimeframeName((int)pne.Int(1030, 0), pne.Dil) ?? Settings.Tf;
                    // Stores a descriptor keyed by object name, which SyncPanels consumes through
                    // the caption check. Its layout is bounds, source, timeframe, integer 1033
                    // (default 2), flags from 1031 and 1032 (default true) and raw integer 1040. A
                    // repeated name overwrites the earlier entry.
                    if (!gizle) extraData[pne.Ad] = new object[] { bne, ved, wed, (int)pne.Int(1033, 2), pne.Int(1031, 1) != 0, pne.Int(1032, 1) != 0, pne.Int(1040, 0) };
                    var fid = new Pen(Color.Gray);
                    try { grf.DrawRectangle(fid, (float)(bne.X - 1), (float)(bne.Y - 1), (float)(bne.Width + 1), (float)(bne.Height + 1)); }
                    finally { fid.Dispose(); }
                    // When GraphFactory is set, only the frame is drawn; the grey name text
                    // appears only without it.
                    if (GraphFactory != null) break;
                    TextRenderer.DrawText(grf, ved + StringTable.GetString599() + wed, Font, bne, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    break;
                case 24: // RESİM: Mevcut düzen = pencere sol/üst köşesine göre görüntü sol/üst köşesi + kaydırma (kırpma)
                case 26: // RESİM NOKTASI: zaman/fiyat noktasında resim; yoksa noktalı çerçeve
                    var gmd = LoadImageFor(pne);
                    // Type 24 takes its box from GetObjectBounds. Type 26 anchors at its time and
                    // price point and sizes the box to the image, or to 48x48 when no image is
                    // available.
                    var rco = pne.Tur == 24 ? GetObjectBounds(pne, rect) : new RectangleF(TimeToX(rect, pne.T[0]), dffy(pne.P[0]), gmd?.Width ?? 48, gmd?.Height ?? 48);
                    if (gmd != null)
                    {
                        var sol = (int)pne.Int(1028, 0); var ust = (int)pne.Int(1029, 0);
                        // Integers 1028 and 1029 offset the crop into the image, and 1010 and 1011
                        // size it, defaulting to the rest of the image. For a 200x100 image with
                        // offset (50,0), the 150x100 region is drawn 1:1, because the source and
                        // destination sizes are equal.
                        var rgen = pne.I.ContainsKey(PNesne.Anahtar(1010, 0)) ? (int)pne.Int(1010, 0) : gmd.Width - sol;
                        var ryuk = pne.I.ContainsKey(PNesne.Anahtar(1011, 0)) ? (int)pne.Int(1011, 0) : gmd.Height - ust;
                        grf.DrawImage(gmd, new RectangleF(rco.X, rco.Y, rgen, ryuk), new RectangleF(sol, ust, rgen, ryuk), GraphicsUnit.Pixel);
                    }
                    else
                    {
                        // The placeholder uses the object colour, or grey when that colour is
                        // transparent.
                        var ksm = new Pen(rnk.A > 0 ? rnk : Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot };
                        try { grf.DrawRectangle(ksm, rco.X, rco.Y, rco.Width, rco.Height); }
                        finally { ksm.Dispose(); }
                        break;
                    }
                    break;
                case 21: // METİN
                    var gjj = new PointF(TimeToX(rect, pne.T[0]), dffy(pne.P[0]));
                    // Explicit integer 1009 wins; otherwise Dil 4 defaults to alignment 8 and any
                    // other Dil to 0.
                    var hke = pne.I.ContainsKey(PNesne.Anahtar(1009, 0)) ? (int)pne.Int(1009, 0) : pne.Dil == 4 ? 8 : (int)0;
                    DrawAlignedText(grf, pne.Str(1003, StringTable.GetString301()), ReadFont(pne, 10), rnk, gjj, hke, pne.Dbl(13, 0, 0));
                    break;
                case 35:
                case 36: // FİYAT ETİKETİ: değer kutucuğu (35 solda, 36 sağda)
                    if (rnk.A == 0) return;
                    var manc = new PointF(TimeToX(rect, pne.T[0]), dffy(pne.P[0]));
                    // Prices are formatted by the instrument when one is set; otherwise they use a
                    // fixed format with the invariant culture.
                    var metn = Instrument != null ? Instrument.FormatPrice(pne.P[0]) : pne.P[0].ToString(StringTable.GetString2337(), System.Globalization.CultureInfo.InvariantCulture);
                    var met2 = TextRenderer.MeasureText(grf, metn, Font, Size.Empty, TextFormatFlags.NoPadding);
                    // The box is the text size plus 8 by 4 pixels, vertically centred on the
                    // price. Type 35 ends at the point and type 36 starts there: a 40x12 text at x
                    // 300 gives, for type 35, a box from 252 to 300.
                    var kut = new RectangleF(pne.Tur == 35 ? manc.X - met2.Width - 8 : manc.X, manc.Y - met2.Height / 2f - 2, met2.Width + (float)8, met2.Height + (float)4);
                    using (var fzd = new SolidBrush(rnk)) grf.FillRectangle(fzd, kut);
                    // The text colour is chosen by GetContrastColor against the box colour so it
                    // stays readable.
                    TextRenderer.DrawText(grf, metn, Font, Point.Round(new PointF(kut.X + 4, kut.Y + 2)), GetContrastColor(rnk), TextFormatFlags.NoPadding);
                    break;
                case 37: // OK İŞARETİ (37 yukarı, 38 aşağı)
                case 38:
                    if (rnk.A == 0) return;
                    using (var gdh = new SolidBrush(rnk)) DrawArrowMarker(grf, gdh, new PointF(TimeToX(rect, pne.T[0]), dffy(pne.P[0])), pne.Tur == 37);
                    break;
                case 22: // OK / 29-34 SİMGE İŞARETLERİ
                case 29:
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                    if (rnk.A == 0) return;
                    // Types 29 to 34 use fixed marker codes, and type 22 takes its code from
                    // integer 14, defaulting to 159.
                    var hkl = pne.Tur == 31 ? 241 : pne.Tur == 32 ? 242 : pne.Tur == 33 ? 251 : pne.Tur == 34 ? 252 : pne.Tur == 29 ? 67 : pne.Tur == 30 ? 68 : (int)pne.Int(14, 159);
                    DrawMarker(grf, rnk, TimeToX(rect, pne.T[0]), dffy(pne.P[0]), hkl, knl);
                    break;
                case 1: // YATAY
                    // The price is rounded to a whole pixel row before the line is drawn across
                    // the full width.
                    var muj = (float)Math.Round(dffy(pne.P[0]));
                    if (rnk.A > 0) using (var boj = new Pen(rnk, knl)) { ApplyDashStyle(boj, stl); grf.DrawLine(boj, rect.Left, muj, rect.Right, muj); }
                    // The price axis label is queued in plotMarkers with the line's y coordinate
                    // stored in LineWidth. It is skipped in hidden passes, without an instrument,
                    // or when the colour is transparent.
                    if (!gizle && Instrument != null && rnk.A > 0) { plotMarkers.Add(new DrawStyle { LineWidth = muj, Label = Instrument.FormatPrice(pne.P[0]), ForeColor = rnk, BackColor = GetContrastColor(rnk) }); } // fiyat ekseninde etiket
                    break;
                case 0: // DİKEY
                    var rkd = (float)Math.Round(TimeToX(rect, pne.T[0]));
                    if (rnk.A > 0) using (var tqp = new Pen(rnk, knl)) { ApplyDashStyle(tqp, stl); grf.DrawLine(tqp, rkd, rect.Top, rkd, rect.Bottom); }
                    break;
                case 2: // ÇİZGİ
                case 3: // IŞIN
                    if (rnk.A == 0) return;
                    var fpp = new PointF(TimeToX(rect, pne.T[0]), dffy(pne.P[0]));
                    var rwu = new PointF(TimeToX(rect, pne.T[1]), dffy(pne.P[1]));
                    // spq extends the segment past its second point. With Dil 4 it defaults on
                    // through integer 10; otherwise it needs 1016 or 10 set. ssq (1017) extends
                    // past the first point, calling ExtendToEdge with the points swapped.
                    var spq = pne.Dil == 4 ? pne.Int(10, 1) != 0 || pne.Int(1016, 0) != 0 : pne.Int(1016, 0) != 0 || pne.Int(10, 0) != 0;
                    var ssq = pne.Int(1017, (long)0) != 0;
                    var jwf = ssq ? ExtendToEdge(rwu, fpp, rect) : fpp;
                    var ywt = spq ? ExtendToEdge(fpp, rwu, rect) : rwu;
                    using (var hrr = new Pen(rnk, knl)) { ApplyDashStyle(hrr, stl); grf.DrawLine(hrr, jwf, ywt); }
                    break;
                case 16: // DİKDÖRTGEN
                    if (rnk.A == 0) return;
                    var zxj = TimeToX(rect, pne.T[0]);
                    var evw = TimeToX(rect, pne.T[1]);
                    var hkj = dffy(pne.P[0]);
                    var yxk = dffy(pne.P[1]);
                    // The rectangle is normalised, so any corner order gives positive width and
                    // height.
                    var sxm = RectangleF.FromLTRB(Math.Min(zxj, evw), Math.Min(hkj, yxk), Math.Max(zxj, evw), Math.Max(hkj, yxk));
                    // With Dil 4, the rectangle is filled unless 1015 is present and zero;
                    // otherwise it is filled only when 1015 is nonzero.
                    var xoo = pne.Dil == 4 ? (!pne.I.ContainsKey(PNesne.Anahtar(1015, 0)) || pne.Int(1015, 1) != 0) : pne.Int(1015, (long)0) != 0;
                    if (xoo) { using var alpn = new SolidBrush(rnk); grf.FillRectangle(alpn, sxm); }
                    else { using var anln = new Pen(rnk, knl); ApplyDashStyle(anln, stl); grf.DrawRectangle(anln, sxm.X, sxm.Y, sxm.Width, sxm.Height); }
                    break;
                // Every type listed here is one that CreateSetting maps to a setting record, so
                // DrawObject draws nothing for them.
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 17:
                case 18:
                case 19:
                case 20:
                case 39:
                case 40:
                case 41:
                case 42: break;
            }
        }

        /// <summary>
        /// Returns an empty list without a series. Objects and ObjectsSnapshot are always added. A
        /// custom indicator's objects are added only when its cached result has no error and is not
        /// in a sub-window. CreateSetting still runs for sub-window objects, so they are registered
        /// in ownerByObject even though they are not returned.
        /// </summary>
        List<NesneAyar> BuildSettings()
        {
            var gmp = new List<NesneAyar>();
            if (Series == null)
                return gmp;

            var hrrr = new Action<PNesne[], Boolean>((wet3, kss) =>
            {
                // No program output yet (no expert, no custom indicator objects): nothing to add.
                if (wet3 == null) return;
                foreach (var hnss in wet3)
                {
                    var ysnm = CreateSetting(hnss);
                    if (ysnm != null && kss == true)
                        gmp.Add(ysnm);
                }
            });

            hrrr(Objects, true);
            hrrr(ObjectsSnapshot, true);

            foreach (var wyt3 in this.GetVisibleIndicators())
            {
                if (IndicatorCatalog.IsCustom(wyt3) == false)
                    continue;

                var xyyw = ResultCache.GetCachedResult(wyt3);
                if (xyyw == null || xyyw.Hata != null)
                    continue;

                hrrr(xyyw.Nesneler, !xyyw.AltPencere);
            }
            return gmp;
        }

        /// <summary>
        /// Maps a setting back to the program object it was built from, and returns null for
        /// settings that CreateSetting did not produce.
        /// </summary>
        PNesne FindObject(NesneAyar nsyt)
        {
            PNesne zns;
            if (ownerByObject.TryGetValue(nsyt, out zns))
                return zns;

            return null;
        }
        /// <summary>
        /// Returns null for types without a setting name and for objects whose colour is fully
        /// transparent. Times are converted from seconds to milliseconds.
        /// </summary>
        NesneAyar CreateSetting(PNesne ouu)
        {
            string cmi;
            switch (ouu.Tur)
            {
                case 5: cmi = StringTable.GetString124(); break;
                case 6: cmi = StringTable.GetString125(); break;
                case 4: cmi = StringTable.GetString126(); break;
                case 19: cmi = StringTable.GetString127(); break;
                case 7: cmi = StringTable.GetString135(); break;
                case 8: cmi = StringTable.GetString136(); break;
                case 9: cmi = StringTable.GetString137(); break;
                case 10: cmi = StringTable.GetString129(); break;
                case 11: cmi = StringTable.GetString130(); break;
                case 12: cmi = StringTable.GetString131(); break;
                case 13: cmi = StringTable.GetString132(); break;
                case 15: cmi = StringTable.GetString285(); break;
                case 14: cmi = StringTable.GetString133(); break;
                case 18: cmi = StringTable.GetString141(); break;
                case 17: cmi = StringTable.GetString140(); break;
                case 20: cmi = StringTable.GetString280(); break;
                case 39: cmi = StringTable.GetString279(); break;
                case 42: cmi = StringTable.GetString483(); break;
                case 40: cmi = StringTable.GetString472(); break;
                case 41: cmi = StringTable.GetString473(); break;

                default:
                    return null;
            }

            var cjk = ReadColor(ouu, 6, 255);
            if (cjk.A == 0)
                return null;

            // Reads three time and price slots, so the object's T and P arrays need at least three
            // entries. The width clamp and the right-extension rule match DrawObject. Deger takes
            // double 16, falling back to double 12 and then to 2.
            var koi = new NesneAyar
            {
                Tur = cmi,
                Ad = ouu.Ad,
                T1 = ouu.T[0] * 1000,
                T2 = ouu.T[1] * 1000,
                T3 = ouu.T[2] * 1000,
                P1 = ouu.P[0],
                P2 = ouu.P[1],
                P3 = ouu.P[2],
                Renk = cjk.ToArgb(),
                Kalinlik = (int)Math.Max(1, Math.Min(10, ouu.Int(8, 1))),
                Stil = (int)ouu.Int(7, 0),
                Metin = ouu.Str(1003, StringTable.GetString18())!,
                ArkaPlan = !(ouu.Int(9, 0) == 0),
                UcKose = true,
                SagaUzat = ouu.Dil == 4 ? ouu.Int(10, 1) != 0 || ouu.Int(1016, 0) != 0 : ouu.Int(1016, 0) != 0,
                Deger = ouu.Dbl(16, 0, ouu.Dbl(12, 0, 2))
            };
            if (cmi == StringTable.GetString472()) // ek köşe anları/değerleri (yalnız bu türde)
            {
                koi.TEk = new long[] { ouu.T[3] * 1000, ouu.T[4] * 1000 };
                koi.PEk = new double[] { ouu.P[3], ouu.P[4] };
            }
            var kvs = (int)ouu.Int(1022, 0);
            // Only 1 to 32 levels are copied, and any other count leaves the level arrays unset.
            // Levels are scaled to percent, so 0.618 is stored as 61.8.
            if (kvs > 0 && kvs <= 32) // seviye sayısı, değerler ve açıklamalar
            {
                koi.FiboSeviye = new double[kvs];
                koi.FiboAciklama = new string[kvs];
                for (int i = 0; i < kvs; i++)
                {
                    koi.FiboSeviye[i] = ouu.Dbl(1023, i, 0) * 100;
                    koi.FiboAciklama[i] = ouu.Str(1024, i, StringTable.GetString18());
                }
            }
            // Registers the pair so that FindObject can map back from the setting to its object.
            ownerByObject.Add(koi, ouu);
            return koi;
        }

        /// <summary>
        /// True when an ActionInvoked handler is attached or the chart settings contain any custom
        /// indicator.
        /// </summary>
        bool HasIndicators()
        {
            if (ActionInvoked != null)
                return true;

            foreach (var wpr in Settings.Gostergeler)
                if (IndicatorCatalog.IsCustom(wpr) == true)
                    return true;
            return false;
        }

        /// <summary>
        /// ORs together the latest request flags reported by every source; for example, flags 1 and
        /// 4 give 5, and no sources give 0.
        /// </summary>
        int CombineFlags()
        {
            int knk = 0;
            lock (indexByKey)
                foreach (var mgd in indexByKey.Values)
                    knk |= mgd;

            return knk;
        }

        /// <summary>
        /// bbc and ebb are the first and last visible bar indices. The time list widens the range
        /// by two bars on each side, clamped to the series: with bbc 10, ebb 50 and 52 bars, it
        /// covers bars 8 to 51, which is 44 entries in seconds.
        /// </summary>
        void UpdateRenderState(Rectangle rect, int bbc, int ebb)
        {
            List<Candle> aox = Series.Bars;
            int bob = aox.Count;
            var gaf = Settings.Renk;

            Func<int, int> eea = ToWin32Color;

            int tyll = Math.Max(0, bbc - 2);
            int ttu = Math.Min(bob - 1, ebb + 2);
            long[] tus = new long[Math.Max(0, ttu - tyll + 1)];
            for (int i = 0; i < tus.Length; i++)
                tus[i] = aox[tyll + i].Ts / 1000L;

            var rlvm = new List<int>(); var rlvl = new List<int>(); var rlvk = new List<double>(); var rlvj = new List<double>();
            // For each indicator panel, this records its top relative to the chart, its height and
            // its value range, or 0/0 when no range is known.
            foreach (var txl in indicatorPanels)
            {
                rlvm.Add(txl.Key.Top - rect.Top);
                rlvl.Add(txl.Key.Height);
                double[] rlvi;
                if (txl.Value != null && indicatorRanges.TryGetValue(txl.Value, out rlvi))
                {
                    rlvk.Add(rlvi[0]);
                    rlvj.Add(rlvi[1]);
                }
                else
                {
                    rlvk.Add(0);
                    rlvj.Add(0);
                }
            }

            // Mod is 0 or 2 when the chart type matches the two specific names, and 1 otherwise.
            // The colours are converted with ToWin32Color in a fixed order, and readers of the
            // snapshot rely on that order.
            var gkk = new GrafikAnlik
            {
                Genislik = rect.Width,
                Yukseklik = rect.Height,
                BarSayisi = bob,
                SagIndeks = hoverIndex,
                Aralik = GetStepWidth(),
                SagX = FractionalBarX(rect, hoverIndex) - rect.Left,
                FiyatMin = RangeStart,
                FiyatMax = RangeEnd,
                Log = isLogScale,
                AltUst = rlvm.ToArray(),
                AltYukseklik = rlvl.ToArray(),
                AltMin = rlvk.ToArray(),
                AltMax = rlvj.ToArray(),
                Mod = Settings.Tur == StringTable.GetString257() ? 0 : Settings.Tur == StringTable.GetString261() ? 2 : 1,
                Olcek = Settings.Olcek,
                Izgara = Settings.Izgara,
                Hacim = Settings.Hacim,
                AskCizgi = Settings.AskCizgi,
                BidCizgi = Settings.BidCizgi,
                Donem = Settings.DonemAyirici,
                OtoKaydir = Settings.OtoKaydir,
                Kaydirma = Settings.Kaydirma,
                Ohlc = Settings.OHLC,
                KaydirmaOran = Settings.KaydirmaOran,
                Renk = new int[]
                {
                    eea(gaf.Zemin), eea(gaf.OnPlan), eea(gaf.Izgara),
                    eea(gaf.CubukYukari), eea(gaf.CubukAsagi), eea(gaf.BogaMum), eea(gaf.AyiMum),
                    eea(gaf.Cizgi), eea(gaf.Hacim), eea(gaf.BidCizgi), eea(gaf.AskCizgi), eea(gaf.StopSeviye)
                },
                Yorum = StatusText ?? StringTable.GetString18(),
                Zamanlar = tus,
                ZamanBas = tyll,
                PeriyotSn = BarDurationMs() / 1000L,
                Kullanici = RebuildVisibleObjects()
            };
            LiveFeed = gkk;

            // The layout key joins size, hover index, step, price range, timeframe, symbol and
            // panel count. A change, other than the first recorded key, starts the 250 ms timer
            // when indicators exist. The timer is created once, so its Tick handler is attached
            // only once.
            var hsb = string.Concat(rect.Width, StringTable.GetString609(), rect.Height, StringTable.GetString609(), hoverIndex, StringTable.GetString609(), GetStepWidth(), StringTable.GetString609(), RangeStart.ToString(StringTable.GetString1155()), StringTable.GetString609(), RangeEnd.ToString(StringTable.GetString1155()), StringTable.GetString609(), Settings.Tf, StringTable.GetString609(), Settings.Kod, StringTable.GetString609(), indicatorPanels.Count);
            if (hsb != prompt)
            {
                var ahm = prompt == null;
                prompt = hsb;
                if (!ahm && HasIndicators())
                {
                    if (ReleaseTimer == null)
                    {
                        ReleaseTimer = new Timer();
                        ReleaseTimer.Interval = 250;
                        ReleaseTimer.Tick += this.OnHoldTimerTick;
                    }
                    if (ReleaseTimer.Enabled == false)
                        ReleaseTimer.Start();
                }
            }
        }

        /// <summary>
        /// Null output is ignored. Each listed resource evicts its cached bitmap and is then
        /// removed or replaced, followed by a queued repaint. The sender's request flags replace
        /// its previous value. Any other content is applied later on the UI thread by
        /// OutputApplier, and nothing is queued while there is no window handle.
        /// </summary>
        internal void OnProgramOutput(Object flbd, ProgramCikti cigr)
        {
            if (cigr == null)
                return;

            if (cigr.Kaynaklar != null)
            {
                lock (sources)
                {
                    foreach (var tqpz in cigr.Kaynaklar)
                    {
                        bitmapCache.Remove(tqpz.Ad);
                        if (tqpz.Sil)
                            sources.Remove(tqpz.Ad);
                        else
                            sources[tqpz.Ad] = tqpz;
                    }
                }

                if (IsHandleCreated)
                    BeginInvoke(new Action(Invalidate));
            }

            lock (indexByKey)
            {
                indexByKey[flbd] = cigr.Istek;
            }

            if (cigr.Ayar.Length > 0 || cigr.Giden.Length > 0 || cigr.Yorum != null || cigr.SembolIstek != null || cigr.KullaniciYaz.Length > 0 || cigr.KullaniciSil.Length > 0)
                if (IsHandleCreated)
                    BeginInvoke(new Action(new OutputApplier { Chart = this, Source = flbd, Output = cigr }.ApplyOutput));
        }
    }
}

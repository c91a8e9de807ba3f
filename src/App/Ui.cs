/*
 * Formats and parses UI numbers and times in the invariant culture, saves a form as a PNG from a
 * camera button, posts work to a control's UI thread, describes table columns and draws a
 * flicker-free label. Formatter.IsScaled is shared static state. FormatScaled, ApplyMask,
 * ParseNumber and ValidationMessage all read it, so switching it changes both how prices are shown
 * and how typed prices are converted back. Screenshots go from CreateCaptureButton to
 * SaveScreenshot to CaptureWindow, and any exception is shown in a warning box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Resources;

namespace App
{
    // Форматирование чисел интерфейса в InvariantCulture: десятичный разделитель не зависит от локали.
    public static class Formatter
    {
        static readonly CultureInfo CC = CultureInfo.InvariantCulture;
        /// <summary>
        /// Unix epoch in UTC; millisecond timestamps are added to it and then converted to local
        /// time.
        /// </summary>
        static readonly DateTime CE = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
        /// <summary>
        /// Static and process-wide, so one assignment affects every form that formats or parses
        /// prices.
        /// </summary>
        public static bool IsScaled;                 // отображаемые цены масштабируются курсом
        public static string NormalizeValue(string t)
        {
            // Null and all-whitespace input both end up as the same fallback value; anything else
            // is trimmed and lowercased invariantly, so matching is case-insensitive in every
            // locale.
            string x = (t ?? StringTable.GetString18()).Trim().ToLowerInvariant();
            if (x.Length == 0) return StringTable.GetString18();
            // A prefix, substring or exact match all collapse to one canonical value; any other
            // input passes through lowercased.
            if (x.StartsWith(StringTable.aHu()) || x.Contains(StringTable.aHV()) || x == StringTable.aHv()) return StringTable.aHW();
            return x;
        }
        public static string FormatNumber(double v) { return v.ToString(StringTable.aHw(), CC).Replace(StringTable.fn(), StringTable.GetString323()); }
        public static string FormatFixed(double v, int decimals) { return v.ToString(StringTable.Xf() + decimals, CC); }
        public static string FormatInvariant(double v) { return v.ToString(StringTable.aHX(), CC); }
        /// <summary>
        /// Rounding to six places first removes binary noise, e.g. 0.1+0.2 = 0.30000000000000004 is
        /// shown as 0.3.
        /// </summary>
        public static string FormatRounded(double v) { v = Math.Round(v * 1000000d) / 1000000d; return v.ToString(StringTable.aHx(), CC).Replace(StringTable.fn(), StringTable.GetString323()); }
        /// <summary>
        /// Scales only when IsScaled and the rate is positive, e.g. v=2, dm=1.5 shows
        /// FormatRounded(3); a zero, negative or NaN rate falls back to the unscaled value.
        /// </summary>
        public static string FormatScaled(double v, double dm) { return IsScaled && dm > 0 ? FormatRounded(v*dm) : FormatInvariant(v); }
        public static string ApplyMask(string t) { return IsScaled ? StringTable.aHY() : t; }
        // ввод цены: при масштабировании переводится обратно делением на курс
        public static double ParseNumber(string v, double dm) { string s = (v ?? StringTable.GetString18()).Replace(StringTable.GetString323(), StringTable.GetString18()).Replace(StringTable.aHy(), StringTable.GetString18()).Replace(StringTable.aHZ(), StringTable.GetString18()).Trim().Replace(',', '.'); double d; if (s.Length == 0 || !double.TryParse(s, NumberStyles.AllowDecimalPoint, CC, out d) || d <= 0) return double.NaN; if (!IsScaled || !(dm > 0)) return d; return d/dm; }
        /// <summary>
        /// Returns null when valid. A value must be a whole number of hundredths within 1e-6: 1.23
        /// gives r≈123 and passes, 1.234 gives 123.4 and fails. In scaled mode the step is reported
        /// in display units as 0.01*dm.
        /// </summary>
        public static string ValidationMessage(double v,double dm) { bool sl=IsScaled && dm>0; if (double.IsNaN(v) || v <= 0) return Translator.Translate(sl ? StringTable.ahA() : StringTable.aHz()); double r=v/0.01; if (v < 0.009999999 || Math.Abs(r - Math.Round(r)) > 0.000001) return sl ? string.Format(Translator.Translate(StringTable.ahB()), FormatRounded(0.01*dm)) : Translator.Translate(StringTable.aha()); return null; }
        public static double RoundCents(double v) { return Math.Round(v * 100d) / 100d; }   // округление суммы до сотых
        /// <summary>
        /// t is milliseconds since the epoch; zero or negative means no time and yields the
        /// fallback value.
        /// </summary>
        public static string FormatTimestamp(double t) { if (t <= 0) return StringTable.GetString18(); var e=CE; var u=e.AddMilliseconds(t); return u.ToLocalTime().ToString(StringTable.dW()); }
        public static string FormatTimestampLong(double t) { if (t <= 0) return StringTable.GetString18(); var e=CE; var u=e.AddMilliseconds(t); return u.ToLocalTime().ToString(StringTable.fg()); }
        // ISO-время (UTC) → локальное; не-дата — как есть
        public static string FormatDateString(string s) { DateTime d; return DateTime.TryParse(s, CC, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d.ToLocalTime().ToString(StringTable.fl()) : s; }
        public static string FormatDateStringLong(string s) { DateTime d; return DateTime.TryParse(s, CC, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d.ToLocalTime().ToString(StringTable.fg()) : s; }
        // число знаков после запятой под масштаб цены (заданное — не больше 8)
        public static int DecimalPlaces(double r, int d) { if (d > 0) return Math.Min(d, 8); if (r >= 1000) return 2; if (r >= 10) return 3; if (r >= 0.1) return 5; return 6; }
    }

    // Снимок формы в PNG: PrintWindow, при неудаче — DrawToBitmap.
    public static class ScreenCapture
    {
        [DllImport("user32.dll")] static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);

        /// <summary>
        /// Draws a 16×16 camera glyph: grey body and top, white lens ring, blue centre. The caller
        /// owns the bitmap.
        /// </summary>
        public static Bitmap CreateIcon() { var b = new Bitmap(16,16); using (var g = Graphics.FromImage(b)) { g.SmoothingMode = SmoothingMode.AntiAlias; using (var v = new SolidBrush(Color.FromArgb(90, 96, 104))) { g.FillRectangle(v, 1, 5, 14, 9); g.FillRectangle(v, 5, 3, 5, 2); } g.FillEllipse(Brushes.White, 5, 7, 6, 6); using (var v = new SolidBrush(Color.FromArgb(29, 78, 216))) g.FillEllipse(v, 6, 8, 4, 4); } return b; }

        // содержимое окна формы → битмап
        public static Bitmap CaptureWindow(Form f) {
            // Bitmap throws on a zero dimension, e.g. for a minimized form, hence the floor of 1.
            var img = new Bitmap(Math.Max(1, f.Width), Math.Max(1, f.Height));
            using (var g = Graphics.FromImage(img)) {
                IntPtr dc = g.GetHdc();
                // 0x2 is PW_RENDERFULLCONTENT. The HDC is released before DrawToBitmap because the
                // Graphics stays locked while it is held; zeroing dc stops the finally block from
                // releasing it twice.
                try { if (!PrintWindow(f.Handle, dc, 0x2)) { g.ReleaseHdc(dc); dc = IntPtr.Zero; f.DrawToBitmap(img, new Rectangle(0,0,img.Width,img.Height)); } }
                finally { if (dc != IntPtr.Zero) g.ReleaseHdc(dc); }
            }
            // The caller must dispose the returned bitmap.
            return img;
        }

        // кнопка-камера → диалог сохранения PNG. nameFn: имя файла (без расширения/даты),
        // onSave: куда положить путь после успешного сохранения (null = только сохранить).
        public static Button CreateCaptureButton(Form f,Func<string> nameFn,string title,Action<string> onSave) { var b = new Button { Image = CreateIcon(), Width = 34, Height = 25 }; var v = new ToolTip(); v.SetToolTip(b, title); b.Click += delegate {
            // The file name is computed at click time, and capture or save errors become a warning
            // box instead of escaping the event handler.
            try { string p = SaveScreenshot(f, nameFn != null ? nameFn() : StringTable.GetString4911(), title); if (p != null && onSave != null) onSave(p); }
            catch (Exception ex) { MessageBox.Show(f, ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }; return b; }
        /// <summary>
        /// The window is captured before the dialog opens, so the dialog is not in the image. The
        /// name is n plus the current local time; null means the user cancelled.
        /// </summary>
        public static string SaveScreenshot(Form f,string n,string title)
        { using (var bmp = CaptureWindow(f)) using (var sfd = new SaveFileDialog { Filter = StringTable.ahb(), FileName = n + StringTable.GetString239() + System.DateTime.Now.ToString(StringTable.ahC()) + StringTable.GetString164(), Title = title })
        { if (sfd.ShowDialog(f) != DialogResult.OK) return null; bmp.Save(sfd.FileName, ImageFormat.Png); return sfd.FileName; } }
    }

    public static class UiDispatch
    {
        public static void BeginInvokeSafe(Control c, Action a) {
            // Calls are silently dropped for null, disposed or handle-less controls, where
            // BeginInvoke would throw. The catch covers a handle destroyed between this check and
            // the call.
            if (c == null || c.IsDisposed || c.Disposing || !c.IsHandleCreated) return;
            try { c.BeginInvoke(a); } catch (InvalidOperationException) { }
        }
    }

    public class ColumnSpec
    {
        public string Header;
        public int Width;
        public bool AlignRight;
        public bool Hidden;
        public ColumnSpec(string header, int width, bool alignRight) { this.Header = header; this.Width = width; this.AlignRight = alignRight; }
        public static ColumnSpec Create(string header, int width) { return new ColumnSpec(header, width, false); }
        public static ColumnSpec CreateRightAligned(string header, int width) { return new ColumnSpec(header, width, true); }
        /// <summary>
        /// The factories fix each AlignRight/Hidden combination, so callers never set the flags by
        /// hand.
        /// </summary>
        public static ColumnSpec CreateHidden(string header, int width) { return new ColumnSpec(header, width, false) { Hidden = true }; }
        public static ColumnSpec CreateRightAlignedHidden(string header, int width) { return new ColumnSpec(header, width, true) { Hidden = true }; }
    }

    // Надпись без мерцания: перерисовывается только при смене текста.
    public class TextLabel : Control
    {
        public ContentAlignment TextAlignment;
        /// <summary>
        /// Opaque with AllPaintingInWmPaint skips background erasing; OnPaint fills the whole
        /// client area itself.
        /// </summary>
        public TextLabel() { SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true); }
        protected override void OnPaintBackground(PaintEventArgs e) { }
        protected override void OnPaint(PaintEventArgs e)
        {
            using (var b = new SolidBrush(BackColor)) e.Graphics.FillRectangle(b, ClientRectangle);
            // Long text is cut with an ellipsis and kept on one vertically centred line.
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }
        /// <summary>
        /// Comparing first means repeated identical updates trigger no repaint.
        /// </summary>
        public void SetText(string t) { if (Text != t) { Text = t; Invalidate(); } }
    }
}

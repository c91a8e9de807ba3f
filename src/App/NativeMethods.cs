/*
 * Wraps the Win32 user32, gdi32 and comctl32 calls used for custom painting, plus two helpers that
 * fill rectangles and draw single-line aligned text directly onto a device context. The helpers
 * keep GDI objects in static dictionaries: brushes by packed color, font handles by font instance
 * and again by name, size, style and character set, and text heights by font handle. Repeated
 * paints therefore reuse the same handles instead of creating new ones. Text drawing selects its
 * font, colors and alignment into the passed device context and leaves them selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App;

internal static class NativeMethods
{
    // GDI handles keyed by their (immutable) values so repeated painting
    // doesn't create and destroy brush/font handles on every call.
    private static readonly Dictionary<int, nint> brushCache = new();

    /// <summary>
    /// Second-level cache keyed by a font's name, point size, style and character set, so distinct
    /// Font instances that describe the same font share one handle.
    /// </summary>
    private static readonly Dictionary<string, nint> fontHandleCache = new();

    /// <summary>
    /// Text cell height (tmHeight) per font handle, used for vertical centering; fonts that share a
    /// handle share this measurement.
    /// </summary>
    private static readonly Dictionary<nint, int> textHeightCache = new();
    /// <summary>
    /// First-level cache keyed by Font instance, so the string key needn't be built on every draw;
    /// its values are handles held in fontHandleCache.
    /// </summary>
    private static readonly Dictionary<Font, nint> fontCache = new();

    [DllImport("user32.dll", EntryPoint = "BeginPaint")]
    public static extern nint BeginPaint(nint hWnd, out PaintStruct paint);

    [DllImport("user32.dll", EntryPoint = "EndPaint")]
    public static extern bool EndPaint(nint hWnd, ref PaintStruct paint);

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    public static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    /// <summary>
    /// Overload that passes a rectangle by reference as lParam, for messages that read or fill a
    /// RECT.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    public static extern nint SendMessageW(nint hWnd, int msg, nint wParam, ref NativeRect lParam);

    [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
    public static extern bool IsWindowVisible(nint hWnd);

    [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    public static extern bool GetWindowRect(nint hWnd, out NativeRect rect);

    [DllImport("user32.dll", EntryPoint = "ScreenToClient")]
    public static extern bool ScreenToClient(nint hWnd, ref NativePoint point);

    [DllImport("user32.dll", EntryPoint = "FillRect")]
    private static extern int FillRect(nint hdc, ref NativeRect rect, nint brush);

    [DllImport("user32.dll", EntryPoint = "DrawTextW", CharSet = CharSet.Unicode)]
    private static extern int DrawText(nint hdc, string text, int count, ref NativeRect rect, uint format);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
    public static extern nint CreateCompatibleDC(nint hdc);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
    public static extern nint CreateCompatibleBitmap(nint hdc, int width, int height);

    [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
    public static extern nint SelectObject(nint hdc, nint gdiObject);

    [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
    public static extern bool DeleteDC(nint hdc);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    public static extern bool DeleteObject(nint gdiObject);

    /// <summary>
    /// The previous origin is taken as a raw pointer; passing zero means it isn't returned.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "SetViewportOrgEx")]
    public static extern bool SetViewportOrgEx(nint hdc, int x, int y, nint previousOrigin);

    [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
    public static extern bool BitBlt(nint hdc, int x, int y, int width, int height, nint hdcSource, int sourceX, int sourceY, int rasterOp);

    [DllImport("gdi32.dll", EntryPoint = "RectVisible")]
    public static extern bool RectVisible(nint hdc, ref NativeRect rect);

    [DllImport("gdi32.dll", EntryPoint = "CreateSolidBrush")]
    private static extern nint CreateSolidBrush(int color);

    [DllImport("gdi32.dll", EntryPoint = "SetTextColor")]
    private static extern int SetTextColor(nint hdc, int color);

    [DllImport("gdi32.dll", EntryPoint = "SetBkMode")]
    private static extern int SetBkMode(nint hdc, int mode);

    [DllImport("gdi32.dll", EntryPoint = "SetTextAlign")]
    private static extern uint SetTextAlign(nint hdc, uint align);

    [DllImport("gdi32.dll", EntryPoint = "ExtTextOutW", CharSet = CharSet.Unicode)]
    private static extern bool ExtTextOut(nint hdc, int x, int y, uint options, ref NativeRect rect, string text, int count, nint dx);

    [DllImport("gdi32.dll", EntryPoint = "GetTextExtentPoint32W", CharSet = CharSet.Unicode)]
    private static extern bool GetTextExtentPoint32(nint hdc, string text, int count, out NativeSize size);

    [DllImport("gdi32.dll", EntryPoint = "GetTextMetricsW", CharSet = CharSet.Unicode)]
    private static extern bool GetTextMetrics(nint hdc, out NativeTextMetric metrics);

    [DllImport("comctl32.dll", EntryPoint = "ImageList_Draw")]
    public static extern bool ImageList_Draw(nint imageList, int index, nint hdc, int x, int y, int style);

    /// <summary>Fill a rectangle via GDI using a cached solid brush (no per-call handle churn).</summary>
    public static void FillSolidRect(nint hdc, int x, int y, int x2, int y2, Color color)
    {
        // Nothing is drawn for an empty or inverted rectangle or a fully transparent color; any
        // other alpha is ignored, since the Win32 color keeps only red, green and blue.
        if (x2 <= x || y2 <= y || color.A == 0) return;
        // ToWin32 packs red in the low byte, then green, then blue, so pure red gives 255 and pure
        // blue 0xFF0000; equal keys share one brush.
        int key = System.Drawing.ColorTranslator.ToWin32(color);
        if (!brushCache.TryGetValue(key, out nint brush))
        {
            // Each brush is created once per color and kept in the cache; none is deleted here.
            brush = CreateSolidBrush(key);
            brushCache[key] = brush;
        }
        // x2 and y2 are exclusive edges: FillRect paints up to but not including Right and Bottom,
        // so (0,0)-(10,5) fills 10 by 5 pixels.
        var r = new NativeRect { Left = x, Top = y, Right = x2, Bottom = y2 };
        FillRect(hdc, ref r, brush);
    }

    /// <summary>Returns the GDI font handle for <paramref name="font"/>, cached per font instance.</summary>
    private static nint GetFontHandle(Font font)
    {
        if (fontCache.TryGetValue(font, out nint cached)) return cached;
        nint created = CreateFontHandle(font);
        // Clearing drops only the instance mapping; the handles stay in fontHandleCache and are
        // found again by string key.
        if (fontCache.Count > 256) fontCache.Clear(); // distinct fonts should be few; cap the cache defensively
        fontCache[font] = created;
        return created;
    }

    private static nint CreateFontHandle(Font font)
    {
        // The unit-separator character keeps fields from running together, and the invariant
        // culture keeps the size text independent of the locale's decimal separator.
        string key = font.Name + "\u001f" + font.SizeInPoints.ToString(CultureInfo.InvariantCulture) + "\u001f" + (int)font.Style + "\u001f" + font.GdiCharSet;
        if (!fontHandleCache.TryGetValue(key, out nint hfont))
        {
            // ToHfont creates a new GDI font on each call, which is why the result is stored by
            // key.
            hfont = font.ToHfont();
            fontHandleCache[key] = hfont;
        }
        return hfont;
    }

    /// <summary>
    /// Always truncates with an ellipsis; call DrawTextAlignedEllipsis with false to clip instead.
    /// </summary>
    public static void DrawTextAligned(nint hdc, string text, Font font, Color color, int x1, int y1, int x2, int y2,
        HorizontalAlignment align) => DrawTextAlignedEllipsis(hdc, text, font, color, x1, y1, x2, y2, align, ellipsis: true);

    /// <remarks>
    /// When <paramref name="ellipsis"/> is true, text wider than the rect is cut short with an ellipsis;
    /// otherwise it is simply clipped at the rect.
    /// </remarks>
    public static void DrawTextAlignedEllipsis(nint hdc, string text, Font font, Color color, int x1, int y1, int x2, int y2,
        HorizontalAlignment align, bool ellipsis)
    {
        // Null or empty text, or a rectangle with no width, draws nothing and leaves the device
        // context unchanged.
        if (string.IsNullOrEmpty(text) || x2 <= x1) return;
        nint hfont = GetFontHandle(font);
        // The font stays selected after return; the previously selected object isn't restored.
        SelectObject(hdc, hfont);
        SetBkMode(hdc, 1); // TRANSPARENT
        SetTextColor(hdc, System.Drawing.ColorTranslator.ToWin32(color));
        // Single-line vertical centering.
        if (!textHeightCache.TryGetValue(hfont, out int textH))
        {
            // Measured once per handle, with that font already selected into this device context.
            GetTextMetrics(hdc, out NativeTextMetric metrics);
            textH = metrics.tmHeight;
            textHeightCache[hfont] = textH;
        }
        var rect = new NativeRect { Left = x1, Top = y1, Right = x2, Bottom = y2 };
        GetTextExtentPoint32(hdc, text, text.Length, out NativeSize measured);
        // Width is compared with the full rectangle width; text measuring 120 between x1=0 and
        // x2=100 doesn't fit.
        bool fits = measured.Width <= x2 - x1;
        if (!fits && ellipsis)
        {
            SetTextAlign(hdc, 0); // LEFT/TOP; DrawText handles alignment itself
            // DT_END_ELLIPSIS | DT_NOPREFIX | DT_SINGLELINE | DT_VCENTER, plus DT_RIGHT (2) / DT_CENTER (1) / DT_LEFT (0).
            uint ellipsisFlags = 0x8824u | (uint)(align == HorizontalAlignment.Right ? 2 : align == HorizontalAlignment.Center ? 1 : 0);
            // DrawText centers vertically itself, so yPt and textH aren't needed on this path.
            DrawText(hdc, text, text.Length, ref rect, ellipsisFlags);
            return;
        }
        // Single-line: top-aligned ExtTextOut at a vertically centered y, clipped to the rect (ETO_CLIPPED = 4).
        int yPt = y1 + (y2 - y1 - textH) / 2;
        // yPt centers the text cell: y1=10, y2=30, textH=16 gives 10 + (20-16)/2 = 12. Right and
        // center alignment apply only when the text fits; overflowing text without ellipsis falls
        // to left alignment so its start stays visible.
        if (align == HorizontalAlignment.Right && fits)
        {
            // TA_RIGHT = 2 — x is the right clip edge.
            SetTextAlign(hdc, 2u);
            ExtTextOut(hdc, x2, yPt, 4u, ref rect, text, text.Length, IntPtr.Zero);
        }
        else if (align == HorizontalAlignment.Center && fits)
        {
            // TA_CENTER = 6 — x is the horizontal center.
            SetTextAlign(hdc, 6u);
            // Integer division rounds down, so x1=0 and x2=101 center at 50.
            ExtTextOut(hdc, (x1 + x2) / 2, yPt, 4u, ref rect, text, text.Length, IntPtr.Zero);
        }
        else
        {
            // TA_LEFT | TA_TOP = 0 — x is the left clip edge.
            SetTextAlign(hdc, 0u);
            // Also reached for text that doesn't fit when ellipsis is off; ETO_CLIPPED cuts it at
            // the rectangle.
            ExtTextOut(hdc, x1, yPt, 4u, ref rect, text, text.Length, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Returns -1 when no image has the key, as IndexOfKey does.
    /// </summary>
    public static int GetImageIndexByKey(ImageList list, string key) => list.Images.IndexOfKey(key);

    /// <summary>
    /// Mirrors the Unicode TEXTMETRICW layout field by field; order and sizes must match for
    /// GetTextMetricsW to fill it correctly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NativeTextMetric
    {
        public int tmHeight;
        public int tmAscent;
        public int tmDescent;
        public int tmInternalLeading;
        public int tmExternalLeading;
        public int tmAveCharWidth;
        public int tmMaxCharWidth;
        public int tmWeight;
        public int tmOverhang;
        public int tmDigitizedAspectX;
        public int tmDigitizedAspectY;
        public char tmFirstChar;
        public char tmLastChar;
        public char tmDefaultChar;
        public char tmBreakChar;
        public byte tmItalic;
        public byte tmUnderlined;
        public byte tmStruckOut;
        public byte tmPitchAndFamily;
        public byte tmCharSet;
    }

    /// <summary>
    /// Win32 RECT layout; Right and Bottom are exclusive edges.
    /// </summary>
    public struct NativeRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public struct NativeSize
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Mirrors PAINTSTRUCT; the 32-byte reserved array is needed so the struct matches the size
    /// BeginPaint writes.
    /// </summary>
    public struct PaintStruct
    {
        public nint Hdc;
        public int EraseBackground;

        public NativeRect PaintRect;

        public int Restore;
        public int IncUpdate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Reserved;
    }

    public struct NativePoint
    {
        public int X;
        public int Y;
    }
}

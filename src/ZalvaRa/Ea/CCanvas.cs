using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// Grafiksel Arayüz çizimlerinde dahil edilebilen, içinde resim, çizgi ve metin çizimlerinin hazır bulunduğu bir sınıftır.
    /// </summary>
    public class CCanvas
    {
        protected int m_width;                               // Genişlik
        protected int m_height;                              // Yükseklik
        protected string m_rcname = "";                      // Grafik kaynağının adı
        protected string m_objname = "";                     // Nesne adı
        protected int m_format;                              // Renk formatı
        protected MqlArray<int> m_pixels = new MqlArray<int>(0);  // Piksel dizisi
        protected int m_alpha = 255;                         // Saydamlık seviyesi
        protected string m_fontname = "Arial";              // Yazıtipi
        protected int m_fontsize = 10;                       // Yazıtipi boyutu
        protected long m_chart_id;
        protected int m_fontflags;
        protected double m_fontangle;

        private static MqlBase Program { get { return MqlBase.Aktif; } }


        /// <summary>
        /// Grafik nesnesini oluşturur. <br/>-bool CCanvas::Create( string name, // grafik etiket adı <br/>                 int width,  // genişlik <br/>                 int height, // yükseklik <br/>                 ENUM_COLOR_FORMAT clrfmt=COLOR_FORMAT_XRGB_NOALPHA // renk modeli )
        /// </summary>
        public bool Create(string name, int width, int height, int clrfmt = 0)
        {
            if (width <= 0 || height <= 0)
                return false;
            m_width = width;
            m_height = height;
            m_format = clrfmt;
            // The resource name gets a "::" prefix and a tick-based suffix, so two canvases
            // created with the same name usually get different resources; the suffix repeats every
            // 100000 ticks, so a clash is still possible.
            m_rcname = "::" + name + (DateTime.UtcNow.Ticks % 100000);
            // The buffer is row-major with width*height entries, and every index below is y *
            // m_width + x. For example, 200x100 gives 20000 pixels, and (5, 2) sits at index 205.
            m_pixels.Resize(width * height);
            return true;
        }


        /// <summary>
        /// Grafik nesnesini oluşturur<br/>-bool CCanvas::CreateBitmap( const long chart_id, // gösterge ID <br/>                       const int subwin,   // alt pencere indeksi <br/>                       string name,        // grafik etiket adı <br/>                       const datetime time,// zaman <br/>                       const double price, // fiyat <br/>                       int width,          // genişlik <br/>                       int height,         // yükseklik <br/>                       ENUM_COLOR_FORMAT clrfmt=COLOR_FORMAT_XRGB_NOALPHA // renk modeli )
        /// </summary>
        public bool CreateBitmap(string name, long time, double price, int width, int height, int clrfmt = 0)
        { return CreateBitmap(0, 0, name, time, price, width, height, clrfmt); }

        public bool CreateBitmap(long chart_id, int subwin, string name,
                                 long time, double price, int width, int height, int clrfmt = 0)
        {
            // Create validates the size and sets the resource name, so it has to run before the
            // host object is bound to m_rcname.
            if (!Create(name, width, height, clrfmt)) return false;
            m_objname = name;
            m_chart_id = chart_id;
            // With no active host, the buffer has already been sized but nothing is registered,
            // and the method returns false.
            var b = Program; if (b == null) return false;
            b._NesneOlustur(name, 26, subwin, time, price);          // 26 = BITMAP
            b._NesneMetin(name, 1034, m_rcname);                  // 1034 = BITMAPRESOURCE
            return Update();
        }

        /// <summary>
        /// Grafik nesnesini oluşturur<br/>-bool CCanvas::CreateBitmapLabel( const long chart_id, // gösterge ID <br/>                            const int subwin,   // alt pencere indeksi <br/>                            string name,        // grafik etiket adı <br/>                            int x,              // X koordinatı <br/>                            int y,              // Y koordinatı <br/>                            int width,          // genişlik <br/>                            int height,         // yükseklik <br/>                            ENUM_COLOR_FORMAT clrfmt=COLOR_FORMAT_XRGB_NOALPHA // renk modeli )
        /// </summary>
        public bool CreateBitmapLabel(string name, int x, int y, int width, int height, int clrfmt = 0)
        { return CreateBitmapLabel(0, 0, name, x, y, width, height, clrfmt); }

        public bool CreateBitmapLabel(long chart_id, int subwin, string name,
                                      int x, int y, int width, int height, int clrfmt = 0)
        {
            // The order matches CreateBitmap: the buffer and resource name are ready before the
            // label object refers to them.
            if (!Create(name, width, height, clrfmt)) return false;
            m_objname = name;
            m_chart_id = chart_id;
            var b = Program; if (b == null) return false;
            b._NesneOlustur(name, 24, subwin, 0, 0);                 // 24 = BITMAP_LABEL
            b._NesneTam(name, 102, x);
            b._NesneTam(name, 103, y);
            b._NesneTam(name, 1010, width);                        // XSIZE
            b._NesneTam(name, 1011, height);                       // YSIZE
            b._NesneMetin(name, 1034, m_rcname);                  // BITMAPRESOURCE
            return Update();
        }

        /// <summary>
        /// Var olan bir grafik nesnesine bağlanma desteklenmez; her zaman false döndürür.<br/>- !CCanvas::Attach(long chart_id, string objname, clrfmt=COLOR_FORMAT_XRGB_NOALPHA )
        /// </summary>
        public bool Attach(long chart_id, string objname, int clrfmt = 0)
        {
            return false;
        }

        /// <summary>
        /// Boyali nesneyi siler.<br/>-void CCanvas::Destroy()
        /// </summary>
        public void Destroy()
        {
            var b = Program;
            if (b != null)
            {
                // The chart object is deleted only when a Create* call named one. The resource is
                // removed whether or not there is an object.
                if (m_objname.Length > 0) b._NesneSil(m_objname);
                b._KaynakSil(m_rcname);
            }
            // Only the size is reset. The pixel buffer keeps its last allocation until Create or
            // Resize runs again.
            m_width = m_height = 0;
        }

        /// <summary>
        /// Nesnenin adını döndürür.<br/>-string CCanvas::ChartObjectName()
        /// </summary>
        public string ChartObjectName() { return m_objname; }

        /// <summary>
        /// Boyama kaynaginin adını döndürür.<br/>-string CCanvas::ResourceName()
        /// </summary>
        public string ResourceName() { return m_rcname; }


        /// <summary>
        /// Boyali alanin enini döndürür.<br/>-int CCanvas::Width()
        /// </summary>
        public int Width() { return m_width; }

        /// <summary>
        /// Boyali alanin yüksekligini döndürür.<br/>-int CCanvas::Height()
        /// </summary>
        public int Height() { return m_height; }

        /// <summary>
        /// Grafik nesnesini verilen boyutlarla yeniden biçimlendirir.<br/>-bool CCanvas::Resize(int width, int height)
        /// </summary>
        public bool Resize(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return false;
            m_width = width;
            m_height = height;
            // Existing pixels are not remapped, so after a width change the old rows land at
            // shifted positions. Callers usually Erase afterwards.
            m_pixels.Resize(width * height);
            var b = Program;
            // The host size properties are updated only for a canvas that owns a chart object; a
            // bare Create has none.
            if (b != null && m_objname.Length > 0)
            {
                b._NesneTam(m_objname, 1010, width);
                b._NesneTam(m_objname, 1011, height);
            }
            return true;
        }

        /// <summary>
        /// Grafigi günceller.<br/>-void CCanvas::Update(bool redraw)
        /// </summary>
        public void Update(bool redraw = true) { Update_(); }
        /// <summary>
        /// Update(bool) throws away the result, while this private overload keeps it so the
        /// creation paths can report whether the write succeeded.
        /// </summary>
        bool Update() { return Update_(); }
        bool Update_()
        {
            var b = Program;
            return b != null && b._KaynakYaz(m_rcname, m_pixels, m_width, m_height, m_format);
        }

        /// <summary>
        /// Boyali alan saydamligini ayarlar.<br/>-void CCanvas::TransparentLevelSet(uchar value)
        /// </summary>
        public void TransparentLevelSet(int value) { m_alpha = value & 255; }

        /// <summary>
        /// Boyali alan saydamligini döndürür.<br/>-uchar CCanvas::TransparentLevel()
        /// </summary>
        public int TransparentLevel() { return m_alpha; }

        /// <summary>
        /// Grafik nesnesinde renk ile boyama yapar.<br/>-void CCanvas::Erase(const uint clr=0)
        /// </summary>
        public void Erase(int clr = 0)
        {
            var d = m_pixels.Ham();
            // Erase writes the raw value without blending, so a transparent color really clears
            // the pixels, unlike PixelSet.
            for (int i = 0; i < d.Length; i++) d[i] = clr;
            var b = Program;
            // Queued text is cleared together with the pixels, so text from an earlier frame does
            // not reappear.
            if (b != null) b._DiziYaziTemizle(m_pixels);
        }


        /// <summary>
        /// Renk döndürür.<br/>-uint CCanvas::PixelGet(int x, int y)
        /// </summary>
        public int PixelGet(int x, int y)
        {
            // Out-of-range reads return 0 instead of throwing.
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return 0;
            return m_pixels.Ham()[y * m_width + x];
        }

        /// <summary>
        /// (x e y) koordinatlarina clr (renk) ile boyama yapar.<br/>-void CCanvas::PixelSet(int x, int y, uint clr)
        /// </summary>
        public void PixelSet(int x, int y, int clr)
        {
            // All shape drawing goes through this clipped, blended write, so shapes may extend
            // past the edges.
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels.Ham()[y * m_width + x] = Karistir(m_pixels.Ham()[y * m_width + x], clr);
        }

        // ARGB_Normal karışımı; COLOR_FORMAT_ARGB_RAW raw değer yazar.
        private int Karistir(int alt, int ust)
        {
            // Format 0 ignores the incoming alpha and forces it to 255. Format 1 stores the value
            // exactly as given. Every other format blends over the pixel already there.
            if (m_format == 0) return ust | unchecked((int)0xff000000);
            uint a = (uint)ust >> 24;
            if (a == 255 || m_format == 1) return ust;
            if (a == 0) return alt;
            uint ab = (uint)alt;
            // Each channel is weighted by the top alpha. With a = 128, top red 255 and bottom red
            // 0, the result is (255*128 + 0*127)/255 = 128.
            Func<int, uint> k = (s) => (uint)((int)(((uint)ust >> s) & 255) * (int)a
                                            + ((ab >> s) & 255) * (255 - a)) / 255;
            // The combined alpha is a + bottomAlpha*(255-a)/255, capped at 255. For example, a =
            // 128 over an opaque pixel gives 128 + 255*127/255 = 255.
            uint o = Math.Min(255u, a + (((ab >> 24) & 255) * (255 - a)) / 255);   // α birleşik
            return (int)((o << 24) | (k(16) << 16) | (k(8) << 8) | k(0));
        }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile boyayarak dikdörtgen çizer.<br/>-void CCanvas::FillRectangle(int x1, int y1, int x2, int y2, uint clr)
        /// </summary>
        public void FillRectangle(int x1, int y1, int x2, int y2, int clr)
        {
            if (x1 > x2) { int t = x1; x1 = x2; x2 = t; }
            if (y1 > y2) { int t = y1; y1 = y2; y2 = t; }
            // The corners are sorted first and the loop bounds are clamped to the buffer, so
            // reversed or off-canvas corners still fill only the visible part.
            for (int y = Math.Max(0, y1); y <= Math.Min(m_height - 1, y2); y++)
                for (int x = Math.Max(0, x1); x <= Math.Min(m_width - 1, x2); x++)
                    PixelSet(x, y, clr);
        }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile boyayarak DOLDURMADAN dikdörtgen çizer.<br/>-void CCanvas::Rectangle(int x1, int y1, int x2, int y2, uint clr)
        /// </summary>
        public void Rectangle(int x1, int y1, int x2, int y2, int clr)
        {
            LineHorizontal(x1, x2, y1, clr);
            LineHorizontal(x1, x2, y2, clr);
            LineVertical(x1, y1, y2, clr);
            LineVertical(x2, y1, y2, clr);
        }

        /// <summary>
        /// (x1' den x2' ye, y) koordinatlarinda clr (renk) ile boyayarak yatay bir çizgi çizer.<br/>-void CCanvas::LineHorizontal(int x1, int x2, int y, uint clr)
        /// </summary>
        public void LineHorizontal(int x1, int x2, int y, int clr)
        {
            if (x1 > x2) { int t = x1; x1 = x2; x2 = t; }
            for (int x = x1; x <= x2; x++) PixelSet(x, y, clr);
        }

        /// <summary>
        /// (y1' den y2' ye, x) koordinatlarinda clr (renk) ile boyayarak dikey bir çizgi çizer.<br/>-void CCanvas::LineVertical(int x, int y1, int y2, uint clr)
        /// </summary>
        public void LineVertical(int x, int y1, int y2, int clr)
        {
            if (y1 > y2) { int t = y1; y1 = y2; y2 = t; }
            for (int y = y1; y <= y2; y++) PixelSet(x, y, clr);
        }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile boyayarak bir çizgi çizer.<br/>-void CCanvas::Line(int x1, int y1, int x2, int y2, uint clr)
        /// </summary>
        public void Line(int x1, int y1, int x2, int y2, int clr)
        {
            // The integer line stepping moves x, y, or both on each step, using only additions and
            // signed error terms.
            int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
            int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
            int err = dx + dy;
            // The guard caps a line at 100000 pixels, so extremely long lines are cut short
            // instead of looping for a very long time.
            for (int guard = 0; guard < 100000; guard++)
            {
                PixelSet(x1, y1, clr);
                if (x1 == x2 && y1 == y2) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x1 += sx; }
                if (e2 <= dx) { err += dx; y1 += sy; }
            }
        }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile bir çizgi çizer (Line ile aynı).<br/>-void CCanvas::LineAA(int x1, int y1, int x2, int y2, uint clr, int style=WRONG_VALUE)
        /// </summary>
        public void LineAA(int x1, int y1, int x2, int y2, int clr, int style = -1)
        { Line(x1, y1, x2, y2, clr); }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile bir çizgi çizer (Line ile aynı).<br/>-void CCanvas::LineWu(int x1, int y1, int x2, int y2, uint clr, int style=WRONG_VALUE)
        /// </summary>
        public void LineWu(int x1, int y1, int x2, int y2, int clr, int style = -1)
        { Line(x1, y1, x2, y2, clr); }

        /// <summary>
        /// (x1 ve y1)' den (x2 ve y2)' ye clr (renk) ile kalın bir çizgi çizer.<br/>-void CCanvas::LineThick(int x1, int y1, int x2, int y2, uint clr, uint size, int style=WRONG_VALUE, int end_style=0)
        /// </summary>
        public void LineThick(int x1, int y1, int x2, int y2, int clr, int size,
                              int style = 0, int end_style = 0)
        {
            // Kalınlık ofset şeridi
            int h = Math.Max(0, size / 2);
            // The line is drawn size/2 times on each side of the center line, so an even size
            // comes out one pixel thicker: size 4 gives 5 rows.
            for (int k = -h; k <= h; k++)
            {
                // The offset is applied across the main direction of the line, vertically for
                // mostly horizontal lines and horizontally otherwise.
                if (Math.Abs(x2 - x1) > Math.Abs(y2 - y1)) Line(x1, y1 + k, x2, y2 + k, clr);
                else Line(x1 + k, y1, x2 + k, y2, clr);
            }
        }

        /// <summary>
        /// x y koordinatlarında belirtilen köşeleri birleştiren açık bir kırık çizgi çizer.<br/>-void CCanvas::Polyline(int &x[],  // X koordinat dizi referansı <br/>                  int &y[],  // Y koordinat dizi referansı <br/>                  uint clr)  // renk
        /// </summary>
        public void Polyline(MqlArray<int> x, MqlArray<int> y, int clr)
        {
            // Mismatched arrays are truncated to the shorter one, and fewer than two points draws
            // nothing.
            int n = Math.Min(x.Length, y.Length);
            for (int i = 1; i < n; i++) Line(x[i - 1], y[i - 1], x[i], y[i], clr);
        }

        /// <summary>
        /// x y koordinatlarında belirtilen köşelerle bir kapalı poligon (çokgen) çizer.<br/>-void CCanvas::Polygon(int &x[],  // X koordinat dizi referansı <br/>               int &y[],  // Y koordinat dizi referansı <br/>               uint clr)  // renk
        /// </summary>
        public void Polygon(MqlArray<int> x, MqlArray<int> y, int clr)
        {
            int n = Math.Min(x.Length, y.Length);
            Polyline(x, y, clr);
            // Two points are not closed back to the start, which would only retrace the same
            // segment.
            if (n > 2) Line(x[n - 1], y[n - 1], x[0], y[0], clr);
        }

        /// <summary>
        /// x y koordinatlarında belirtilen köşelerle boyayarak dolgu yapan bir poligon (çokgen) çizer.<br/>-void CCanvas::FillPolygon(int &x[],  // X koordinat dizi referansı <br/>                   int &y[],  // Y koordinat dizi referansı <br/>                   uint clr)  // renk
        /// </summary>
        public void FillPolygon(MqlArray<int> x, MqlArray<int> y, int clr)
        {
            int n = Math.Min(x.Length, y.Length);
            if (n < 3) return;
            int minY = int.MaxValue, maxY = int.MinValue;
            for (int i = 0; i < n; i++) { minY = Math.Min(minY, y[i]); maxY = Math.Max(maxY, y[i]); }
            // Scan rows are clamped to the canvas. Each row collects where it crosses the edges,
            // then fills between pairs of crossings.
            for (int row = Math.Max(0, minY); row <= Math.Min(m_height - 1, maxY); row++)
            {
                var xs = new List<int>();
                for (int e = 0, p = n - 1; e < n; p = e++)
                {
                    int y1 = y[e], y2 = y[p];
                    // The half-open test counts a vertex shared by two edges only once, which
                    // keeps the crossings paired.
                    if ((y1 <= row && y2 > row) || (y2 <= row && y1 > row))
                        xs.Add(x[e] + (row - y1) * (x[p] - x[e]) / (y2 - y1));
                }
                xs.Sort();
                // Sorted crossings are filled pairwise (even-odd rule). An odd leftover crossing
                // is ignored.
                for (int i = 0; i + 1 < xs.Count; i += 2) LineHorizontal(xs[i], xs[i + 1], row, clr);
            }
        }

        /// <summary>
        /// (x1 ve y1) (x2 ve y2) ve (x3 ve y3) köşelerinden içi boş bir üçgen çizer.<br/>-void CCanvas::Triangle(const int x1, const int y1,  // ilk vertexdeki X ve Y koordinatları <br/>                   const int x2, const int y2,  // ikinci vertexdeki X ve Y koordinatları <br/>                   const int x3, const int y3,  // üçüncü vertexdeki X ve Y koordinatları <br/>                   const uint clr)              // renk
        /// </summary>
        public void Triangle(int x1, int y1, int x2, int y2, int x3, int y3, int clr)
        { Line(x1, y1, x2, y2, clr); Line(x2, y2, x3, y3, clr); Line(x3, y3, x1, y1, clr); }

        /// <summary>
        /// (x1 ve y1) (x2 ve y2) ve (x3 ve y3) köşelerinden boyanarak üçgen çizer.<br/>-void CCanvas::FillTriangle(const int x1, const int y1,  // ilk  vertex in X ve Y koordinatları <br/>                       const int x2, const int y2,  // ikinci vertex in X ve Y koordinatları <br/>                       const int x3, const int y3,  // üçüncü vertex in X ve Y koordinatları <br/>                       const uint clr)              // renk
        /// </summary>
        public void FillTriangle(int x1, int y1, int x2, int y2, int x3, int y3, int clr)
        {
            var xs = new MqlArray<int>(3); var ys = new MqlArray<int>(3);
            xs[0] = x1; xs[1] = x2; xs[2] = x3; ys[0] = y1; ys[1] = y2; ys[2] = y3;
            FillPolygon(xs, ys, clr);
        }

        /// <summary>
        /// Circle (içi boş daire) çizer.<br/>-void CCanvas::Circle(const int x, const int y, const int r, const uint clr)
        /// </summary>
        public void Circle(int x, int y, int r, int clr) { Ellipse(x - r, y - r, x + r, y + r, clr); }

        /// <summary>
        /// Yarıçapı yuvarlayarak içi boş daire çizer (Circle ile aynı).<br/>-void CCanvas::CircleAA(const int x, const int y, const double r, const uint clr)
        /// </summary>
        public void CircleAA(int x, int y, double r, int clr) { Circle(x, y, (int)Math.Round(r), clr); }

        /// <summary>
        /// Filled circle (Boyanarak içi dolu daire) çizer.<br/>-void CCanvas::FillCircle(const int x, const int y, const int r, const uint clr)
        /// </summary>
        public void FillCircle(int x, int y, int r, int clr)
        {
            for (int yy = -r; yy <= r; yy++)
            {
                // With a negative r the loop does not run, so nothing is drawn.
                int half = (int)Math.Sqrt(r * r - yy * yy);
                LineHorizontal(x - half, x + half, y + yy, clr);
            }
        }

        /// <summary>
        /// Ellipse çizer.<br/>-void CCanvas::Ellipse(const int x1, const int y1, const int x2, const int y2, const uint clr)
        /// </summary>
        public void Ellipse(int x1, int y1, int x2, int y2, int clr)
        {
            double cx = (x1 + x2) / 2.0, cy = (y1 + y2) / 2.0;
            double rx = Math.Abs(x2 - x1) / 2.0, ry = Math.Abs(y2 - y1) / 2.0;
            // The number of sampled points grows with the radii, with at least 16, so larger
            // ellipses keep a dotted outline reasonably dense.
            int steps = (int)Math.Max(16, (rx + ry) * 4);
            for (int i = 0; i < steps; i++)
            {
                double a = 2 * Math.PI * i / steps;
                PixelSet((int)Math.Round(cx + rx * Math.Cos(a)), (int)Math.Round(cy + ry * Math.Sin(a)), clr);
            }
        }

        /// <summary>
        /// Ellipse çizer (İçi boya).<br/>-void CCanvas::FillEllipse(const int x1, const int y1, const int x2, const int y2, const uint clr)
        /// </summary>
        public void FillEllipse(int x1, int y1, int x2, int y2, int clr)
        {
            double cx = (x1 + x2) / 2.0, cy = (y1 + y2) / 2.0;
            double rx = Math.Abs(x2 - x1) / 2.0, ry = Math.Abs(y2 - y1) / 2.0;
            // A zero-height ellipse is skipped because the division by ry below would otherwise
            // blow up.
            if (ry <= 0) return;
            for (int y = (int)(cy - ry); y <= (int)(cy + ry); y++)
            {
                double t = (y - cy) / ry; if (t * t > 1) continue;
                int half = (int)(rx * Math.Sqrt(1 - t * t));
                LineHorizontal((int)cx - half, (int)cx + half, y, clr);
            }
        }

        /// <summary>
        /// x y koordinatlarından başlayarak aynı renkteki bitişik alanı belirtilen renk ile doldurur.<br/>-void CCanvas::Fill(const int x, const int y, const uint clr)
        /// </summary>
        public void Fill(int x, int y, int clr)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            var d = m_pixels.Ham();
            int e = d[y * m_width + x];
            // Filling with the color already there would loop forever, since filled pixels would
            // still match e.
            if (e == clr) return;
            // Using an explicit stack instead of recursion keeps large areas from overflowing the
            // call stack. Comparison is exact and ignores blending.
            var stack = new Stack<int>(); stack.Push(y * m_width + x);
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                // Pixels pushed more than once are skipped here after their first visit.
                if (d[i] != e) continue;
                d[i] = clr;
                int px = i % m_width, py = i / m_width;
                // Neighbors are pushed only within the row bounds, so the fill never wraps from
                // one row into the next.
                if (px > 0) stack.Push(i - 1); if (px < m_width - 1) stack.Push(i + 1);
                if (py > 0) stack.Push(i - m_width); if (py < m_height - 1) stack.Push(i + m_width);
            }
        }

        /// <summary>
        /// Font ayarlar.<br/>-bool CCanvas::FontSet(const string name, // yazıtipi <br/>             const int size,  // yazıtipi boyutu <br/>             const uint flags=0,  // yazıtipi formatı <br/>             const uint angle=0)  // yazıtipi eğim acisi
        /// </summary>
        public bool FontSet(string name, int size, int flags = 0, int angle = 0)
        {
            m_fontname = string.IsNullOrEmpty(name) ? "Arial" : name;
            // A negative size is read as tenths of a point: -120 becomes 12, and the result is
            // never below 1.
            m_fontsize = size < 0 ? Math.Max(1, -size / 10) : Math.Max(1, size);
            // The angle is given in tenths of a degree, so 900 means 90.0.
            m_fontflags = flags; m_fontangle = angle / 10.0; return true;
        }

        /// <summary>
        /// Font adı ayarlar.<br/>-bool CCanvas::FontNameSet(const string name)
        /// </summary>
        public bool FontNameSet(string name) { m_fontname = name; return true; }

        /// <summary>
        /// Font boyutu ayarlar.<br/>-bool CCanvas::FontSizeSet(const int size)
        /// </summary>
        public bool FontSizeSet(int size) { m_fontsize = size < 0 ? Math.Max(1, -size / 10) : Math.Max(1, size); return true; }

        /// <summary>
        /// Font biçimi ayarlar.<br/>-bool CCanvas::FontFlagsSet(const uint flags)
        /// </summary>
        public bool FontFlagsSet(int flags) { m_fontflags = flags; return true; }

        /// <summary>
        /// Font eğim açısı ayarlar.<br/>-bool CCanvas::FontAngleSet(const uint angle)
        /// </summary>
        public bool FontAngleSet(int angle) { m_fontangle = angle / 10.0; return true; }

        /// <summary>
        /// Mevcut font niteliklerini tespit eder.<br/>-void CCanvas::FontGet(string &name, // yazıtipi <br/>              int &size,      // yazıtipi boyutu <br/>              uint &flags=0,  // yazıtipi formatı <br/>              uint &angle=0 ) // yazıtipi eğim acisi
        /// </summary>
        public void FontGet(out string name, out int size, out int flags, out int angle)
        {
            name = m_fontname; size = m_fontsize; flags = m_fontflags; angle = (int)(m_fontangle * 10);
        }

        /// <summary>
        /// Font adı döndürür.<br/>-string CCanvas::FontNameGet()
        /// </summary>
        public string FontNameGet() { return m_fontname; }

        /// <summary>
        /// Font boyutu döndürür.<br/>-int CCanvas::FontSizeGet()
        /// </summary>
        public int FontSizeGet() { return m_fontsize; }

        /// <summary>
        /// (x y) koordinatlarına, clr renk, belirlenen align ile hizalanmış font ile text yazar.<br/>-void CCanvas::TextOut(int x, int y, string text, uint clr, ENUM_TEXT_ALIGN alignment=0 )
        /// </summary>
        public void TextOut(int x, int y, string text, int clr, int alignment = 0)
        {
            var b = Program; if (b == null) return;
            // Text is queued for the host to render with the buffer, not rasterized into m_pixels
            // here. A flags value of 600 or more means bold.
            b._DiziYaziEkle(m_pixels, new ImageText { Metin = text ?? "", X = x, Y = y, Hiza = alignment, Renk = clr, Font = m_fontname, Boyut = m_fontsize, Kalin = (m_fontflags >= 600) ? 1 : 0, Aci = m_fontangle });
        }

        /// <summary>
        /// Döndürülen text uzunlugunu verir.<br/>-int CCanvas::TextWidth(const string text)
        /// </summary>
        public int TextWidth(string text) { int w, h; MqlBase.MeasureText(text, m_fontsize, m_fontflags >= 600, out w, out h); return w; }

        /// <summary>
        /// Döndürülen text yüksekligini verir.<br/>-int CCanvas::TextHeight(const string text)
        /// </summary>
        public int TextHeight(string text) { int w, h; MqlBase.MeasureText(text, m_fontsize, m_fontflags >= 600, out w, out h); return h; }

        /// <summary>
        /// ref_width ve ref_height değişkenlerine parametre olarak text değerini geçirilir.<br/>-void CCanvas::TextSize(string text,  // yazilacak metnin ismi <br/>                 int &width, // metnin genisligi referanst olarak <br/>                 int &height)// metnin yüksekligi referanst olarak
        /// </summary>
        public void TextSize(string text, out int width, out int height)
        { MqlBase.MeasureText(text, m_fontsize, m_fontflags >= 600, out width, out height); }
    }
}

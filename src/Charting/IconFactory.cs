/*
 * Builds 16-by-16 icon bitmaps on demand by drawing vector shapes with GDI+, and keeps each
 * finished bitmap in a static dictionary keyed by the requested name. GetIcon is the entry point:
 * it returns a cached bitmap when one exists, otherwise it creates a blank bitmap, opens an
 * anti-aliased Graphics on it and passes that to DrawIcon. DrawIcon compares the name against
 * strings fetched from Resources.StringTable and draws the matching shape from the shared palette
 * colours. Names that match nothing get a plain outlined square. DrawGlyph is a helper that some
 * shapes call last, to lay centred bold text over what they have drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Charting
{
    /// <summary>
    /// A static class with no instance state: the only mutable state is IconCache, which is shared
    /// by every caller in the process.
    /// </summary>
    public static class IconFactory
    {
        /// <summary>
        /// Maps a requested name to the bitmap drawn for it. GetIcon adds entries and none of the
        /// methods here remove them, so each bitmap stays alive for the rest of the process and
        /// every later request for that name gets the same instance.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> IconCache =
            new Dictionary<string, Bitmap>();

        /// <summary>
        /// Palette shared by all drawing code. The pens and brushes in DrawIcon are built from
        /// these values, so editing one recolours every icon that uses it. These are static
        /// readonly fields rather than const because Color is a struct and cannot be a compile-time
        /// constant.
        /// </summary>
        public static readonly Color PrimaryColor = Color.FromArgb(0, 102, 204);
        public static readonly Color SuccessColor = Color.FromArgb(0, 150, 60);
        public static readonly Color ErrorColor = Color.FromArgb(214, 40, 40);
        public static readonly Color NeutralColor = Color.FromArgb(90, 90, 90);
        public static readonly Color WarningColor = Color.FromArgb(214, 160, 20);

        /// <summary>
        /// Returns the bitmap for a name and draws it only on the first request. A later call with
        /// the same string takes the fast path and returns the cached object. Callers therefore
        /// share one Bitmap per name; it belongs to the cache and should not be disposed or drawn
        /// on by them. A null name throws ArgumentNullException from the dictionary lookup before
        /// any drawing happens.
        /// </summary>
        public static Bitmap GetIcon(string name)
        {
            Bitmap bitmap;
            // The lookup uses the dictionary's default comparer, which is ordinal and
            // case-sensitive. Names that differ only in case therefore get separate cache entries
            // and separate drawing passes.
            if (IconCache.TryGetValue(name, out bitmap))
            {
                return bitmap;
            }
            // The Bitmap(int, int) constructor makes a 32-bit ARGB image whose pixels all start
            // fully transparent. Any area that DrawIcon leaves unpainted stays see-through when
            // the icon is shown.
            bitmap = new Bitmap(16, 16);
            // The using block disposes the Graphics before the bitmap is cached, so all drawing is
            // finished first. The bitmap itself is not disposed because it is both returned and
            // kept in the cache.
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Anti-aliasing applies to lines, curves and fills on this Graphics. Text
                // smoothing is a separate setting, which DrawGlyph sets for itself.
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                DrawIcon(graphics, name);
            }
            // The name is stored even when DrawIcon fell through to its default square. An
            // unrecognised name is drawn once and afterwards served from the cache like any other.
            IconCache[name] = bitmap;
            return bitmap;
        }

        /// <summary>
        /// Draws one shape, chosen by name, onto a 16-by-16 surface whose coordinates run from 0 to
        /// 15. The four common pens are created once per call and disposed when the switch
        /// finishes. The shape pens are 1.4 pixels wide and the outline pen is 1.2. Cases that need
        /// a fill or a special pen create it in their own using block. Brushes.Black, White and
        /// Gray are the framework's shared stock brushes, so they are neither created nor disposed
        /// here.
        /// </summary>
        private static void DrawIcon(Graphics graphics, string name)
        {
            using (Pen primaryPen = new Pen(PrimaryColor, 1.4f))
            using (Pen neutralPen = new Pen(NeutralColor, 1.2f))
            using (Pen successPen = new Pen(SuccessColor, 1.4f))
            using (Pen errorPen = new Pen(ErrorColor, 1.4f))
            {
                // Each case guard is an ordinal string comparison against a value returned by a
                // StringTable getter. The guards are tested top to bottom and the first match
                // wins. If two getters ever returned equal strings, only the earlier case's
                // drawing would run.
                switch (name)
                {
                    case var u when u == Resources.StringTable.GetString233():
                        // DrawRectangle outlines a box spanning width plus one pixels. Here x runs
                        // from 1 to 14 and y from 2 to 13, leaving a one-pixel margin inside the
                        // 16-pixel canvas.
                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 11);
                        graphics.DrawLines(primaryPen, new Point[] { new Point(3, 11), new Point(6, 7), new Point(9, 9), new Point(13, 4) });
                        break;
                    case var u when u == Resources.StringTable.GetString234():
                        // The second frame is drawn after the first and overlaps it. The pale fill
                        // inside the second frame, at x 6 to 13 and y 7 to 13, then covers the
                        // part of the first frame's right and bottom edges that falls inside it,
                        // so the front frame hides the back one.
                        graphics.DrawRectangle(neutralPen, 1, 3, 9, 8);
                        graphics.DrawRectangle(neutralPen, 5, 6, 9, 8);
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, 225, 250)))
                        {
                            graphics.FillRectangle(brush, 6, 7, 8, 7);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString252():
                        using (SolidBrush brush = new SolidBrush(WarningColor))
                        {
                            // The disc is filled before the glyph is drawn. Reversing the order
                            // would paint the disc over the text and hide it.
                            graphics.FillEllipse(brush, 1, 1, 14, 14);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2452(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString253():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            // This fill spans the full width, x 0 to 15, and rows 1 to 14. It is
                            // the only shape here that touches both side edges of the canvas.
                            graphics.FillRectangle(brush, 0, 1, 16, 14);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2453(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString254():
                        // GDI+ measures arc angles clockwise from the positive x axis, with y
                        // growing downward. A sweep from 200 to 340 degrees therefore traces the
                        // upper part of each ellipse, and the filled dot sits below both arcs.
                        graphics.DrawArc(primaryPen, 2, 3, 12, 10, 200, 140);
                        graphics.DrawArc(primaryPen, 5, 6, 6, 4, 200, 140);
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            graphics.FillEllipse(brush, 6, 9, 4, 4);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString240():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillRectangle(brush, 3, 3, 10, 10);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString1336():
                        using (SolidBrush brush = new SolidBrush(SuccessColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(4, 2), new Point(13, 8), new Point(4, 14) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString242():
                        graphics.DrawRectangle(neutralPen, 2, 1, 11, 14);
                        // The half-pixel x of 7.5 puts the stroke's centre in the middle of pixel
                        // column 7, which keeps the vertical bar symmetric about it. The same
                        // offset on the y of the horizontal bar does the same for row 8.
                        graphics.DrawLine(successPen, 7.5f, 5, 7.5f, 11);
                        graphics.DrawLine(successPen, 4.5f, 8, 10.5f, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString256():
                        // Draws four 2-pixel-tall bars at y = 2 + 3i, which gives y 2, 5, 8 and
                        // 11. Widths are 4 plus 8 for the middle two bars and 4 plus 4 for the
                        // outer two, so the bars are 8, 12, 12 and 8 wide. The first two bars use
                        // ErrorColor and the last two PrimaryColor.
                        for (int i = 0; i < 4; i++)
                        {
                            using (SolidBrush brush = new SolidBrush(i < 2 ? ErrorColor : PrimaryColor))
                            {
                                graphics.FillRectangle(brush, 2, 2 + i * 3, 4 + (i == 1 || i == 2 ? 8 : 4), 2);
                            }
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString257():
                        // Two vertical stems, at x 5 and x 11, each with short horizontal ticks.
                        // The ticks are three lines per stem, hanging at different heights.
                        graphics.DrawLine(primaryPen, 5, 2, 5, 13);
                        graphics.DrawLine(primaryPen, 3, 5, 5, 5);
                        graphics.DrawLine(primaryPen, 5, 10, 7, 10);
                        graphics.DrawLine(primaryPen, 11, 4, 11, 14);
                        graphics.DrawLine(primaryPen, 9, 7, 11, 7);
                        graphics.DrawLine(primaryPen, 11, 12, 13, 12);
                        break;
                    case var u when u == Resources.StringTable.GetString259():
                        // Each vertical line is drawn before its filled box, so the box covers the
                        // middle of the line. The line shows only above and below the box, where
                        // it sticks out.
                        graphics.DrawLine(neutralPen, 5, 1, 5, 14);
                        using (SolidBrush brush = new SolidBrush(SuccessColor))
                        {
                            graphics.FillRectangle(brush, 3, 4, 5, 7);
                        }

                        graphics.DrawLine(neutralPen, 11, 2, 11, 13);
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillRectangle(brush, 9, 5, 5, 5);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString263():
                        // Bars are filled first and the thin lines drawn after them so the lines
                        // stay visible. Each line sits on its bar's centre column: bars at x 2, 6
                        // and 11 with width 3 have centres 3.5, 7.5 and 12.5. Each line reaches
                        // above and below its bar.
                        using (SolidBrush brush = new SolidBrush(SuccessColor))
                        {
                            graphics.FillRectangle(brush, 2, 8, 3, 5);
                            graphics.FillRectangle(brush, 6, 5, 3, 6);
                        }

                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillRectangle(brush, 11, 3, 3, 9);
                        }

                        graphics.DrawLine(neutralPen, 3.5f, 6, 3.5f, 14);
                        graphics.DrawLine(neutralPen, 7.5f, 3, 7.5f, 12);
                        graphics.DrawLine(neutralPen, 12.5f, 1, 12.5f, 14);
                        break;
                    case var u when u == Resources.StringTable.GetString261():
                        // The polyline ends at x 15, the last pixel column, so the stroke touches
                        // the right edge of the canvas.
                        graphics.DrawLines(primaryPen, new Point[] { new Point(1, 12), new Point(5, 6), new Point(9, 9), new Point(15, 3) });
                        break;
                    // Two names share one body: a circle with a handle running to the corner
                    // (15,15), plus a horizontal bar through the circle's centre. The vertical bar
                    // is added only for the first name. It is chosen by comparing name again,
                    // because only one of the pattern variables u or v is bound depending on which
                    // guard matched.
                    case var u when u == Resources.StringTable.GetString265():
                    case var v when v == Resources.StringTable.GetString267():
                        graphics.DrawEllipse(primaryPen, 1, 1, 10, 10);
                        graphics.DrawLine(primaryPen, 10, 10, 15, 15);
                        graphics.DrawLine(primaryPen, 3.5f, 6, 8.5f, 6);
                        if (name == Resources.StringTable.GetString265())
                        {
                            graphics.DrawLine(primaryPen, 6, 3.5f, 6, 8.5f);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString269():
                        // Four 6-pixel squares in a 2-by-2 grid. Their outlines span x 1 to 7 and
                        // 9 to 15, and the same in y, leaving a one-pixel gap at column and row 8.
                        graphics.DrawRectangle(neutralPen, 1, 1, 6, 6);
                        graphics.DrawRectangle(neutralPen, 9, 1, 6, 6);
                        graphics.DrawRectangle(neutralPen, 1, 9, 6, 6);
                        graphics.DrawRectangle(neutralPen, 9, 9, 6, 6);
                        break;
                    case var u when u == Resources.StringTable.GetString271():
                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 11);
                        // A horizontal shaft plus two strokes that meet its end at (12,8), forming
                        // an arrowhead that points right inside the frame.
                        graphics.DrawLine(successPen, 4, 8, 12, 8);
                        graphics.DrawLine(successPen, 9, 5, 12, 8);
                        graphics.DrawLine(successPen, 9, 11, 12, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString273():
                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 11);
                        graphics.DrawLine(primaryPen, 10, 3, 10, 12);
                        graphics.DrawLine(primaryPen, 4, 8, 9, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString236():
                        // The body outline is drawn first, then a circle inside it, then a small
                        // rectangle on top spanning y 2 to 4 that sits on the body's top edge at y
                        // 4.
                        graphics.DrawRectangle(neutralPen, 1, 4, 14, 10);
                        graphics.DrawEllipse(primaryPen, 5, 6, 6, 6);
                        graphics.DrawRectangle(neutralPen, 5, 2, 5, 2);
                        break;
                    case var u when u == Resources.StringTable.GetString290():
                        // Fills a seven-point outline in solid black using the stock brush, so no
                        // brush needs disposing in this case.
                        graphics.FillPolygon(Brushes.Black, new Point[] { new Point(4, 1), new Point(4, 13), new Point(7, 10), new Point(10, 15), new Point(12, 14), new Point(9, 9), new Point(13, 9) });
                        break;
                    case var u when u == Resources.StringTable.GetString292():
                        // Lines running through x 8 and y 8 cross at the canvas centre. The next
                        // two cases each draw only one of those lines, in the primary colour.
                        graphics.DrawLine(neutralPen, 8, 1, 8, 15);
                        graphics.DrawLine(neutralPen, 1, 8, 15, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString294():
                        graphics.DrawLine(primaryPen, 8, 1, 8, 15);
                        break;
                    case var u when u == Resources.StringTable.GetString296():
                        graphics.DrawLine(primaryPen, 1, 8, 15, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString121():
                        graphics.DrawLine(primaryPen, 2, 13, 14, 3);
                        break;
                    case var u when u == Resources.StringTable.GetString124():
                        graphics.DrawLine(primaryPen, 1, 10, 11, 2);
                        graphics.DrawLine(primaryPen, 5, 14, 15, 6);
                        break;
                    case var u when u == Resources.StringTable.GetString122():
                        graphics.DrawLine(primaryPen, 2, 13, 14, 4);
                        graphics.DrawLine(neutralPen, 2, 13, 14, 13);
                        // The arc's bounding box starts at x -3, partly off the canvas, so the
                        // arc's centre is at (2,13) with radius 5. Sweeping from -40 to 0 degrees
                        // draws a short curve from about (5.8,9.8) down to (7,13), near where the
                        // other two lines meet. Anything outside the bitmap is clipped.
                        graphics.DrawArc(errorPen, -3, 8, 10, 10, -40, 40);
                        break;
                    case var u when u == Resources.StringTable.GetString126():
                        graphics.DrawLine(neutralPen, 1, 9, 15, 3);
                        graphics.DrawLine(primaryPen, 1, 13, 15, 7);
                        // This line ends at y 0, the top row, so its right end touches the top
                        // edge.
                        graphics.DrawLine(neutralPen, 1, 5, 15, 0);
                        // Places four 2-by-2 grey squares at x = 2 + 4i. Their y is 10 - 2i + (i
                        // mod 2) * 2. Traced through: i=0 gives y 10, i=1 gives 10 - 2 + 2 = 10,
                        // i=2 gives 6 and i=3 gives 10 - 6 + 2 = 6. The squares therefore form two
                        // level pairs that step upward.
                        for (int i = 0; i < 4; i++)
                        {
                            graphics.FillRectangle(Brushes.Gray, 2 + i * 4, 10 - i * 2 + i % 2 * 2, 2, 2);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString125():
                        // The dashed pen is created only here because no other case needs it. GDI+
                        // scales the dash lengths by the pen width. The solid primary line is
                        // drawn after the two dashed ones and lies between them.
                        using (Pen dashPen = new Pen(PrimaryColor, 1.2f) { DashStyle = DashStyle.Dash })
                        {
                            graphics.DrawLine(dashPen, 1, 7, 15, 1);
                            graphics.DrawLine(dashPen, 1, 15, 15, 9);
                        }

                        graphics.DrawLine(primaryPen, 1, 11, 15, 5);
                        break;
                    case var u when u == Resources.StringTable.GetString127():
                        // The red segment runs from the lower left to the shared point (8,8).
                        // Three primary lines then fan out from that point to the right edge at y
                        // 2, 8 and 14.
                        graphics.DrawLine(errorPen, 1, 14, 8, 8);
                        graphics.DrawLine(primaryPen, 8, 8, 15, 2);
                        graphics.DrawLine(primaryPen, 8, 8, 15, 8);
                        graphics.DrawLine(primaryPen, 8, 8, 15, 14);
                        break;
                    case var u when u == Resources.StringTable.GetString135():
                        graphics.DrawLine(primaryPen, 2, 14, 14, 2);
                        graphics.DrawRectangle(neutralPen, 2, 2, 12, 12);
                        break;
                    case var u when u == Resources.StringTable.GetString136():
                        // Every line starts at (2,14). The primary lines end on the right edge at
                        // y 2, 6 and 10, and the error-coloured lines end on the top row at x 6
                        // and 10.
                        foreach (int y in new int[] { 2, 6, 10 })
                        {
                            graphics.DrawLine(primaryPen, 2, 14, 15, y);
                        }

                        foreach (int x in new int[] { 6, 10 })
                        {
                            graphics.DrawLine(errorPen, 2, 14, x, 1);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString137():
                        // For i = 0, 1 and 2 the primary lines run from (1+5i, 15) to (15, 1+5i),
                        // giving (1,15)-(15,1), (6,15)-(15,6) and (11,15)-(15,11). The neutral
                        // lines run from (1, 1+5i) to (15-5i, 15), giving (1,1)-(15,15),
                        // (1,6)-(10,15) and (1,11)-(5,15).
                        for (int i = 0; i < 3; i++)
                        {
                            graphics.DrawLine(primaryPen, 1 + i * 5, 15, 15, 1 + i * 5);
                            graphics.DrawLine(neutralPen, 1, 1 + i * 5, 15 - i * 5, 15);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString279():
                        graphics.DrawLine(primaryPen, 2, 14, 13, 3);
                        // The polyline draws the two sides of an arrowhead at (13,3), the same
                        // point where the diagonal shaft ends.
                        graphics.DrawLines(primaryPen, new Point[] { new Point(8, 3), new Point(13, 3), new Point(13, 8) });
                        break;
                    case var u when u == Resources.StringTable.GetString280():
                        // Draws vertical lines at x = 2 + 4i, which gives 2, 6, 10 and 14. Only
                        // the first line uses the error pen.
                        for (int i = 0; i < 4; i++)
                        {
                            graphics.DrawLine(i == 0 ? errorPen : primaryPen, 2 + i * 4, 1, 2 + i * 4, 15);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString130():
                        // These x positions leave gaps of 2, 2, 3 and 5 pixels, so the spacing
                        // widens to the right. Only the first line, at x 2, uses the error pen.
                        int[] cycleLines = { 2, 4, 6, 9, 14 };
                        for (int i = 0; i < cycleLines.Length; i++)
                        {
                            graphics.DrawLine(i == 0 ? errorPen : primaryPen, cycleLines[i], 1, cycleLines[i], 15);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString131():
                        // Every line starts at (1,14) and ends on the right edge at the listed y
                        // values 2, 6, 9 and 12. The colours alternate primary, error, primary,
                        // error.
                        int[] fanEnds = { 2, 6, 9, 12 };
                        for (int i = 0; i < fanEnds.Length; i++)
                        {
                            graphics.DrawLine(i % 2 == 0 ? primaryPen : errorPen, 1, 14, 15, fanEnds[i]);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString132():
                        // Each arc's bounding square of size s is centred on (8,14), with left
                        // edge 8 - s/2 and top edge 14 - s/2. That gives boxes at (6,12), (4,10)
                        // and (2,8) for sizes 4, 8 and 12. Sweeping 180 degrees from 180 draws the
                        // upper half of each circle, and the baseline at y 14 closes them off
                        // underneath. The middle arc uses the error pen.
                        int[] arcSizes = { 4, 8, 12 };
                        for (int i = 0; i < arcSizes.Length; i++)
                        {
                            graphics.DrawArc(i == 1 ? errorPen : primaryPen, 8f - arcSizes[i] / 2f, 14f - arcSizes[i] / 2f, arcSizes[i], arcSizes[i], 180, 180);
                        }

                        graphics.DrawLine(neutralPen, 1, 14, 15, 14);
                        break;
                    case var u when u == Resources.StringTable.GetString285():
                        graphics.DrawLine(primaryPen, 1, 8, 11, 1);
                        graphics.DrawLine(errorPen, 3, 12, 13, 5);
                        // This line ends at y 16, one row below the canvas, so its last part is
                        // clipped.
                        graphics.DrawLine(primaryPen, 5, 16, 15, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString133():
                        // A neutral polyline on the left half, then three short horizontal strokes
                        // on the right at y 2, 6 and 10. The middle stroke uses the error pen.
                        graphics.DrawLines(neutralPen, new Point[] { new Point(1, 14), new Point(5, 5), new Point(8, 10) });
                        graphics.DrawLine(primaryPen, 8, 2, 15, 2);
                        graphics.DrawLine(errorPen, 8, 6, 15, 6);
                        graphics.DrawLine(primaryPen, 8, 10, 15, 10);
                        break;
                    case var u when u == Resources.StringTable.GetString151():
                        graphics.DrawRectangle(neutralPen, 1, 1, 13, 13);
                        // The glyph text comes from a StringTable getter and is drawn in the
                        // primary colour over the square frame. The case at 150 draws the same
                        // glyph without the frame.
                        DrawGlyph(graphics, Resources.StringTable.GetString1866(), PrimaryColor);
                        break;
                    case var u when u == Resources.StringTable.GetString144():
                        using (SolidBrush brush = new SolidBrush(SuccessColor))
                        {
                            // A triangle whose tip is at the top and whose base is at y 8. A stem
                            // below it runs down to y 14. The next two cases draw the same
                            // construction pointing down and pointing right.
                            graphics.FillPolygon(brush, new Point[] { new Point(8, 1), new Point(14, 8), new Point(2, 8) });
                            graphics.FillRectangle(brush, 6, 8, 4, 7);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString145():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(8, 15), new Point(14, 8), new Point(2, 8) });
                            graphics.FillRectangle(brush, 6, 1, 4, 7);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString480():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(15, 8), new Point(8, 2), new Point(8, 14) });
                            graphics.FillRectangle(brush, 1, 6, 7, 4);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString142():
                    case var v when v == Resources.StringTable.GetString143():
                        // Both names share one body, and isUp picks the colour and orientation.
                        // For the other name, the shape is mirrored top to bottom.
                        bool isUp = name == Resources.StringTable.GetString142();
                        // Saves the transform so it can be put back after this shape. Without
                        // that, any later drawing on this Graphics would still be flipped.
                        GraphicsState state = graphics.Save();
                        if (!isUp)
                        {
                            // With the default prepend order, the scale is applied to coordinates
                            // first and the translation second, so each y becomes 16 - y. For
                            // example, the ellipse top at y 1 maps to y 15, moving the shape's top
                            // part to the bottom.
                            graphics.TranslateTransform(0, 16);
                            graphics.ScaleTransform(1, -1);
                        }

                        using (SolidBrush brush = new SolidBrush(isUp ? SuccessColor : ErrorColor))
                        {
                            // Filled in order: a rounded top, a column under it, a wide block on
                            // the right and a narrow block on the left. White lines drawn
                            // afterwards cut stripes into the block and a seam at x 4 between the
                            // two blocks.
                            graphics.FillEllipse(brush, 4, 1, 4, 5);
                            graphics.FillRectangle(brush, 4, 4, 4, 4);
                            graphics.FillRectangle(brush, 4, 7, 9, 7);
                            graphics.FillRectangle(brush, 1, 7, 3, 7);
                        }

                        using (Pen whitePen = new Pen(Color.White, 1f))
                        {
                            graphics.DrawLine(whitePen, 8, 10, 13, 10);
                            graphics.DrawLine(whitePen, 8, 12, 13, 12);
                            graphics.DrawLine(whitePen, 4, 7, 4, 14);
                        }

                        graphics.Restore(state);
                        break;
                    case var u when u == Resources.StringTable.GetString146():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            // Fills an eight-sided outline that spans 1 to 15 on both axes. A
                            // white bar 2 pixels tall, across rows 7 and 8, is then laid across
                            // its middle.
                            graphics.FillPolygon(brush, new Point[] { new Point(5, 1), new Point(11, 1), new Point(15, 5), new Point(15, 11), new Point(11, 15), new Point(5, 15), new Point(1, 11), new Point(1, 5) });
                        }

                        graphics.FillRectangle(Brushes.White, 4, 7, 8, 2);
                        break;
                    case var u when u == Resources.StringTable.GetString147():
                        using (Pen checkPen = new Pen(SuccessColor, 2.2f))
                        {
                            // A thicker 2.2 pen makes this three-point polyline heavier than the
                            // standard strokes.
                            graphics.DrawLines(checkPen, new Point[] { new Point(2, 8), new Point(6, 12), new Point(14, 3) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString478():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            // The triangle has its tip at the top. Case 760 draws the identical
                            // shape and case 761 repeats the downward triangle of the next case.
                            graphics.FillPolygon(brush, new Point[] { new Point(8, 3), new Point(14, 12), new Point(2, 12) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString479():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(2, 4), new Point(14, 4), new Point(8, 13) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString148():
                    case var v when v == Resources.StringTable.GetString149():
                        // pointsLeft selects both the mirrored five-point outline and the colour.
                        // The left-pointing body spans x 5 to 15 and its white bar sits at x 7 to
                        // 11. The right-pointing body spans x 1 to 11 and its bar sits at x 4 to
                        // 8, so each bar stays inside the rectangular part of its body.
                        bool pointsLeft = name == Resources.StringTable.GetString148();
                        Point[] arrow = !pointsLeft
                            ? new Point[] { new Point(15, 8), new Point(11, 3), new Point(1, 3), new Point(1, 13), new Point(11, 13) }
                            : new Point[] { new Point(1, 8), new Point(5, 3), new Point(15, 3), new Point(15, 13), new Point(5, 13) };
                        using (SolidBrush brush = new SolidBrush(pointsLeft ? PrimaryColor : ErrorColor))
                        {
                            graphics.FillPolygon(brush, arrow);
                        }

                        graphics.FillRectangle(Brushes.White, pointsLeft ? 7 : 4, 7, 5, 2);
                        break;
                    case var u when u == Resources.StringTable.GetString306():
                        // Two strokes leave the circle's centre at (8,8): one straight up to y 3
                        // and one to (12,9).
                        graphics.DrawEllipse(neutralPen, 1, 1, 14, 14);
                        graphics.DrawLine(primaryPen, 8, 8, 8, 3);
                        graphics.DrawLine(primaryPen, 8, 8, 12, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString237():
                        // Three horizontal strokes inside a frame, in the primary, success and
                        // error pens. The last stroke is two pixels shorter.
                        graphics.DrawRectangle(neutralPen, 2, 1, 12, 14);
                        graphics.DrawLine(primaryPen, 4, 5, 12, 5);
                        graphics.DrawLine(successPen, 4, 8, 12, 8);
                        graphics.DrawLine(errorPen, 4, 11, 10, 11);
                        break;
                    case var u when u == Resources.StringTable.GetString129():
                        // Draws horizontal lines at y = 3 + 3i, which gives 3, 6, 9 and 12. The
                        // pens alternate primary, error, primary, error.
                        for (int i = 0; i < 4; i++)
                        {
                            graphics.DrawLine(i % 2 == 0 ? primaryPen : errorPen, 2, 3 + i * 3, 14, 3 + i * 3);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString150():
                        DrawGlyph(graphics, Resources.StringTable.GetString1866(), PrimaryColor);
                        break;
                    case var u when u == Resources.StringTable.GetString2451():
                        // The ellipse overlaps the rectangle's bottom-right corner and is drawn
                        // second, so it sits on top.
                        graphics.DrawRectangle(primaryPen, 1, 2, 7, 6);
                        graphics.DrawEllipse(errorPen, 7, 7, 8, 8);
                        break;
                    case var u when u == Resources.StringTable.GetString243():
                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 12);
                        graphics.DrawLine(successPen, 4, 6, 11, 6);
                        graphics.DrawLine(errorPen, 4, 9, 11, 9);
                        graphics.DrawLine(successPen, 4, 12, 11, 12);
                        break;
                    case var u when u == Resources.StringTable.GetString245():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            // The filled band covers the frame's top rows. The frame is outlined
                            // after it so its edges stay visible over the band.
                            graphics.FillRectangle(brush, 1, 2, 14, 3);
                        }

                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 12);
                        graphics.DrawLine(neutralPen, 4, 8, 11, 8);
                        graphics.DrawLine(neutralPen, 4, 11, 11, 11);
                        break;
                    case var u when u == Resources.StringTable.GetString247():
                        // A vertical stem with branches at y 5 and 11. Each branch leads to a
                        // small box, primary on top and success below.
                        graphics.DrawLine(neutralPen, 3, 2, 3, 13);
                        graphics.DrawLine(neutralPen, 3, 5, 7, 5);
                        graphics.DrawLine(neutralPen, 3, 11, 7, 11);
                        graphics.DrawRectangle(primaryPen, 8, 3, 5, 4);
                        graphics.DrawRectangle(successPen, 8, 9, 5, 4);
                        break;
                    case var u when u == Resources.StringTable.GetString250():
                        // Fills the lower part first, then draws the frame and a dividing line at
                        // y 9, so the outlines lie over the fill.
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, 225, 250)))
                        {
                            graphics.FillRectangle(brush, 2, 9, 12, 5);
                        }

                        graphics.DrawRectangle(neutralPen, 1, 2, 13, 12);
                        graphics.DrawLine(primaryPen, 1, 9, 14, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString139():
                        // The rectangle here and the ellipse in the next case use the same
                        // bounding box, so the two shapes line up when shown side by side.
                        graphics.DrawRectangle(primaryPen, 2, 3, 11, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString141():
                        graphics.DrawEllipse(primaryPen, 2, 3, 11, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString140():
                        graphics.DrawPolygon(primaryPen, new Point[] { new Point(8, 2), new Point(14, 13), new Point(2, 13) });
                        break;
                    case var u when u == Resources.StringTable.GetString311():
                        // A circle in the upper left with a handle from (9,9) to (14,14).
                        graphics.DrawEllipse(neutralPen, 2, 2, 8, 8);
                        graphics.DrawLine(neutralPen, 9, 9, 14, 14);
                        break;
                    case var u when u == Resources.StringTable.GetString756():
                        graphics.DrawRectangle(neutralPen, 1, 3, 14, 10);
                        // The polyline runs from both top corners of the frame down to (8,9),
                        // forming a V that meets below the middle. The next case fills the same
                        // frame before outlining it, so its lines stay on top of the fill.
                        graphics.DrawLines(neutralPen, new Point[] { new Point(1, 3), new Point(8, 9), new Point(15, 3) });
                        break;
                    case var u when u == Resources.StringTable.GetString757():
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(250, 205, 60)))
                        {
                            graphics.FillRectangle(brush, 1, 3, 14, 10);
                        }

                        graphics.DrawRectangle(neutralPen, 1, 3, 14, 10);
                        graphics.DrawLines(neutralPen, new Point[] { new Point(1, 3), new Point(8, 9), new Point(15, 3) });
                        break;
                    case var u when u == Resources.StringTable.GetString758():
                        // Draws four lines at y = 4 + 3i, which gives 4, 7, 10 and 13, inside a
                        // frame spanning y 1 to 15.
                        graphics.DrawRectangle(neutralPen, 2, 1, 12, 14);
                        for (int i = 0; i < 4; i++)
                        {
                            graphics.DrawLine(primaryPen, 4, 4 + i * 3, 12, 4 + i * 3);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString309():
                        using (SolidBrush brush = new SolidBrush(WarningColor))
                        {
                            // The pie covers the upper half of a 10-by-14 ellipse. The rectangle
                            // continues that width down to y 11, and a small ellipse at the bottom
                            // finishes the shape.
                            graphics.FillPie(brush, 3, 2, 10, 14, 180, 180);
                            graphics.FillRectangle(brush, 3, 8, 10, 4);
                            graphics.FillEllipse(brush, 6, 12, 4, 3);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString324():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            // Each of the next three cases fills a backing shape and then draws
                            // its glyph last, in white or black, so the text is never painted
                            // over.
                            graphics.FillEllipse(brush, 1, 1, 14, 14);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2454(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString409():
                        using (SolidBrush brush = new SolidBrush(WarningColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(8, 1), new Point(15, 14), new Point(1, 14) });
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2455(), Color.Black);
                        break;
                    case var u when u == Resources.StringTable.GetString320():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillEllipse(brush, 1, 1, 14, 14);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2456(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString410():
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, 150, 150)))
                        {
                            // A lone 4-pixel grey dot at the centre, with the rest of the canvas
                            // left transparent.
                            graphics.FillEllipse(brush, 6, 6, 4, 4);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString754():
                        // A diagonal plus two strokes meeting at (12,4) make an arrow pointing to
                        // the top right. The next case mirrors it toward the bottom right, in the
                        // error pen.
                        graphics.DrawLine(successPen, 4, 12, 12, 4);
                        graphics.DrawLine(successPen, 7, 4, 12, 4);
                        graphics.DrawLine(successPen, 12, 4, 12, 9);
                        break;
                    case var u when u == Resources.StringTable.GetString755():
                        graphics.DrawLine(errorPen, 4, 4, 12, 12);
                        graphics.DrawLine(errorPen, 7, 12, 12, 12);
                        graphics.DrawLine(errorPen, 12, 7, 12, 12);
                        break;
                    case var u when u == Resources.StringTable.GetString760():
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(8, 3), new Point(14, 12), new Point(2, 12) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString761():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillPolygon(brush, new Point[] { new Point(2, 4), new Point(14, 4), new Point(8, 13) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString852():
                    case var v when v == Resources.StringTable.GetString853():
                        // isWarning picks both the fill and a darker border of the same hue. The
                        // border box spans x 1 to 14 and y 2 to 13, the same pixels the 14-by-12
                        // fill covers.
                        bool isWarning = name == Resources.StringTable.GetString852();
                        using (SolidBrush brush = new SolidBrush(isWarning ? WarningColor : Color.FromArgb(178, 178, 178)))
                        {
                            graphics.FillRectangle(brush, 1, 2, 14, 12);
                        }

                        using (Pen borderPen = new Pen(isWarning ? Color.FromArgb(170, 120, 20) : Color.FromArgb(140, 140, 140)))
                        {
                            graphics.DrawRectangle(borderPen, 1, 2, 13, 11);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2452(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString851():
                        using (SolidBrush brush = new SolidBrush(Color.FromArgb(244, 204, 92)))
                        {
                            // The fill and the outline use the same six points, and the outline is
                            // drawn second so it frames the fill.
                            graphics.FillPolygon(brush, new Point[] { new Point(1, 4), new Point(6, 4), new Point(7, 6), new Point(15, 6), new Point(15, 14), new Point(1, 14) });
                        }

                        using (Pen outlinePen = new Pen(Color.FromArgb(190, 140, 30)))
                        {
                            graphics.DrawPolygon(outlinePen, new Point[] { new Point(1, 4), new Point(6, 4), new Point(7, 6), new Point(15, 6), new Point(15, 14), new Point(1, 14) });
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString759():
                        using (SolidBrush brush = new SolidBrush(WarningColor))
                        {
                            // The next three cases share one layout: a filled box spanning x 1 to
                            // 14, with a white glyph drawn over it as the last step.
                            graphics.FillRectangle(brush, 1, 2, 14, 12);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2452(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString762():
                        using (SolidBrush brush = new SolidBrush(SuccessColor))
                        {
                            graphics.FillRectangle(brush, 1, 2, 14, 12);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString550(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString763():
                        using (SolidBrush brush = new SolidBrush(ErrorColor))
                        {
                            graphics.FillRectangle(brush, 1, 2, 14, 12);
                        }

                        DrawGlyph(graphics, Resources.StringTable.GetString2457(), Color.White);
                        break;
                    case var u when u == Resources.StringTable.GetString371():
                        // The ellipse is drawn first and the filled square second, so the square
                        // covers the ellipse where they overlap between y 6 and 7.
                        graphics.DrawEllipse(primaryPen, 2, 6, 12, 5);
                        using (SolidBrush brush = new SolidBrush(PrimaryColor))
                        {
                            graphics.FillRectangle(brush, 5, 2, 6, 6);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString403():
                        // Draws bars at x = 1 + 4i, top y = 12 - 3i and height 3 + 3i. Every bar's
                        // bottom edge therefore lands on y 15: for example 12 + 3 = 15 and 3 + 12
                        // = 15. The bars form a staircase that rises to the right, and the last
                        // one reaches the right edge at x 15.
                        for (int i = 0; i < 4; i++)
                        {
                            using (SolidBrush brush = new SolidBrush(SuccessColor))
                            {
                                graphics.FillRectangle(brush, 1 + i * 4, 12 - i * 3, 3, 3 + i * 3);
                            }
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString307():
                        // Draws the same staircase in grey, then a red diagonal from (2,2) to
                        // (14,14) on top of it.
                        for (int i = 0; i < 4; i++)
                        {
                            using (SolidBrush brush = new SolidBrush(Color.FromArgb(190, 190, 190)))
                            {
                                graphics.FillRectangle(brush, 1 + i * 4, 12 - i * 3, 3, 3 + i * 3);
                            }
                        }

                        graphics.DrawLine(errorPen, 2, 2, 14, 14);
                        break;
                    case var u when u == Resources.StringTable.GetString1744():
                        // The arc is the upper half of a 8-by-9 ellipse and ends at y 5.5. The
                        // filled block starts just below it at y 6.
                        graphics.DrawArc(neutralPen, 4, 1, 8, 9, 180, 180);
                        using (SolidBrush brush = new SolidBrush(WarningColor))
                        {
                            graphics.FillRectangle(brush, 3, 6, 10, 9);
                        }

                        break;
                    case var u when u == Resources.StringTable.GetString444():
                        // Two strokes leave the circle's centre: up to y 4 and down-right to
                        // (11,10).
                        graphics.DrawEllipse(primaryPen, 2, 2, 12, 12);
                        graphics.DrawLine(primaryPen, 8, 4, 8, 8);
                        graphics.DrawLine(primaryPen, 8, 8, 11, 10);
                        break;
                    default:
                        // Used for every name with no matching case. The result is still cached by
                        // GetIcon under the unmatched name.
                        graphics.DrawRectangle(neutralPen, 2, 2, 11, 11);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws text centred in the 16-by-16 area in the given colour, using a bold font whose
        /// family name comes from a StringTable getter. A null text throws when its Length is read.
        /// </summary>
        private static void DrawGlyph(Graphics graphics, string text, Color color)
        {
            // The Font constructor used here sizes in points. Text longer than one character gets
            // 7 points and a single character gets 9, which keeps multi-character text closer to
            // the icon's width.
            using (Font font = new Font(Resources.StringTable.GetString13(), text.Length > 1 ? 7 : 9, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(color))
            {
                // Centring on both axes inside the full 0 to 16 rectangle places the text's middle
                // at the canvas centre, whatever its length.
                StringFormat format = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // The hint stays set on the Graphics after this call. Every caller draws its glyph
                // as the last step of its case, and GetIcon disposes the Graphics right after
                // DrawIcon, so the setting reaches only this text.
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                graphics.DrawString(text, font, brush, new RectangleF(0, 0, 16, 16), format);
            }
        }
    }
}

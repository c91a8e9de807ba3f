/*
 * Draws the chart's user-placed objects onto a Graphics, in one pass for objects flagged as
 * background or one for the rest. DrawObjects builds a working list from the saved objects, the
 * object being dragged and the entries from BuildSettings. It maps each object's time and price
 * anchors to pixels with BarPoint, then picks a shape by comparing item.Tur with StringTable
 * strings. Helpers such as ExtendToEdge, PriceToY, GetAnchor and DrawLabelIfVisible do the
 * geometry and the labels. The foreground pass also draws selection handles and the tooltip, and
 * horizontal-line objects append price markers to the shared plotMarkers list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// Called with background true or false to draw only the matching objects. An object is
        /// drawn in a pass when item.ArkaPlan equals background, except DraggedObject, which can be
        /// drawn in either pass. The method sets SmoothingMode to AntiAlias at the start and sets
        /// it to None at the end, so a caller that wants another mode afterwards has to set it
        /// again.
        /// </summary>
        void DrawObjects(Graphics g, Rectangle area, bool background)
        {
            // Groups the area and this chart for CurveClosure, which the regression-line case uses
            // further down.
            var frame = new ChartFrame { Area = area, Chart = this };
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Copies Settings.Nesneler so that adding the dragged object and the built entries
            // does not change the saved collection.
            var items = new List<NesneAyar>(Settings.Nesneler);
            // The dragged object is added only in the foreground pass, so while it is being moved
            // it is drawn over the rest.
            if (DraggedObject != null && !background) items.Add(DraggedObject);
            // Entries from BuildSettings come last, so they are drawn over the saved and dragged
            // objects.
            items.AddRange(BuildSettings());
            foreach (var item in items)
            {
                // Objects whose ArkaPlan flag does not match this pass are skipped. DraggedObject
                // is exempt from this filter.
                if (item.ArkaPlan != background && item != DraggedObject) continue;

                // For this type NormalizeCorner runs before any points are read, so GetPoints in
                // the matching case below gets the adjusted item.
                if (item.Tur == StringTable.GetString140()) NormalizeCorner(item);

                // A new pen and brush in the item's colour are made for each item and disposed at
                // the end of that item. Cases that need other alphas or dash styles make their
                // own.
                using (var pen = new Pen(ToColor(item.Renk), item.Kalinlik))
                using (var brush = new SolidBrush(ToColor(item.Renk)))
                {
                    ApplyDashStyle(pen, item.Stil);
                    // Both anchors are converted for every item, including types that use only p1
                    // or take their position from GetAnchor.
                    var p1 = BarPoint(item.T1, item.P1);
                    var p2 = BarPoint(item.T2, item.P2);

                    switch (item.Tur)
                    {
                        case string _ when item.Tur == StringTable.GetString135():
                            // The line starts at p1 and is extended through p2 to the edge of the
                            // area.
                            g.DrawLine(pen, p1, ExtendToEdge(p1, p2, frame.Area));
                            // The slope is price change per bar: the price difference divided by
                            // the bar-index difference. Example: T1 at index 10, T2 at index 14,
                            // P1 100 and P2 108 give barSpan 4 and a slope of 2 per bar. When
                            // |barSpan| is 0.5 or less, or there is no Instrument, GetString18 is
                            // shown instead, so there is no division by a near-zero span.
                            var barSpan = TimeToIndex(item.T2) - TimeToIndex(item.T1);
                            var slopeText = Math.Abs(barSpan) > 0.5 && Instrument != null
                                ? StringTable.GetString323() + Instrument.FormatPrice(Math.Abs((item.P2 - item.P1) / barSpan)) + StringTable.GetString2374()
                                : StringTable.GetString18();
                            DrawLabelIfVisible(g, area, StringTable.GetString2375() + slopeText, Font, new Point((int)p2.X + 4, (int)p2.Y - 12), ObjectColor(item));
                            break;
                        case string _ when item.Tur == StringTable.GetString136():
                            // Draws one ray from p1 for each PeriodScales entry, each labelled
                            // with the PeriodNames entry at the same index.
                            for (var lineIndex = 0; lineIndex < PeriodScales.Length; lineIndex++)
                            {
                                // The target keeps p2's x and moves a PeriodScales fraction of the
                                // way from p1.Y to p2.Y. Example: p1 (100,200), p2 (300,100) and
                                // scale 0.5 give a target of (300,150).
                                var target = new PointF(p2.X, p1.Y + (float)((p2.Y - p1.Y) * PeriodScales[lineIndex]));
                                var edge = ExtendToEdge(p1, target, area);
                                g.DrawLine(pen, p1, edge);
                                // The label sits 34 px before the ray's end when the ray runs
                                // rightwards, or 4 px past it when it runs left. It is then
                                // clamped to between Left+2 and Right-34. Example: edge.X 500 with
                                // Right 510 gives 466, which the clamp keeps.
                                var labelX = Math.Max(frame.Area.Left + 2, Math.Min(frame.Area.Right - 34, (int)edge.X - (edge.X >= p1.X ? 34 : -4)));
                                // The same clamping vertically: the label is lifted 14 px when the
                                // ray ends below p1 and is kept between Top+2 and Bottom-14.
                                var labelY = Math.Max(frame.Area.Top + 2, Math.Min(frame.Area.Bottom - 14, (int)edge.Y - (edge.Y > p1.Y ? 14 : 0)));
                                DrawLabelIfVisible(g, area, PeriodNames[lineIndex], Font, new Point(labelX, labelY), ObjectColor(item));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString137():
                            DrawHatch(g, pen, area, p1, p2);
                            break;
                        case string _ when item.Tur == StringTable.GetString472():
                        case string _ when item.Tur == StringTable.GetString473():
                            // GetAllPoints gives the polyline's pixel points. A single point draws
                            // no line, but its label is still placed.
                            var path = GetAllPoints(item);
                            if (path.Count > 1)
                            {
                                g.DrawLines(pen, path.ToArray());
                            }

                            // GetString472 objects get five labels and GetString473 objects get
                            // three. Labels are drawn only for points that exist, up to that
                            // count.
                            var waveLabels = item.Tur == StringTable.GetString472()
                                ? new[] { StringTable.GetString2379(), StringTable.GetString2380(), StringTable.GetString2381(), StringTable.GetString2382(), StringTable.GetString2383() }
                                : new[] { StringTable.GetString2376(), StringTable.GetString2377(), StringTable.GetString2378() };

                            for (var waveIndex = 0; waveIndex < waveLabels.Length && waveIndex < path.Count; waveIndex++)
                            {
                                // The first point is compared with the next point, or with itself
                                // if it is the only one. Every other point is compared with the
                                // previous point.
                                var neighborY = waveIndex <= 0 ? (waveIndex + 1 < path.Count ? path[waveIndex + 1].Y : path[waveIndex].Y) : path[waveIndex - 1].Y;
                                // Screen y grows downward, so a point at or above its neighbour
                                // gets its label 16 px above it, and a lower point gets its label
                                // 4 px below it.
                                var above = path[waveIndex].Y <= neighborY;
                                DrawLabelIfVisible(g, area, waveLabels[waveIndex], Font, new Point((int)path[waveIndex].X - 8, (int)path[waveIndex].Y + (above ? -16 : 4)), ObjectColor(item));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString151():
                            var anchor = GetAnchor(item);
                            // Text objects take their position from GetAnchor rather than p1 and
                            // are drawn in LabelFont in the item's own colour.
                            System.Windows.Forms.TextRenderer.DrawText(g, item.Metin, LabelFont, new Point((int)anchor.X, (int)anchor.Y), ToColor(item.Renk));
                            break;
                        case string _ when item.Tur == StringTable.GetString482():
                            // The box sits at the anchor with size EW by EH, gets a fill at alpha
                            // 60 and an outline, then its text is centred and wrapped inside it if
                            // Metin is not empty.
                            var box = new RectangleF(GetAnchor(item).X, GetAnchor(item).Y, item.EW, item.EH);
                            using (var boxFill = new SolidBrush(Color.FromArgb(60, ToColor(item.Renk))))
                            {
                                g.FillRectangle(boxFill, box);
                            }

                            g.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
                            if (string.IsNullOrEmpty(item.Metin)) break;
                            System.Windows.Forms.TextRenderer.DrawText(g, item.Metin, Font, Rectangle.Round(box), ObjectColor(item),
                                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                            break;
                        case string _ when item.Tur == StringTable.GetString484():
                        case string _ when item.Tur == StringTable.GetString485():
                            // GetString484 objects sit at the p1 bar point, and GetString485
                            // objects sit at the GetAnchor position. item.Metin is the key passed
                            // to LoadImageCached.
                            var imageOrigin = item.Tur == StringTable.GetString484() ? p1 : GetAnchor(item);
                            var image = LoadImageCached(item.Metin);
                            if (image != null) g.DrawImage(image, imageOrigin.X, imageOrigin.Y, image.Width, image.Height);
                            else
                            {
                                // When no image is returned, a 48 by 48 outline with the
                                // GetString925 text stands in for it.
                                g.DrawRectangle(pen, imageOrigin.X, imageOrigin.Y, 48, 48);
                                DrawLabelIfVisible(g, area, StringTable.GetString925(), Font, new Point((int)imageOrigin.X + 20, (int)imageOrigin.Y + 16), ToColor(item.Renk));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString483():
                            // The flag is pinned 4 px above the bottom of the area at p1's x,
                            // whatever the item's price: a 16 px pole with a triangle of fill at
                            // its top.
                            var baseY = frame.Area.Bottom - 4;
                            g.FillPolygon(brush,
                                new PointF[]
                                {
                                    new PointF(p1.X, baseY - 16f), new PointF(p1.X + 9, baseY - 12f),
                                    new PointF(p1.X, baseY - 8f)
                                });
                            g.DrawLine(pen, p1.X, baseY - 16f, p1.X, baseY);
                            if (!string.IsNullOrEmpty(item.Metin)) DrawLabelIfVisible(g, area, item.Metin, Font, new Point((int)p1.X + 11, (int)baseY - 18), ObjectColor(item));
                            break;
                        case string _ when item.Tur == StringTable.GetString119():
                            // A vertical line through p1.X covering the full height, from y 0 to
                            // the bottom of the area.
                            g.DrawLine(pen, p1.X, 0, p1.X, frame.Area.Bottom);
                            break;
                        case string _ when item.Tur == StringTable.GetString120():
                            // The y is rounded so the horizontal line falls on one whole pixel
                            // row. The marker below reuses the same rounded value.
                            p1.Y = (float)Math.Round(p1.Y);
                            g.DrawLine(pen, 0, p1.Y, frame.Area.Right, p1.Y);
                            // A marker is added only when there is an Instrument and the colour is
                            // not transparent. It stores the row y in LineWidth, the formatted P1
                            // price as the label, and a back colour taken from YaziRenk forced to
                            // full alpha, or otherwise GetContrastColor of the line colour.
                            if (Instrument != null && !ColorPickerControl.IsTransparent(item.Renk))
                                plotMarkers.Add(new DrawStyle { LineWidth = p1.Y, Label = Instrument.FormatPrice(item.P1), ForeColor = ToColor(item.Renk), BackColor = item.YaziRenk.HasValue ? Color.FromArgb(255, Color.FromArgb(item.YaziRenk.Value)) : GetContrastColor(ToColor(item.Renk)) });

                            break;
                        case string _ when item.Tur == StringTable.GetString121():
                            // When SagaUzat is set, the segment is extended past p2 to the edge of
                            // the area. Otherwise it stops at p2.
                            g.DrawLine(pen, p1, item.SagaUzat ? ExtendToEdge(p1, p2, frame.Area) : p2);
                            break;
                        case string _ when item.Tur == StringTable.GetString124():
                            {
                                // The third anchor sets the offset of the parallel line: the
                                // vector from p1 to it is added to both ends of the main line.
                                var third = BarPoint(item.T3, item.P3);
                                var parallelOffset = new PointF(third.X - p1.X, third.Y - p1.Y);
                                var lineEnd = item.SagaUzat ? ExtendToEdge(p1, p2, frame.Area) : p2;
                                g.DrawLine(pen, p1, lineEnd);
                                g.DrawLine(pen, new PointF(p1.X + parallelOffset.X, p1.Y + parallelOffset.Y), new PointF(lineEnd.X + parallelOffset.X, lineEnd.Y + parallelOffset.Y));
                                using (var bandFill = new SolidBrush(Color.FromArgb(30, ToColor(item.Renk))))
                                {
                                    // The band between the two lines is filled at alpha 30, using
                                    // the same corner points as the two drawn lines.
                                    g.FillPolygon(bandFill, new[] { p1, lineEnd, new PointF(lineEnd.X + parallelOffset.X, lineEnd.Y + parallelOffset.Y), new PointF(p1.X + parallelOffset.X, p1.Y + parallelOffset.Y) });
                                }

                                break;
                            }
                        case string _ when item.Tur == StringTable.GetString129():
                            // CaprazRenk overrides the item colour for the dashed p1 to p2 guide.
                            // A transparent colour hides the guide but not the levels.
                            var crossColor = item.CaprazRenk ?? item.Renk;
                            if (!ColorPickerControl.IsTransparent(crossColor))
                                using (var dashPen = new Pen(ToColor(crossColor)) { DashStyle = DashStyle.Dash })
                                    g.DrawLine(dashPen, p1, p2);
                            // GetFiboBounds gives the horizontal extent that every level line
                            // below spans.
                            GetFiboBounds(item, frame.Area, p1, p2, out var levelLeft, out var levelRight);
                            var levels = item.FiboKullan;
                            using (var levelPen = CreateLevelPen(item))
                            {
                                for (var levelIndex = 0; levelIndex < levels.Length; levelIndex++)
                                {
                                    var level = levels[levelIndex];
                                    // Each level is a percentage of the move measured from P2
                                    // toward P1: level 0 lands on P2 and level 100 on P1. Example:
                                    // P1 120, P2 100 and level 61.8 give 112.36.
                                    var levelPrice = item.P2 + (item.P1 - item.P2) * level / 100.0;
                                    var levelY = PriceToY(levelPrice);
                                    // CreateLevelPen may return null, in which case the item's
                                    // main pen is used.
                                    g.DrawLine(levelPen ?? pen, levelLeft, levelY, levelRight, levelY);
                                    // The price is formatted by the Instrument when there is one,
                                    // and otherwise with the GetString2337 format string in the
                                    // invariant culture, before FormatLevelLabel builds the text.
                                    DrawFiboLabel(g, area, item, item.FormatLevelLabel(levelIndex, level, Instrument != null ? Instrument.FormatPrice(levelPrice) : levelPrice.ToString(StringTable.GetString2337(), CultureInfo.InvariantCulture)), levelLeft, levelRight, levelY, ObjectColor(item));
                                }
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString475():
                        case string _ when item.Tur == StringTable.GetString476():
                            DrawBands(g, area, item);
                            break;
                        case string _ when item.Tur == StringTable.GetString139():
                            // Taking the min and max of both corners lets the rectangle be defined
                            // from any pair of opposite corners. It is rounded to whole pixels,
                            // filled at alpha 40, then outlined.
                            var rect = Rectangle.Round(RectangleF.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y)));
                            using (var rectFill = new SolidBrush(Color.FromArgb(40, ToColor(item.Renk))))
                            {
                                g.FillRectangle(rectFill, rect);
                            }

                            g.DrawRectangle(pen, rect);
                            break;
                        case string _ when item.Tur == StringTable.GetString141():
                            // The ellipse fills the box normalised from p1 and p2 in the same way,
                            // without rounding.
                            var ellipse = RectangleF.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
                            using (var ellipseFill = new SolidBrush(Color.FromArgb(40, ToColor(item.Renk))))
                            {
                                g.FillEllipse(ellipseFill, ellipse);
                            }

                            g.DrawEllipse(pen, ellipse);
                            break;
                        case string _ when item.Tur == StringTable.GetString140():
                            // GetPoints gives the polygon's pixel vertices after NormalizeCorner
                            // has run near the top of the loop.
                            var polygon = GetPoints(item);
                            using (var polygonFill = new SolidBrush(Color.FromArgb(40, ToColor(item.Renk))))
                            {
                                g.FillPolygon(polygonFill, polygon);
                            }

                            g.DrawPolygon(pen, polygon);
                            break;
                        case string _ when item.Tur == StringTable.GetString122():
                            var angleEnd = item.SagaUzat ? ExtendToEdge(p1, p2, frame.Area) : p2;
                            g.DrawLine(pen, p1, angleEnd);
                            // The y difference is negated because screen y grows downward, so a
                            // line rising to the right reads positive. Example: p1 (0,100) and p2
                            // (100,0) give 45. The angle uses p2 even when the drawn line is
                            // extended.
                            var angle = Math.Atan2(-(p2.Y - p1.Y), p2.X - p1.X) * 180 / Math.PI;
                            DrawLabelIfVisible(g, area, angle.ToString(StringTable.GetString1043(), CultureInfo.InvariantCulture) + StringTable.GetString2384(), Font, new Point((int)p2.X + 4, (int)p2.Y - 14), ObjectColor(item));
                            break;
                        case string _ when item.Tur == StringTable.GetString279():
                            g.DrawLine(pen, p1, p2);
                            // The arrowhead tip is at p2. Each wing point is 10 px back along the
                            // line, turned 0.4 radians to either side.
                            var arrowAngle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
                            var wing1 = new PointF((float)(p2.X - 10 * Math.Cos(arrowAngle - 0.4)), (float)(p2.Y - 10 * Math.Sin(arrowAngle - 0.4)));
                            var wing2 = new PointF((float)(p2.X - 10 * Math.Cos(arrowAngle + 0.4)), (float)(p2.Y - 10 * Math.Sin(arrowAngle + 0.4)));
                            g.FillPolygon(brush, new[] { p2, wing1, wing2 });
                            break;
                        case string _ when item.Tur == StringTable.GetString280():
                            var cycle = p2.X - p1.X;
                            // Spans under 2 px are skipped, so the 40 lines below do not all fall
                            // on almost the same x.
                            if (Math.Abs(cycle) < 2) break;
                            for (var cycleIndex = 0; cycleIndex < 40; cycleIndex++)
                            {
                                // The lines fall at p1.X plus whole multiples of the span.
                                // Example: p1.X 100 and a span of 30 give 100, 130, 160 and so on.
                                // The loop stops past the right edge, and lines left of 0 are
                                // skipped.
                                var cycleX = p1.X + cycle * cycleIndex;
                                if (cycleX > frame.Area.Right) break;
                                if (cycleX >= 0) g.DrawLine(pen, cycleX, 0, cycleX, frame.Area.Bottom);
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString125():
                        case string _ when item.Tur == StringTable.GetString126():
                            var curve = new CurveClosure { Frame = frame };
                            // When TryFitLine fails, nothing is drawn for this item. On success it
                            // fills curve.Scale and curve.Offset, which lineY uses to turn an x
                            // into a y.
                            if (!TryFitLine(item, out curve.Scale, out curve.Offset, out var slope))
                            {
                                break;
                            }

                            Func<float, float> lineY = curve.ToPixel;

                            var startX = Math.Min(p1.X, p2.X);
                            var endX = Math.Max(p1.X, p2.X);
                            // The dotted lines are offset by the pixel height of slope, the third
                            // value from TryFitLine, times item.Deger for GetString125 objects, or
                            // times 1 for GetString126 objects. The height is measured between
                            // PriceToY of the offset and of the offset plus that amount.
                            var bandWidth = (float)Math.Abs(PriceToY(curve.Offset) - PriceToY(curve.Offset + (item.Tur == StringTable.GetString125() ? item.Deger : 1) * slope));
                            // The solid fitted line spans only the x range between the two
                            // anchors, and the dotted lines sit at the same distance above and
                            // below it.
                            g.DrawLine(pen, startX, lineY(startX), endX, lineY(endX));
                            using (var dotPen = new Pen(ToColor(item.Renk), item.Kalinlik) { DashStyle = DashStyle.Dot })
                            {
                                g.DrawLine(dotPen, startX, lineY(startX) - bandWidth, endX, lineY(endX) - bandWidth);
                                g.DrawLine(dotPen, startX, lineY(startX) + bandWidth, endX, lineY(endX) + bandWidth);
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString127():
                            var fork = BarPoint(item.T3, item.P3);
                            // The centre line runs from p1 through the midpoint of p2 and the
                            // third anchor.
                            var median = new PointF((p2.X + fork.X) / 2.0f, (p2.Y + fork.Y) / 2.0f);
                            g.DrawLine(pen, p1, ExtendToEdge(p1, median, area));
                            // The outer lines start at p2 and at the third anchor and run parallel
                            // to the centre line. Example: p1 (0,100), p2 (50,50) and third
                            // (50,150) give a midpoint of (50,100) and a shift of (50,0), so both
                            // outer lines are horizontal.
                            var forkShift = new PointF(median.X - p1.X, median.Y - p1.Y);
                            g.DrawLine(pen, p2, ExtendToEdge(p2, new PointF(p2.X + forkShift.X, p2.Y + forkShift.Y), area));
                            g.DrawLine(pen, fork, ExtendToEdge(fork, new PointF(fork.X + forkShift.X, fork.Y + forkShift.Y), area));
                            break;
                        case string _ when item.Tur == StringTable.GetString130():
                            var zoneSpan = p2.X - p1.X;
                            // As with the cycle lines, spans under 2 px draw nothing.
                            if (Math.Abs(zoneSpan) < 2) break;
                            foreach (double zoneLevel in NesneAyar.FiboZamanSeviye)
                            {
                                var zone = zoneLevel;
                                var zoneX = p1.X + zoneSpan * (float)(zone / 100.0);
                                if (zoneX > frame.Area.Right || zoneX < 0) continue;
                                g.DrawLine(pen, zoneX, 0, zoneX, frame.Area.Bottom);
                                DrawLabelIfVisible(g, area, (zone / 100).ToString(StringTable.GetString2385(), CultureInfo.InvariantCulture), Font, new Point((int)zoneX + 2, frame.Area.Top + 2), ObjectColor(item));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString131():
                            foreach (var fanLevel in item.FiboKullan)
                            {
                                var fanValue = fanLevel;
                                // Each fan ray aims at p2's x and the level's price, found with
                                // the same P2 to P1 interpolation as the retracement levels, then
                                // extends to the edge.
                                var fanTarget = new PointF(p2.X, (float)PriceToY(item.P2 + (item.P1 - item.P2) * fanValue / 100.0));
                                g.DrawLine(pen, p1, ExtendToEdge(p1, fanTarget, area));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString132():
                            // Arc radii are percentages of the pixel distance from p1 to p2.
                            var arcBase = Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
                            foreach (var arcLevel in item.FiboKullan)
                            {
                                double arcValue = arcLevel;
                                var arcRadius = (float)(arcBase * arcValue / 100.0);
                                // Arcs with a radius under 1 px are skipped.
                                if (arcRadius < 1) continue;
                                // GDI+ measures angles clockwise from the x axis, so starting at
                                // -90 and sweeping 180 draws the right half circle when p2 is
                                // right of p1. Starting at 90 draws the left half.
                                g.DrawArc(pen, p1.X - arcRadius, p1.Y - arcRadius, arcRadius * 2, arcRadius * 2, p2.X >= p1.X ? -90 : 90, 180);
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString285():
                            var channelBase = BarPoint(item.T3, item.P3);
                            var channelShift = new PointF(channelBase.X - p1.X, channelBase.Y - p1.Y);
                            foreach (var channelLevel in item.FiboKullan)
                            {
                                double channelValue = channelLevel;
                                // A ratio of 0 redraws the p1 to p2 line and a ratio of 1 moves it
                                // fully onto the third anchor. Other levels sit proportionally
                                // between or beyond.
                                var ratio = (float)(channelValue / 100.0);
                                g.DrawLine(pen, new PointF(p1.X + channelShift.X * ratio, p1.Y + channelShift.Y * ratio), ExtendToEdge(new PointF(p1.X + channelShift.X * ratio, p1.Y + channelShift.Y * ratio), new PointF(p2.X + channelShift.X * ratio, p2.Y + channelShift.Y * ratio), area));
                                DrawLabelIfVisible(g, area, ratio.ToString(StringTable.GetString2385(), CultureInfo.InvariantCulture), Font, new Point((int)Math.Min(p1.X, p2.X) + 2, (int)(p1.Y + channelShift.Y * ratio) - 13), ObjectColor(item));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString133():
                            var extPoint = BarPoint(item.T3, item.P3);
                            using (var guidePen = new Pen(ToColor(item.Renk)) { DashStyle = DashStyle.Dash })
                            {
                                g.DrawLine(guidePen, p1, p2);
                                g.DrawLine(guidePen, p2, extPoint);
                            }

                            foreach (double extLevel in item.FiboKullan)
                            {
                                double extValue = extLevel;
                                // Each level projects the P1 to P2 move onward from P3. Example:
                                // P1 100, P2 120, P3 110 and level 100 give 130.
                                var extPrice = item.P3 + (item.P2 - item.P1) * extValue / 100.0;
                                var extY = PriceToY(extPrice);
                                // Level lines start at the leftmost of p1 and the third anchor and
                                // run to the right edge of the area.
                                g.DrawLine(pen, Math.Min(p1.X, extPoint.X), extY, frame.Area.Right, extY);
                                DrawLabelIfVisible(g, area, (extValue / 100).ToString(StringTable.GetString2385(), CultureInfo.InvariantCulture) + StringTable.GetString591() + (Instrument != null ? Instrument.FormatPrice(extPrice) : StringTable.GetString18()), Font, new Point((int)Math.Min(p1.X, extPoint.X) + 2, (int)extY - 13), ObjectColor(item));
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString150():
                            // An empty Metin shows the GetString301 text instead. Metin is read
                            // through .Length, so it must not be null here.
                            DrawLabelIfVisible(g, area, item.Metin.Length > 0 ? item.Metin : StringTable.GetString301(), LabelFont, Point.Round(p1), ToColor(item.Renk));
                            break;
                        case string _ when item.Tur == StringTable.GetString148():
                        case string _ when item.Tur == StringTable.GetString149():
                            var priceText = Instrument != null ? Instrument.FormatPrice(item.P1) : item.P1.ToString(StringTable.GetString2337(), CultureInfo.InvariantCulture);
                            // The tag is 10 px wider than the measured price text.
                            int textWidth = System.Windows.Forms.TextRenderer.MeasureText(g, priceText, Font).Width + 10;
                            // GetString148 tags have their pointer on the left of p1 and the box
                            // to its left. The other type has the box to the right.
                            var pointsLeft = item.Tur == StringTable.GetString148();
                            var tagX = pointsLeft ? p1.X - textWidth - 6 : p1.X + 6;
                            g.FillPolygon(brush, new[] { p1, new PointF(pointsLeft ? p1.X - 6 : p1.X + 6, p1.Y - 8), new PointF(pointsLeft ? p1.X - 6 : p1.X + 6, p1.Y + 8) });
                            using (var tagFill = new SolidBrush(Color.FromArgb(200, ToColor(item.Renk))))
                            {
                                // The price box is 16 px tall, centred on p1.Y, and filled at
                                // alpha 200 under white text.
                                g.FillRectangle(tagFill, tagX, p1.Y - 8, textWidth, 16);
                            }

                            System.Windows.Forms.TextRenderer.DrawText(g, priceText, Font, new Point((int)tagX + 4, (int)p1.Y - 7), Color.White);
                            break;
                        case string _ when item.Tur == StringTable.GetString144():
                            g.FillPolygon(brush, new[] { new PointF(p1.X, p1.Y - 8), new PointF(p1.X + 6, p1.Y + 2), new PointF(p1.X - 6, p1.Y + 2) });
                            break;
                        case string _ when item.Tur == StringTable.GetString145():
                            g.FillPolygon(brush, new[] { new PointF(p1.X, p1.Y + 8), new PointF(p1.X + 6, p1.Y - 2), new PointF(p1.X - 6, p1.Y - 2) });
                            break;
                        case string _ when item.Tur == StringTable.GetString480():
                            g.FillPolygon(brush, new[] { new PointF(p1.X + 8, p1.Y), new PointF(p1.X - 2, p1.Y - 6), new PointF(p1.X - 2, p1.Y + 6) });
                            break;
                        case string _ when item.Tur == StringTable.GetString142():
                        case string _ when item.Tur == StringTable.GetString143():
                            var isUp = item.Tur == StringTable.GetString142();
                            var sign = isUp ? 1 : -1;
                            // Two filled rectangles build the shape: a 10 by 8 body and a 4 by 7
                            // stem above it for the up type, or below it for the down type. A
                            // white line is then drawn 1 px from p1 on the body's side.
                            g.FillRectangle(brush, p1.X - 5, p1.Y - (isUp ? 1 : 7), 10, 8);
                            g.FillRectangle(brush, p1.X - 2, p1.Y - (isUp ? 8 : -1), 4, 7);
                            using (var whitePen = new Pen(Color.White))
                            {
                                g.DrawLine(whitePen, p1.X - 5, p1.Y + sign * 1f, p1.X + 5, p1.Y + sign * 1f);
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString146():
                            var octRadius = 8f;
                            var octagon = new PointF[8];
                            for (var corner = 0; corner < 8; corner++)
                            {
                                // Corners are 45 degrees apart and start at 22.5 degrees, so the
                                // octagon has flat top and bottom edges, 8 px from p1 to each
                                // corner.
                                var cornerAngle = Math.PI / 8 + corner * Math.PI / 4;
                                octagon[corner] = new PointF((float)(p1.X + octRadius * Math.Cos(cornerAngle)), (float)(p1.Y + octRadius * Math.Sin(cornerAngle)));
                            }

                            g.FillPolygon(brush, octagon);
                            break;
                        case string _ when item.Tur == StringTable.GetString147():
                            using (var checkPen = new Pen(ToColor(item.Renk), 2.5f))
                            {
                                g.DrawLine(checkPen, p1.X - 6, p1.Y, p1.X - 2, p1.Y + 5);
                                g.DrawLine(checkPen, p1.X - 2, p1.Y + 5, p1.X + 7, p1.Y - 6);
                            }

                            break;
                        case string _ when item.Tur == StringTable.GetString478():
                        case string _ when item.Tur == StringTable.GetString479():
                            var isBuy = item.Tur == StringTable.GetString478();

                            // The buy marker is a triangle pointing up with its tip 9 px above p1.
                            // The other type points down with its tip 9 px below.
                            g.FillPolygon(brush, !isBuy
                                    ? new[] { new PointF(p1.X, p1.Y + 9), new PointF(p1.X + 7, p1.Y - 3), new PointF(p1.X - 7, p1.Y - 3) }
                                    : new[] { new PointF(p1.X, p1.Y - 9), new PointF(p1.X + 7, p1.Y + 3), new PointF(p1.X - 7, p1.Y + 3) }
                            );

                            // White text is drawn over the triangle, nudged up for the sell marker
                            // so it sits inside the downward shape.
                            System.Windows.Forms.TextRenderer.DrawText(g, isBuy ? StringTable.GetString2154() : StringTable.GetString2386(), Font, new Point((int)p1.X - 4, (int)p1.Y - (isBuy ? 2 : 12)), Color.White);
                            break;
                    }

                    // After the shape, the free-text label is drawn when Aciklama is set.
                    if (!string.IsNullOrEmpty(item.Aciklama)) DrawItemLabel(g, area, item, p1, p2);
                    // The rotated line label is drawn only for types that
                    // NesneAyar.SupportsLineText accepts.
                    if (!string.IsNullOrEmpty(item.CizgiMetni) && NesneAyar.SupportsLineText(item.Tur))
                        DrawRotatedLabel(g, item, p1, p2);
                }
            }

            // Handles are drawn only in the foreground pass, and only for a selected object that
            // is saved or is being dragged. Entries that came from BuildSettings get none.
            if (!background && SelectedObject != null && (Settings.Nesneler.Contains(SelectedObject) || SelectedObject == DraggedObject))
            {
                foreach (var handle in GetHandles(SelectedObject))
                {
                    // Each handle is a 6 by 6 white square with a black outline, centred on the
                    // handle point.
                    g.FillRectangle(Brushes.White, handle.X - 3, handle.Y - 3, 6, 6);
                    g.DrawRectangle(Pens.Black, handle.X - 3, handle.Y - 3, 6, 6);
                }
            }

            if (!background)
            {
                // The tooltip is drawn last in the foreground pass, so it sits over every object
                // and handle.
                DrawTooltip(g, frame.Area);
            }

            g.SmoothingMode = SmoothingMode.None;
        }
    }
}

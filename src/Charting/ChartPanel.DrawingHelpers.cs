/*
 * Drawing and geometry helpers that turn a chart object's time/price pairs into screen points via
 * BarPoint, TimeToIndex and PriceToY, then draw its labels, profit/loss bands, hatching and the
 * measuring tooltip. Hit-testing support comes from handle lists, segment distance and item
 * bounds. NormalizeCorner rewrites an object's stored coordinates, so calling GetPoints or
 * GetHandles can change the object itself, not just read it. Loaded images live in the shared
 * static ImageCache, which keeps failed loads as null entries.
 */
namespace Charting
{
	using App;
	using ZalvaRa.Terminal;
	using Resources;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Text;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	public partial class ChartPanel : Control
	{
		#region Cizim

		private void DrawRotatedLabel(Graphics buf, NesneAyar item, PointF start, PointF end)
		{
			// The endpoints are ordered left to right (top first when vertical), so the rotation
			// stays within -90..90 degrees and the text never renders upside down.
			PointF from = start, to = end;

			if (to.X < from.X || (to.X == from.X && to.Y < from.Y))
			{
				var t = from;
				from = to;
				to = t;
			}

			float dx = to.X - from.X, dy = to.Y - from.Y;
			float len = (float)Math.Sqrt(dx * dx + dy * dy);
			// A zero-length line would leave nothing to align against; clamping to one pixel keeps
			// the right and center offsets below finite.
			if (len < 1f) len = 1f;

			// Bit 1 maps to FontStyle.Bold and bit 2 to FontStyle.Italic, so both flags give
			// Bold|Italic.
			var style = (FontStyle)((item.CizgiMetinKalin ? 1 : 0) | (item.CizgiMetinItalik ? 2 : 0));
			// The transform and rendering hint are changed below; the finally block restores both
			// so later drawing on the same buffer is unaffected.
			GraphicsState state = buf.Save();
			var smooth = buf.TextRenderingHint;
			try
			{
				buf.TranslateTransform(from.X, from.Y);
				buf.RotateTransform((float)(Math.Atan2(dy, dx) * 180.0 / Math.PI));
				buf.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				// Font size is clamped to 6..72 pixels, so a stored size of 100 draws at 72.
				using (var font = new Font(StringTable.GetString13(), (float)Math.Max(6, Math.Min(72, item.CizgiMetinBoyut)), style, GraphicsUnit.Pixel))
				using (var sf = new StringFormat { Alignment = item.CizgiMetinYatay == 0 ? StringAlignment.Near : item.CizgiMetinYatay == 2 ? StringAlignment.Far : StringAlignment.Center })
				using (var brush = new SolidBrush(item.CizgiMetinRenk.HasValue ? Color.FromArgb(item.CizgiMetinRenk.Value) : ToColor(item.Renk)))
				{
					SizeF textSize = buf.MeasureString(item.CizgiMetni, font, new SizeF(4000, 4000), sf);
					// X runs along the rotated line: 0 puts the text 4 px after the start, 2 ends
					// it 4 px before the end, anything else centers it. For len 200 and text width
					// 50 the centered x is 75.
					float x = item.CizgiMetinYatay == 0 ? 4f : item.CizgiMetinYatay == 2 ? len - textSize.Width - 4f : (len - textSize.Width) / 2f;
					// Vertical 0 sits the text above the line, 2 puts it 2 px below, and anything
					// else centers it on the line.
					float y = item.CizgiMetinDikey == 0 ? -textSize.Height - 1f : item.CizgiMetinDikey == 2 ? 2f : -textSize.Height / 2f;
					var bounds = new RectangleF(x, y, textSize.Width, textSize.Height);
					// Only centered text overlaps the line, so the background fill masks the
					// stroke behind it.
					if (item.CizgiMetinDikey == 1)
					{
						using (var maske = new SolidBrush(ToColor(Settings.Renk.Zemin)))
						{
							buf.FillRectangle(maske, bounds);
						}
					}
					buf.DrawString(item.CizgiMetni, font, brush, bounds, sf);
				}
			}
			finally
			{
				buf.TextRenderingHint = smooth;
				buf.Restore(state);
			}
		}

		private void DrawItemLabel(Graphics buf, Rectangle bounds, NesneAyar item, PointF first, PointF second)
		{
			// Flagged types and two other types get no description label here.
			if (ChartObjectTypes.IsFlagged(item.Tur) || item.Tur == StringTable.GetString150() || item.Tur == StringTable.GetString483()) return;
			Point point;
			if (item.Tur == StringTable.GetString120())
			{
				point = new Point(bounds.Left + 4, (int)first.Y - 14);
			}
			else if (item.Tur == StringTable.GetString119())
			{
				point = new Point((int)first.X + 3, bounds.Top + 18);
			}
			else
			{
				// The label goes 14 px above the higher of the two points, starting 2 px right of
				// the leftmost one.
				point = new Point((int)(first.X <= second.X ? first : second).X + 2, (int)Math.Min(first.Y, second.Y) - 14);
			}
			DrawLabelIfVisible(buf, bounds, item.Aciklama, Font, point, ObjectColor(item));
		}

		private void DrawTooltip(Graphics buf, Rectangle bounds)
		{
			string text = this.BuildTooltipText();
			if (text == null) return;
			Size size = TextRenderer.MeasureText(buf, text, Font);
			int x = lastMouse.X + 14, y = lastMouse.Y + 8;
			// When the box would leave the plot on the right or bottom, it flips to the other side
			// of the cursor.
			if (x + size.Width > bounds.Right) x = lastMouse.X - size.Width - 10;
			if (y + size.Height > bounds.Bottom) y = lastMouse.Y - size.Height - 8;
			TextRenderer.DrawText(buf, text, Font, new Point(x, y), ToColor(Settings.Renk.OnPlan));
		}

		public string BuildTooltipText()
		{
			// The dragged object wins; otherwise the last object is used only while dragIndex is
			// 0..3.
			NesneAyar item = DraggedObject ?? (LastObject != null && dragIndex >= 0 && dragIndex <= 3 ? LastObject : null);
			if (item == null || item.Tur != StringTable.GetString139() || this.Series == null || this.Series.Bars.Count == 0) return null;
			var invariant = CultureInfo.InvariantCulture;
			// Bar count is the rounded absolute index difference, so the result is the same
			// whichever endpoint comes first.
			double bars = Math.Abs(Math.Round(this.TimeToIndex(item.T2) - this.TimeToIndex(item.T1)));
			// Example: P1 1.1000, P2 1.1050 with 5 decimals gives resolution 0.0001 and 50 points.
			double points = Math.Abs(item.P2 - item.P1) / this.Resolution();
			return bars.ToString(StringTable.GetString592(), invariant) + StringTable.GetString323() + Translations.Translate(StringTable.GetString2387()) + StringTable.GetString405() + points.ToString(StringTable.GetString1043(), invariant) + StringTable.GetString323() + Translations.Translate(StringTable.GetString2388());
		}

		private void NormalizeCorner(NesneAyar item)
		{
			// Runs once per object (UcKose marks it done) and never on the object being dragged,
			// so a drag in progress is not reshaped under the mouse.
			if (item.Tur != StringTable.GetString140() || item.UcKose || ReferenceEquals(item, DraggedObject) || this.Series == null || this.Series.Bars.Count == 0) return;
			double first = this.TimeToIndex(item.T1);
			double second = this.TimeToIndex(item.T2);
			long left = first <= second ? item.T1 : item.T2;
			long right = first <= second ? item.T2 : item.T1;
			double top = Math.Max(item.P1, item.P2);
			double bottom = Math.Min(item.P1, item.P2);
			// The apex takes the mid-index time at the top price; indices 10 and 20 put it at
			// index 15. The base runs from the right point (T2) to the left point (T3) at the
			// bottom price.
			item.T1 = this.IndexToTime((first + second) / 2d);
			item.P1 = top;
			item.T2 = right;
			item.P2 = bottom;
			item.T3 = left;
			item.P3 = bottom;
			item.UcKose = true;
		}

		private PointF[] GetPoints(NesneAyar item)
		{
			this.NormalizeCorner(item);
			// Objects without a third corner get a triangle built from the box spanned by their
			// two points.
			return item.UcKose ? new[] { this.BarPoint(item.T1, item.P1), this.BarPoint(item.T2, item.P2), this.BarPoint(item.T3, item.P3) } : GetMarkerPoints(this.BarPoint(item.T1, item.P1), this.BarPoint(item.T2, item.P2));
		}

		private RectangleF GetBounds(NesneAyar g)
		{
			PointF first = this.BarPoint(g.T1, g.P1), second = this.BarPoint(g.T2, g.P2);
			// The box is at least 12 px wide, so a second point left of or on the first still
			// leaves a visible area.
			float right = Math.Max(second.X, first.X + 12);
			float secondY = this.PriceToY(g.P2), stopY = this.PriceToY(g.P3);
			// Vertically the box covers the entry, target and stop prices, whichever is higher.
			return RectangleF.FromLTRB(first.X, Math.Min(Math.Min(secondY, stopY), first.Y), right, Math.Max(Math.Max(secondY, stopY), first.Y));
		}

		public double Resolution()
		{
			if (this.Instrument == null) return 0.0001;
			double step = Math.Pow(10, -this.Instrument.Decimals);
			// Three- and five-decimal instruments count one unit per tenth of the last digit: 5
			// decimals gives 0.0001, 3 gives 0.01, 2 gives 0.01. With no instrument 0.0001 is
			// assumed.
			return this.Instrument.Decimals == 3 || this.Instrument.Decimals == 5 ? step * 10 : step;
		}

		public static double GetRatio(NesneAyar item)
		{
			double distance = Math.Abs(item.P1 - item.P3);
			// Reward over risk: P1 100, P2 106, P3 98 gives 6/2 = 3. Equal P1 and P3 return 0 to
			// avoid dividing by zero.
			return distance > 0 ? Math.Abs(item.P2 - item.P1) / distance : 0;
		}

		private void DrawBands(Graphics buf, Rectangle bounds, NesneAyar item)
		{
			PointF p1 = this.BarPoint(item.T1, item.P1), p2 = this.BarPoint(item.T2, item.P2);
			float left = p1.X, right = Math.Max(p2.X, p1.X + 12), origin = p1.Y; float profit = this.PriceToY(item.P2), loss = this.PriceToY(item.P3);

			// Both fills use alpha 60 so bars stay visible; each spans from the entry line to its
			// own price line.
			using (var profitBrush = new SolidBrush(Color.FromArgb(60, 38, 166, 91))) buf.FillRectangle(profitBrush, left, Math.Min(origin, profit), right - left, Math.Abs(profit - origin));
			using (var lossBrush = new SolidBrush(Color.FromArgb(60, 222, 58, 58))) buf.FillRectangle(lossBrush, left, Math.Min(origin, loss), right - left, Math.Abs(loss - origin));

			using (var orderPen = new Pen(this.ToColor(this.Settings.Renk.OnPlan), 1.4f)) buf.DrawLine(orderPen, left, origin, right, origin);
			using (var profitPen = new Pen(Color.FromArgb(38, 166, 91))) buf.DrawLine(profitPen, left, profit, right, profit);
			using (var lossPen = new Pen(Color.FromArgb(222, 58, 58))) buf.DrawLine(lossPen, left, loss, right, loss);

			Func<double, string> fmt = this.FormatValue;
			var invariant = CultureInfo.InvariantCulture;
			// Differences are shown in resolution units with at most one decimal, using the
			// invariant culture.
			Func<double, string> fark = v => (v / this.Resolution()).ToString("0.#", invariant);
			Color mainColor = this.ToColor(this.Settings.Renk.OnPlan);
			// The label sits above a line lying above the entry and below one lying under it,
			// keeping it inside its band.
			DrawLabelIfVisible(buf, bounds, Translations.Translate(StringTable.GetString2389()) + StringTable.GetString401() + fmt(item.P2) + StringTable.GetString591() + fark(item.P2 - item.P1), this.Font, new Point((int)left + 3, (int)(profit < origin ? profit - 13 : profit + 2)), Color.FromArgb(38, 166, 91));
			DrawLabelIfVisible(buf, bounds, Translations.Translate(StringTable.GetString1429()) + StringTable.GetString401() + fmt(item.P3) + StringTable.GetString591() + fark(item.P3 - item.P1), this.Font, new Point((int)left + 3, (int)(loss < origin ? loss - 13 : loss + 2)), Color.FromArgb(222, 58, 58));
			DrawLabelIfVisible(buf, bounds, Translations.Translate(ChartObjectTypes.Translate(item.Tur)) + StringTable.GetString591() + fmt(item.P1) + StringTable.GetString21() + Translations.Translate(StringTable.GetString2390()) + StringTable.GetString2391() + GetRatio(item).ToString(StringTable.GetString793(), invariant), this.Font, new Point((int)left + 3, (int)origin + 2), mainColor);
		}

		private static PointF ExtendToEdge(PointF e, PointF f, Rectangle g)
		{
			// A near-vertical line (under half a pixel wide) has no usable slope, so the endpoint
			// is returned unchanged.
			if (Math.Abs(f.X - e.X) < 0.5f) return f;
			float slope = (f.Y - e.Y) / (f.X - e.X);
			// The line is continued from e through f to the right edge when f is right of e,
			// otherwise to the left edge.
			float x = f.X >= e.X ? g.Right : g.Left;
			return new PointF(x, e.Y + slope * (x - e.X));
		}

		private bool TryFitLine(NesneAyar item, out double slope, out double intercept, out double deviation)
		{
			slope = 0;
			intercept = 0;
			deviation = 0;
			if (this.Series == null || this.Series.Bars.Count == 0) return false;
			int first = (int)this.TimeToIndex(Math.Min(item.T1, item.T2));
			int last = (int)this.TimeToIndex(Math.Max(item.T1, item.T2));
			// The time range is clipped to loaded bars; fewer than three bars left inside it means
			// no fit.
			first = Math.Max(0, first);
			last = Math.Min(this.Series.Bars.Count - 1, last);
			int count = last - first + 1;
			if (count < 3) return false;

			double sumX = 0, sumY = 0, sumXY = 0, sumXX = 0;
			for (int index = first; index <= last; index++)
			{
				double x = index, y = this.Series.Bars[index].C;
				sumX += x;
				sumY += y;
				sumXY += x * y;
				sumXX += x * x;
			}
			// Ordinary least squares on closing prices against bar index; a near-zero denominator
			// would make the slope unstable.
			double denominator = count * sumXX - sumX * sumX;
			if (Math.Abs(denominator) < 1e-9) return false;
			slope = (count * sumXY - sumX * sumY) / denominator;
			intercept = (sumY - slope * sumX) / count;

			double squares = 0;
			for (int index = first; index <= last; index++)
			{
				double residual = this.Series.Bars[index].C - (intercept + slope * index);
				squares += residual * residual;
			}
			// Deviation is the root mean square of the residuals, dividing by count, not count -
			// 1.
			deviation = Math.Sqrt(squares / count);
			return true;
		}

		private static PointF[] GetMarkerPoints(PointF c, PointF d)
		{
			float left = Math.Min(c.X, d.X), right = Math.Max(c.X, d.X), top = Math.Min(c.Y, d.Y), bottom = Math.Max(c.Y, d.Y);
			// Apex at the top middle, then bottom right, then bottom left.
			return new[] { new PointF((left + right) / 2, top), new PointF(right, bottom), new PointF(left, bottom) };
		}
		#endregion

		#region Koordinat ve ceviri

		private PointF GetAnchor(NesneAyar g)
		{
			var bounds = plotBounds;
			// EX and EY are pixel offsets from the plot area's top-left corner, not time or price.
			return new PointF((float)(bounds.Left + g.EX), (float)(bounds.Top + g.EY));
		}

		private static Image LoadImageCached(string path)
		{
			if (string.IsNullOrEmpty(path)) return null;
			Image image;
			// Failed loads are cached as null too, so a bad path is not retried on every paint.
			if (ImageCache.TryGetValue(path, out image)) return image;
			try
			{
				// The image is copied into a new Bitmap because an Image from FromStream needs its
				// stream kept open; the copy lets the file be closed.
				using (FileStream fs = File.OpenRead(path)) using (Image img = Image.FromStream(fs)) image = new Bitmap(img);
			}
			catch { image = null; }
			ImageCache[path] = image;
			return image;
		}

		private RectangleF GetItemBounds(NesneAyar g)
		{
			PointF anchor = this.GetAnchor(g);
			if (g.Tur == StringTable.GetString482())
			{
				return new RectangleF(anchor.X, anchor.Y, g.EW, g.EH);
			}
			if (g.Tur == StringTable.GetString485())
			{
				Image img = LoadImageCached(g.Metin);
				// A missing or unreadable image still gets a 48x48 box so it can be selected.
				return new RectangleF(anchor.X, anchor.Y, img != null ? img.Width : 48, img != null ? img.Height : 48);
			}
			// Empty text is measured with a fixed placeholder string so the box never collapses to
			// zero size.
			Size size = TextRenderer.MeasureText(string.IsNullOrEmpty(g.Metin) ? StringTable.GetString323() : g.Metin, LabelFont);
			return new RectangleF(anchor.X, anchor.Y, size.Width, size.Height);
		}

		private List<PointF> GetHandles(NesneAyar item)
		{
			if (ChartObjectTypes.IsFlagged(item.Tur))
			{
				var anchors = new List<PointF> { this.GetAnchor(item) };
				if (item.Tur == StringTable.GetString482())
				{
					// The second handle is the bottom-right corner given by the EW/EH size.
					anchors.Add(new PointF(this.GetAnchor(item).X + item.EW, this.GetAnchor(item).Y + item.EH));
				}
				return anchors;
			}
			if (ChartObjectTypes.IsAliasToken(item.Tur))
			{
				// The third handle shares T2's time but uses the P3 price.
				return new List<PointF> { this.BarPoint(item.T1, item.P1), this.BarPoint(item.T2, item.P2), this.BarPoint(item.T2, item.P3) };
			}
			if (item.Tur == StringTable.GetString139())
			{
				PointF first = this.BarPoint(item.T1, item.P1), second = this.BarPoint(item.T2, item.P2);
				// Handle order: the two defining corners, the two other corners, then the center.
				return new List<PointF> { first, second, new PointF(first.X, second.Y), new PointF(second.X, first.Y), new PointF((first.X + second.X) / 2f, (first.Y + second.Y) / 2f) };
			}
			if (item.Tur == StringTable.GetString140())
			{
				this.NormalizeCorner(item);
				if (item.UcKose)
				{
					return new List<PointF> { this.BarPoint(item.T1, item.P1), this.BarPoint(item.T2, item.P2), this.BarPoint(item.T3, item.P3) };
				}
			}

			var points = new List<PointF> { this.BarPoint(item.T1, item.P1) };
			if (item.Tur == StringTable.GetString119())
			{
				// Handles for these two types sit mid-plot on the axis their line does not fix.
				points[0] = new PointF(points[0].X, plotBounds.Height / 2f);
			}
			if (item.Tur == StringTable.GetString120())
			{
				points[0] = new PointF(plotBounds.Width / 2f, points[0].Y);
			}
			if (!ChartObjectTypes.IsSpecialToken(item.Tur))
			{
				points.Add(this.BarPoint(item.T2, item.P2));
			}
			if (ChartObjectTypes.IsGroupTwo(item.Tur) || item.Tur == StringTable.GetString472())
			{
				points.Add(this.BarPoint(item.T3, item.P3));
			}
			if (item.TEk != null)
			{
				for (int index = 0; index < item.TEk.Length; index++)
				{
					// PEk is read by the same index, so it must be at least as long as TEk.
					points.Add(this.BarPoint(item.TEk[index], item.PEk[index]));
				}
			}
			return points;
		}

		private List<PointF> GetAllPoints(NesneAyar item)
		{
			// Unlike GetHandles, the first three points are always included whatever the type.
			var points = new List<PointF> { this.BarPoint(item.T1, item.P1), this.BarPoint(item.T2, item.P2), this.BarPoint(item.T3, item.P3) };
			if (item.TEk != null)
			{
				for (int index = 0; index < item.TEk.Length; index++)
				{
					points.Add(this.BarPoint(item.TEk[index], item.PEk[index]));
				}
			}
			return points;
		}

		private static void DrawHatch(Graphics buf, Pen pen, Rectangle bounds, PointF first, PointF second)
		{
			float step = Math.Abs(second.X - first.X);
			// Spacing is the horizontal distance between the points; under 4 px or nearly flat,
			// nothing is drawn.
			if (step < 4f || Math.Abs(second.Y - first.Y) < 1f) return;
			float slope = (second.Y - first.Y) / (second.X - first.X);
			// Enough lines to cross the area from both sides, capped at 300 per direction.
			int count = (int)Math.Min(300f, (bounds.Width + bounds.Height / Math.Max(0.01f, Math.Abs(slope))) / step + 2f);
			// Drawing parallel lines at the slope and its mirror gives a crosshatch.
			foreach (float direction in new[] { slope, -slope })
			{
				for (int n = -count; n <= count; n++)
				{
					float x = first.X + n * step;
					buf.DrawLine(pen, (float)bounds.Left, first.Y + direction * (bounds.Left - x), (float)bounds.Right, first.Y + direction * (bounds.Right - x));
				}
			}
		}

		private static double DistanceToSegment(PointF point, PointF start, PointF end)
		{
			double dx = end.X - start.X, dy = end.Y - start.Y;
			double lengthSquared = dx * dx + dy * dy;
			// t projects the point onto the segment and is clamped to 0..1 so distance is to the
			// nearest endpoint beyond either end; a degenerate segment measures to start.
			double t = lengthSquared < 1e-6 ? 0d : Math.Max(0d, Math.Min(1d, ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / lengthSquared));
			double ox = start.X + t * dx - point.X, oy = start.Y + t * dy - point.Y;
			// Example: point (5,5) to segment (0,0)-(10,0) gives t 0.5 and distance 5.
			return Math.Sqrt(ox * ox + oy * oy);
		}

		#endregion
	}
}

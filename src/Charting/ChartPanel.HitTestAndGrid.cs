/*
 * Works out which drawn chart object lies under the mouse, starts creating new objects, and paints
 * overlay text, price lines, axis labels and the grid. HitTestObject walks Settings.Nesneler from
 * the end and applies a pixel-tolerance test chosen by each item's Tur. BeginObjectCreation builds
 * an item at the clicked time and price. It may prompt for text or a file, then either adds the
 * item at once or hands it to DraggedObject with mouse capture. CollectTimeLabels fills tick and
 * label lists that DrawGrid paints through raw GDI, and MeasureTextWidth caches text widths in
 * NameIndex. Date formatting and period boundaries follow Settings.Tf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App;
using ZalvaRa.Terminal;
using Resources;

namespace Charting;

public partial class ChartPanel : Control
{
	/// <summary>
	/// Returns the matching object and sets handleIndex to the grabbed handle of the selected
	/// object, or -1. With no bars there is nothing to map coordinates against, so it returns null.
	/// The loop runs from the last item down, so where objects overlap, the one latest in the list
	/// wins.
	/// </summary>
	private NesneAyar HitTestObject(Point location, out int handleIndex)
	{
		handleIndex = -1;
		if (Series == null || Series.Bars.Count == 0)
		{
			return null;
		}
		PointF point = location;
		for (int i = Settings.Nesneler.Count - 1; i >= 0; i--)
		{
			NesneAyar item = Settings.Nesneler[i];
			List<PointF> handles = GetHandles(item);
			// Handles are tested only on the selected item, using a box of 5 px each way. A handle
			// hit returns before the shape test, so grabbing a handle takes priority over grabbing
			// the body.
			if (item == SelectedObject)
			{
				for (int h = 0; h < handles.Count; h++)
				{
					if (Math.Abs(handles[h].X - point.X) <= 5f && Math.Abs(handles[h].Y - point.Y) <= 5f)
					{
						handleIndex = h;
						return item;
					}
				}
			}
			PointF p1 = BarPoint(item.T1, item.P1);
			PointF p2 = BarPoint(item.T2, item.P2);
			bool hit = false;
			string kind = item.Tur;
			// A null kind uses the same 7 px by 9 px box around the first anchor as the final
			// fallback branch.
			if (kind == null)
			{
				hit = Math.Abs(point.X - p1.X) <= 7f && Math.Abs(point.Y - p1.Y) <= 9f;
			}
			else if (kind == StringTable.GetString135())
			{
				hit = DistanceToSegment(point, p1, ExtendToEdge(p1, p2, plotBounds)) <= 4d;
			}
			else if (kind == StringTable.GetString136())
			{
				for (int k = 0; k < PeriodScales.Length && !hit; k++)
				{
					// Each PeriodScales entry gives a ray from p1 through a point at p2.X whose
					// height is that fraction of the p1-to-p2 rise. For example, with p1.Y=100,
					// p2.Y=200 and scale 0.5, the target Y is 150.
					PointF target = new PointF(p2.X, p1.Y + (float)((p2.Y - p1.Y) * PeriodScales[k]));
					hit = DistanceToSegment(point, p1, ExtendToEdge(p1, target, plotBounds)) <= 4d;
				}
			}
			else if (kind == StringTable.GetString137())
			{
				float stepX = Math.Abs(p2.X - p1.X);
				// The grid needs at least 4 px of spacing and a 1 px rise, which keeps the slope
				// finite and non-zero, because the next lines divide by it.
				if (stepX >= 4f && Math.Abs(p2.Y - p1.Y) >= 1f)
				{
					float slope = (p2.Y - p1.Y) / (p2.X - p1.X);
					foreach (float s in new float[] { slope, -slope })
					{
						// This finds the nearest line of slope s among lines spaced stepX apart
						// through p1, then takes the perpendicular distance |dy - s*dx| /
						// sqrt(1+s²). With p1=(0,0), p2=(10,10) and point (23,4): the cell is
						// round(1.9)=2, originX is 20, and the distance is |4-3|/1.414 ≈ 0.71, so
						// it hits.
						double cell = Math.Round((double)((point.X - p1.X - (point.Y - p1.Y) / s) / stepX));
						double originX = p1.X + cell * stepX;
						if (Math.Abs(point.Y - p1.Y - s * (point.X - originX)) / Math.Sqrt((double)(1f + s * s)) <= 4d)
						{
							hit = true;
						}
					}
				}
			}
			else if (kind == StringTable.eC() || kind == StringTable.ec())
			{
				// Tests each consecutive pair of the item's points as a segment, stopping at the
				// first hit.
				List<PointF> points = GetAllPoints(item);
				for (int k = 1; k < points.Count && !hit; k++)
				{
					hit = DistanceToSegment(point, points[k - 1], points[k]) <= 4d;
				}
			}
			else if (kind == StringTable.GetString151() || kind == StringTable.eH() || kind == StringTable.ei())
			{
				hit = GetItemBounds(item).Contains(point);
			}
			else if (kind == StringTable.eI())
			{
				Image image = LoadImageCached(item.Metin);
				// The image is anchored top-left at p1. When no image loads, a 48 by 48 area is
				// used instead.
				RectangleF area = new RectangleF(p1.X, p1.Y, image != null ? image.Width : 48, image != null ? image.Height : 48);
				hit = area.Contains(point);
			}
			else if (kind == StringTable.eh())
			{
				// Hits only within 7 px of the anchor's X and inside the bottom 22 px of the plot.
				hit = Math.Abs(point.X - p1.X) <= 7f && point.Y >= plotBounds.Bottom - 22;
			}
			else if (kind == StringTable.GetString119())
			{
				hit = Math.Abs(point.X - p1.X) <= 4f;
			}
			else if (kind == StringTable.GetString120())
			{
				hit = Math.Abs(point.Y - p1.Y) <= 4f;
			}
			else if (kind == StringTable.ed() || kind == StringTable.eE())
			{
				hit = GetBounds(item).Contains(point);
			}
			else if (kind == StringTable.GetString121())
			{
				// When item.SagaUzat is set, the segment runs on to the plot edge instead of
				// stopping at p2.
				hit = DistanceToSegment(point, p1, item.SagaUzat ? ExtendToEdge(p1, p2, plotBounds) : p2) <= 4d;
			}
			else if (kind == StringTable.GetString124())
			{
				PointF p3 = BarPoint(item.T3, item.P3);
				// The second line of the channel is p1-p2 shifted by the vector from p1 to p3.
				PointF offset = new PointF(p3.X - p1.X, p3.Y - p1.Y);
				hit = DistanceToSegment(point, p1, p2) <= 4d || DistanceToSegment(point, new PointF(p1.X + offset.X, p1.Y + offset.Y), new PointF(p2.X + offset.X, p2.Y + offset.Y)) <= 4d;
			}
			else if (kind == StringTable.GetString129())
			{
				foreach (double level in item.FiboKullan)
				{
					// Each FiboKullan value is a percentage measured from P2 toward P1. For
					// example, P1=110, P2=100 and level 61.8 give price 106.18. The horizontal
					// reach comes from GetFiboBounds with 2 px of slack, and the p1-p2 diagonal
					// also counts as a hit.
					float levelY = PriceToY(item.P2 + (item.P1 - item.P2) * level / 100d);
					float left;
					float right;
					GetFiboBounds(item, plotBounds, p1, p2, out left, out right);
					if (Math.Abs(point.Y - levelY) <= 4f && point.X >= left - 2f && point.X <= right + 2f)
					{
						hit = true;
					}
				}
				hit = hit || DistanceToSegment(point, p1, p2) <= 4d;
			}
			else if (kind == StringTable.GetString139() || kind == StringTable.GetString141())
			{
				// The rectangle is normalised from the two anchors, so any drag direction works.
				RectangleF area = RectangleF.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
				hit = area.Contains(point);
			}
			else if (kind == StringTable.GetString140())
			{
				using (GraphicsPath path = new GraphicsPath())
				{
					// The polygon through the item's points is tested as a filled area.
					path.AddPolygon(GetPoints(item));
					hit = path.IsVisible(point);
				}
			}
			else if (kind == StringTable.GetString122() || kind == StringTable.GetString279())
			{
				// Only the GetString122 kind can extend to the plot edge; the GetString279 kind
				// always ends at p2.
				hit = DistanceToSegment(point, p1, item.Tur == StringTable.GetString122() && item.SagaUzat ? ExtendToEdge(p1, p2, plotBounds) : p2) <= 4d;
			}
			else if (kind == StringTable.GetString280() || kind == StringTable.GetString130())
			{
				float spacing = p2.X - p1.X;
				// Spacing is signed, so the lines can repeat to the left. Below 2 px, nothing
				// hits.
				if (Math.Abs(spacing) >= 2f)
				{
					if (item.Tur == StringTable.GetString280())
					{
						// The lines sit at p1.X + k*spacing for k from 0 to 39. For example,
						// p1.X=100 and spacing=-15 give lines at 100, 85, 70 and so on.
						for (int k = 0; k < 40; k++)
						{
							if (Math.Abs(p1.X + spacing * k - point.X) <= 4f)
							{
								hit = true;
								break;
							}
						}
					}
					else
					{
						foreach (double level in NesneAyar.FiboZamanSeviye)
						{
							// Each FiboZamanSeviye value is a percentage of the spacing, measured
							// from p1.X.
							if (Math.Abs(p1.X + spacing * (float)(level / 100d) - point.X) <= 4f)
							{
								hit = true;
								break;
							}
						}
					}
				}
			}
			else if (kind == StringTable.GetString125() || kind == StringTable.GetString126())
			{
				double slope;
				double intercept;
				double deviation;
				if (TryFitLine(item, out slope, out intercept, out deviation))
				{
					// The fitted price line is evaluated at the bar index under the cursor. The
					// tolerance is 6 px plus the pixel height of the band: Deger times deviation
					// for the GetString125 kind, or one deviation for the other kind.
					float lineY = PriceToY(intercept + slope * XToIndex(plotBounds, (int)point.X));
					hit = Math.Abs(point.Y - lineY) <= 6f + Math.Abs(PriceToY(intercept) - PriceToY(intercept + (item.Tur == StringTable.GetString125() ? item.Deger : 1d) * deviation));
				}
			}
			else if (kind == StringTable.GetString127())
			{
				PointF p3 = BarPoint(item.T3, item.P3);
				// Tests the ray from p1 through the midpoint of p2-p3, together with the p2-p3
				// segment itself.
				PointF middle = new PointF((p2.X + p3.X) / 2f, (p2.Y + p3.Y) / 2f);
				hit = DistanceToSegment(point, p1, ExtendToEdge(p1, middle, plotBounds)) <= 4d || DistanceToSegment(point, p2, p3) <= 4d;
			}
			else if (kind == StringTable.GetString131())
			{
				foreach (double level in item.FiboKullan)
				{
					// Each level gives a ray from p1 through a point at p2.X placed at the level
					// price, extended to the plot edge.
					PointF target = new PointF(p2.X, PriceToY(item.P2 + (item.P1 - item.P2) * level / 100d));
					if (DistanceToSegment(point, p1, ExtendToEdge(p1, target, plotBounds)) <= 4d)
					{
						hit = true;
						break;
					}
				}
			}
			else if (kind == StringTable.GetString132())
			{
				// Tests rings centred on p1. For example, if |p1p2| is 100 and the level is 50,
				// the cursor hits when it is 46 to 54 px from p1.
				double radius = Math.Sqrt(Math.Pow((double)(p2.X - p1.X), 2d) + Math.Pow((double)(p2.Y - p1.Y), 2d));
				double distance = Math.Sqrt(Math.Pow((double)(point.X - p1.X), 2d) + Math.Pow((double)(point.Y - p1.Y), 2d));
				foreach (double level in item.FiboKullan)
				{
					if (Math.Abs(distance - radius * level / 100d) <= 4d)
					{
						hit = true;
						break;
					}
				}
			}
			else if (kind == StringTable.GetString285())
			{
				PointF p3 = BarPoint(item.T3, item.P3);
				PointF offset = new PointF(p3.X - p1.X, p3.Y - p1.Y);
				foreach (double level in item.FiboKullan)
				{
					float factor = (float)(level / 100d);
					// Each level shifts the p1-p2 segment by that fraction of the p1-to-p3 offset.
					if (DistanceToSegment(point, new PointF(p1.X + offset.X * factor, p1.Y + offset.Y * factor), new PointF(p2.X + offset.X * factor, p2.Y + offset.Y * factor)) <= 4d)
					{
						hit = true;
						break;
					}
				}
			}
			else if (kind == StringTable.GetString133())
			{
				foreach (double level in item.FiboKullan)
				{
					// Levels project multiples of the P1-to-P2 move from P3. For example, P1=100,
					// P2=120, P3=110 and level 100 give 130. Only Y is tested, so the whole width
					// of the chart hits.
					float levelY = PriceToY(item.P3 + (item.P2 - item.P1) * level / 100d);
					if (Math.Abs(point.Y - levelY) <= 4f)
					{
						hit = true;
						break;
					}
				}
			}
			else if (kind == StringTable.GetString148() || kind == StringTable.GetString149())
			{
				// The box is 90 by 18 px, vertically centred on p1. For the GetString148 kind it
				// lies left of p1, otherwise to its right.
				RectangleF area = new RectangleF(p1.X - (item.Tur == StringTable.GetString148() ? 90 : 0), p1.Y - 9f, 90f, 18f);
				hit = area.Contains(point);
			}
			else if (kind == StringTable.GetString150())
			{
				// The width is estimated at 7 px per character with a minimum of 30 px.
				RectangleF area = new RectangleF(p1.X, p1.Y, Math.Max(30, item.Metin.Length * 7), 16f);
				hit = area.Contains(point);
			}
			else
			{
				hit = Math.Abs(point.X - p1.X) <= 7f && Math.Abs(point.Y - p1.Y) <= 9f;
			}
			if (hit)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// All three anchors start at the clicked time and price, so the new object collapses to a
	/// single point until its anchors are moved. The name is made unique from PendingLabel.
	/// </summary>
	private void BeginObjectCreation(Point location)
	{
		long time = IndexToTime(XToIndex(plotBounds, location.X));
		double price = YToPrice(location.Y);
		NesneAyar item = new NesneAyar
		{
			Tur = PendingLabel,
			T1 = time,
			P1 = price,
			T2 = time,
			P2 = price,
			T3 = time,
			P3 = price,
			Ad = ChartObjectTypes.MakeUniqueName(PendingLabel)
		};
		if (item.Tur == StringTable.GetString120() || item.Tur == StringTable.GetString119())
		{
			item.Renk = Color.Red.ToArgb();
		}
		if (item.Tur == StringTable.GetString129())
		{
			item.Renk = Color.Gold.ToArgb();
			item.ApplyTemplate(NesneAyar.FiboSablon);
		}
		if (item.Tur == StringTable.GetString150())
		{
			item.Renk = Settings.Renk.OnPlan;
			// A null result means the prompt was cancelled and the item is dropped. This branch
			// clears only PendingLabel; it does not reset the cursor or raise Scrolled as
			// ResetTool does.
			item.Metin = ShowTextPrompt(StringTable.GetString301());
			if (item.Metin == null)
			{
				PendingLabel = null;
				return;
			}
		}
		// Flagged kinds also record the click as an offset from the plot's top-left corner.
		if (ChartObjectTypes.IsFlagged(item.Tur))
		{
			item.EX = location.X - plotBounds.Left;
			item.EY = location.Y - plotBounds.Top;
		}
		if (item.Tur == StringTable.GetString151())
		{
			item.Renk = Settings.Renk.OnPlan;
			item.Metin = ShowTextPrompt(StringTable.XA());
			if (item.Metin == null)
			{
				ResetTool();
				return;
			}
		}
		if (item.Tur == StringTable.eH())
		{
			item.Metin = StringTable.GetString18();
		}
		if (item.Tur == StringTable.eh())
		{
			item.Renk = Color.Orange.ToArgb();
			item.Metin = ShowTextPrompt(StringTable.li());
			if (item.Metin == null)
			{
				ResetTool();
				return;
			}
		}
		// Kinds for which this returns true take their Metin from a chosen file path. Cancelling
		// the dialog abandons creation.
		if (ChartObjectTypes.IsBooleanToken(item.Tur))
		{
			using (OpenFileDialog dialog = new OpenFileDialog
			{
				Filter = Translations.Translate(StringTable.Xa()) + StringTable.XB(),
				Title = Translations.Translate(ChartObjectTypes.Translate(item.Tur))
			})
			{
				if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
				{
					ResetTool();
					return;
				}
				item.Metin = dialog.FileName;
			}
		}
		// These kinds are complete after one click: the item is added, selected, the tool is reset
		// and the control repaints. Every other kind becomes DraggedObject with capture on, so
		// later mouse events reach this control even outside its bounds.
		if (ChartObjectTypes.IsSpecialToken(item.Tur))
		{
			Settings.Nesneler.Add(item);
			SelectedObject = item;
			ResetTool();
			RaiseReset();
			Invalidate();
			return;
		}
		DraggedObject = item;
		Capture = true;
	}

	/// <summary>
	/// Spreads the anchors evenly in bar index between T1 and T2, with prices at fixed fractions of
	/// P2-P1. The old values are read into locals first because the loop overwrites them. For the
	/// eC kind with indices 0 to 8 and P1=100, P2=200, the anchors are at indices 0, 2, 4, 6 and 8
	/// with prices 130, 112, 175, 155 and 200. Other kinds get three anchors, at 160, 130 and 200.
	/// </summary>
	public void DistributeAnchors(NesneAyar item)
	{
		double startIndex = TimeToIndex(item.T1);
		double endIndex = TimeToIndex(item.T2);
		double basePrice = item.P1;
		double range = item.P2 - item.P1;
		double[] ratios = item.Tur == StringTable.eC() ? new double[] { 0.3, 0.12, 0.75, 0.55, 1d } : new double[] { 0.6, 0.3, 1d };
		long[] times = new long[ratios.Length];
		double[] prices = new double[ratios.Length];
		for (int k = 0; k < ratios.Length; k++)
		{
			// The product with k is already a double, so dividing by the integer count does not
			// truncate.
			times[k] = IndexToTime(startIndex + (endIndex - startIndex) * k / (ratios.Length - 1));
			prices[k] = basePrice + range * ratios[k];
		}
		item.T1 = times[0];
		item.P1 = prices[0];
		item.T2 = times[1];
		item.P2 = prices[1];
		item.T3 = times[2];
		item.P3 = prices[2];
		// Only the five-point layout fills TEk and PEk; otherwise they are cleared.
		if (ratios.Length > 3)
		{
			item.TEk = new long[] { times[3], times[4] };
			item.PEk = new double[] { prices[3], prices[4] };
		}
		else
		{
			item.TEk = null;
			item.PEk = null;
		}
	}

	/// <summary>
	/// Clears the pending tool and cursor, then raises Scrolled with this control.
	/// </summary>
	private void ResetTool()
	{
		PendingLabel = null;
		Cursor = Cursors.Default;
		if (Scrolled != null)
		{
			Scrolled(this);
		}
	}

	/// <summary>
	/// A PromptProvider, when set, replaces the built-in dialog. The given text pre-fills the box.
	/// Cancel or Escape returns null, which every caller here treats as abandoning creation.
	/// </summary>
	private string ShowTextPrompt(string text)
	{
		if (PromptProvider != null)
		{
			return PromptProvider(text);
		}
		using (Form dialog = new Form
		{
			Text = Translations.Translate(StringTable.GetString301()),
			FormBorderStyle = FormBorderStyle.FixedDialog,
			MaximizeBox = false,
			MinimizeBox = false,
			StartPosition = FormStartPosition.CenterParent,
			ClientSize = new Size(320, 80),
			ShowInTaskbar = false,
			Font = new Font(StringTable.GetString13(), 9f)
		})
		{
			TextBox input = new TextBox { Location = new Point(12, 12), Width = 296, Text = text };
			Button okButton = new Button { Text = Translations.Translate(StringTable.GetString330()), DialogResult = DialogResult.OK, Location = new Point(146, 44), Size = new Size(76, 25) };
			Button cancelButton = new Button { Text = Translations.Translate(StringTable.gO()), DialogResult = DialogResult.Cancel, Location = new Point(232, 44), Size = new Size(76, 25) };
			dialog.Controls.AddRange(new Control[] { input, okButton, cancelButton });
			dialog.AcceptButton = okButton;
			dialog.CancelButton = cancelButton;
			return dialog.ShowDialog(FindForm()) == DialogResult.OK ? input.Text : null;
		}
	}

	/// <summary>
	/// Draws nothing unless Settings.Ticker is on. OHLC values are appended only when index names
	/// an existing bar. Indicators on the main pane follow at 12 px steps from y=16.
	/// </summary>
	private void DrawOverlay(Graphics g, Rectangle bounds, int index)
	{
		if (!Settings.Ticker)
		{
			return;
		}
		Color foreColor = ToColor(Settings.Renk.OnPlan);
		string title = GetTitle().Replace(StringTable.fn(), StringTable.GetString333()) + StringTable.Xb() + (Instrument != null ? Instrument.Name + (Instrument.Suffix.Length > 0 ? StringTable.IL() + Instrument.Suffix : StringTable.GetString18()) : StringTable.GetString18());
		if (Settings.OHLC && index >= 0 && Series != null && index < Series.Bars.Count && Instrument != null)
		{
			Candle bar = Series.Bars[index];
			title = title + StringTable.GetString21() + Instrument.FormatPrice(bar.O) + StringTable.fj() + Instrument.FormatPrice(bar.H) + StringTable.fj() + Instrument.FormatPrice(bar.L) + StringTable.fj() + Instrument.FormatPrice(bar.C);
		}
		TextRenderer.DrawText(g, title, Font, new Point(4, 3), foreColor);
		int y = 16;
		foreach (GostergeAyar indicator in GetVisibleIndicators())
		{
			if (IndicatorCatalog.GetInfo(indicator).SeparatePane)
			{
				continue;
			}
			if (IndicatorCatalog.IsCustom(indicator))
			{
				OzelSonuc result = ResultCache.GetCachedResult(indicator);
				// A custom indicator is drawn in red when it has no result, has an error, or has
				// no drawings; its error text is appended to the label.
				Color color = result != null && result.Hata == null && result.Cizimler.Count > 0 ? ResolveLineColor(indicator, result.Cizimler[0], 0) : Color.FromArgb(220, 40, 40);
				TextRenderer.DrawText(g, IndicatorCatalog.BuildLabel(indicator) + (result != null && result.Hata != null ? StringTable.GetString325() + result.Hata : StringTable.GetString18()), Font, new Point(4, y), color);
			}
			else
			{
				TextRenderer.DrawText(g, IndicatorCatalog.BuildLabel(indicator), Font, new Point(4, y), IndicatorColor(indicator));
			}
			y += 12;
		}
		string status = StatusText;
		if (!string.IsNullOrEmpty(status))
		{
			foreach (string line in status.Replace(StringTable.XC(), StringTable.GetString18()).Split('\n'))
			{
				// Status lines stop before they would pass 12 px above the bottom.
				if (y > bounds.Bottom - 12)
				{
					break;
				}
				TextRenderer.DrawText(g, line, Font, new Point(4, y), foreColor);
				y += 12;
			}
		}
		if (Caption != null)
		{
			Bitmap icon = IconFactory.GetIcon(StringTable.dd());
			int captionWidth = TextRenderer.MeasureText(g, Caption, Font).Width;
			int x = bounds.Right - captionWidth - 26;
			// LabelBounds records the caption area: the text plus 26 px for the icon. The icon is
			// drawn normally only when end is 1, otherwise greyed out.
			LabelBounds = new Rectangle(x - 3, 0, captionWidth + 26, 20);
			TextRenderer.DrawText(g, Caption, Font, new Point(x, 3), foreColor);
			if (icon != null)
			{
				if (end == 1)
				{
					g.DrawImage(icon, x + captionWidth + 2, 2, 16, 16);
				}
				else
				{
					ControlPaint.DrawImageDisabled(g, icon, x + captionWidth + 2, 2, Color.Transparent);
				}
			}
		}
	}

	/// <summary>
	/// Skips prices outside min to max. Emphasised lines are 2 px and dotted, others dashed. The
	/// name is drawn just above the line on the left, and the price label on the axis, which needs
	/// Instrument to be set.
	/// </summary>
	private void DrawHorizontalLine(Graphics g, Rectangle bounds, double price, Color color, string text, double min, double max, bool emphasized = false)
	{
		if (price < min || price > max)
		{
			return;
		}
		int y = (int)Math.Round(PriceToY(price));
		using (Pen pen = new Pen(color, emphasized ? 2f : 1f) { DashStyle = emphasized ? DashStyle.Dot : DashStyle.Dash })
		{
			g.DrawLine(pen, 0, y, bounds.Right, y);
		}
		TextRenderer.DrawText(g, text, Font, new Point(4, y - 13), color);
		DrawLabel(g, new Point(bounds.Right + 1, y), Instrument.FormatPrice(price), Color.White, color, true);
	}

	private void DrawPriceLine(Graphics g, Rectangle bounds, float y, Color color, string text, Color textColor)
	{
		if (y < bounds.Top || y > bounds.Bottom)
		{
			return;
		}
		int lineY = (int)Math.Round(y);
		using (Pen pen = new Pen(color))
		{
			g.DrawLine(pen, 0, lineY, bounds.Right, lineY);
		}
		DrawLabel(g, new Point(bounds.Right + 1, lineY), text, textColor, color, true);
	}

	/// <summary>
	/// An axis label runs from the anchor to the control's right edge, centred on the anchor row.
	/// Its height is made odd so the row is exactly central: 14 becomes 15, spanning y-7 to y+7.
	/// Otherwise the box is centred horizontally below the anchor, 16 px tall.
	/// </summary>
	private void DrawLabel(Graphics g, Point anchor, string text, Color foreColor, Color backColor, bool onAxis)
	{
		Size size = TextRenderer.MeasureText(g, text, Font);
		if (onAxis && size.Height % 2 == 0)
		{
			size.Height += 1;
		}
		Rectangle box = onAxis ? new Rectangle(anchor.X, anchor.Y - size.Height / 2, Width - anchor.X, size.Height) : new Rectangle(anchor.X - size.Width / 2, anchor.Y, size.Width + 4, 16);
		using (SolidBrush brush = new SolidBrush(backColor))
		{
			g.FillRectangle(brush, box);
		}
		using (Pen pen = new Pen(foreColor))
		{
			g.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
		}
		TextRenderer.DrawText(g, text, Font, box, foreColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
	}

	/// <summary>
	/// Under a day, any date change is a boundary. Below a week, a new week starts when the
	/// Monday-based weekday goes backwards (Friday 4 to Monday 0) or the two times are 7 or more
	/// days apart. Otherwise only the month number is compared.
	/// </summary>
	private bool IsDifferentPeriod(long previous, long current)
	{
		DateTime first = TimeFrames.FromUnixMs(previous).ToLocalTime();
		DateTime second = TimeFrames.FromUnixMs(current).ToLocalTime();
		int minutes = TimeFrames.PeriodToMinutes(Settings.Tf);
		if (minutes < 1440)
		{
			return first.Date != second.Date;
		}
		if (minutes < 10080)
		{
			if (((int)first.DayOfWeek + 6) % 7 <= ((int)second.DayOfWeek + 6) % 7)
			{
				return (second - first).TotalDays >= 7d;
			}
			return true;
		}
		return first.Month != second.Month;
	}

	/// <summary>
	/// Daily and longer periods always show the year. Intraday labels add the time and show the
	/// year only when withYear is set.
	/// </summary>
	private string FormatDateLabel(long time, bool withYear)
	{
		DateTime local = TimeFrames.FromUnixMs(time).ToLocalTime();
		int minutes = TimeFrames.PeriodToMinutes(Settings.Tf);
		string day = local.Day + StringTable.GetString323() + MonthNames[local.Month - 1];
		if (minutes >= 1440)
		{
			return day + StringTable.GetString323() + local.Year;
		}
		return (withYear ? day + StringTable.GetString323() + local.Year + StringTable.GetString323() : day + StringTable.GetString323()) + local.ToString(StringTable.uu());
	}

	private void CollectTimeLabels(Rectangle bounds, int first, int last, List<int> ticks, List<KeyValuePair<int, string>> labels)
	{
		List<Candle> bars = Series.Bars;
		int reserved = MeasureTextWidth(StringTable.Xc()) + 10;
		// Step is in bars. For example, a reserved width of 90 px and a step width of 8 give
		// 90/8+1 = 12 bars.
		int step = Math.Max(1, reserved / GetStepWidth() + 1);
		if (first <= last)
		{
			// The first visible bar gets a full label at x=2. Later labels are kept only if their
			// left edge clears that reserved width, though their ticks are always added.
			labels.Add(new KeyValuePair<int, string>(2, FormatDateLabel(bars[first].Ts, true)));
		}
		for (int index = last; index > first + step / 2; index -= step)
		{
			int x = BarX(bounds, index);
			ticks.Add(x);
			string text = FormatDateLabel(bars[index].Ts, false);
			int textWidth = MeasureTextWidth(text);
			if (x - textWidth / 2 > reserved)
			{
				labels.Add(new KeyValuePair<int, string>(x - textWidth / 2, text));
			}
		}
	}

	private int MeasureTextWidth(string text)
	{
		// The key combines font size and text. The cache is emptied whole once it passes 4000
		// entries, to keep it bounded.
		string key = Font.Size + StringTable.fs() + text;
		int width;
		if (!NameIndex.TryGetValue(key, out width))
		{
			if (NameIndex.Count > 4000)
			{
				NameIndex.Clear();
			}
			width = TextRenderer.MeasureText(text, Font).Width;
			NameIndex[key] = width;
		}
		return width;
	}

	private void DrawGrid(Graphics g, Rectangle bounds, int axisY, Color gridColor, Color axisColor, List<float> priceTicks, List<KeyValuePair<float, string>> priceLabels, List<int> timeTicks, List<KeyValuePair<int, string>> timeLabels)
	{
		// Lines are drawn by raw GDI on the HDC. Each pen selected into it is restored afterwards.
		// ReleaseHdc must run in finally, because the Graphics cannot be used while the HDC is
		// held.
		IntPtr hdc = g.GetHdc();
		try
		{
			// Background mode 1 is Win32 TRANSPARENT, so text does not paint a box behind itself.
			GdiNative.SetBkMode(hdc, 1);
			if (Settings.Izgara)
			{
				IntPtr oldPen = GdiNative.SelectObject(hdc, GdiNative.GetPen(gridColor, true));
				foreach (float y in priceTicks)
				{
					GdiNative.MoveToEx(hdc, 0, (int)y, IntPtr.Zero);
					GdiNative.LineTo(hdc, bounds.Right - 1, (int)y);
				}
				foreach (int x in timeTicks)
				{
					GdiNative.MoveToEx(hdc, x, 0, IntPtr.Zero);
					GdiNative.LineTo(hdc, x, bounds.Bottom - 1);
					// Vertical grid lines are repeated inside each indicator panel rectangle.
					foreach (KeyValuePair<Rectangle, GostergeAyar> panel in indicatorPanels)
					{
						GdiNative.MoveToEx(hdc, x, panel.Key.Top, IntPtr.Zero);
						GdiNative.LineTo(hdc, x, panel.Key.Bottom);
					}
				}
				GdiNative.SelectObject(hdc, oldPen);
			}
			// Tick marks stick out 4 px to the right of the price axis and 4 px below axisY.
			IntPtr previousPen = GdiNative.SelectObject(hdc, GdiNative.GetPen(axisColor, false));
			foreach (float y in priceTicks)
			{
				GdiNative.MoveToEx(hdc, bounds.Right, (int)y, IntPtr.Zero);
				GdiNative.LineTo(hdc, bounds.Right + 4, (int)y);
			}
			foreach (int x in timeTicks)
			{
				GdiNative.MoveToEx(hdc, x, axisY, IntPtr.Zero);
				GdiNative.LineTo(hdc, x, axisY + 4);
			}
			GdiNative.SelectObject(hdc, previousPen);
			int lineHeight = Font.Height;
			foreach (KeyValuePair<float, string> label in priceLabels)
			{
				// Price labels start 6 px above their tick so the text sits roughly centred on it.
				NativeMethods.DrawTextAlignedEllipsis(hdc, label.Value, Font, axisColor, bounds.Right + 5, (int)label.Key - 6, bounds.Right + 300, (int)label.Key - 6 + lineHeight, HorizontalAlignment.Left, false);
			}
			foreach (KeyValuePair<int, string> label in timeLabels)
			{
				NativeMethods.DrawTextAlignedEllipsis(hdc, label.Value, Font, axisColor, label.Key, axisY + 3, label.Key + 300, axisY + 3 + lineHeight, HorizontalAlignment.Left, false);
			}
		}
		finally
		{
			g.ReleaseHdc(hdc);
		}
	}

	/// <summary>
	/// Rounds to 1, 2, 5 or 10 times a power of ten. For example, 0.037 has magnitude 0.01 and
	/// fraction 3.7, giving 0.05. Zero, negative values and NaN give 1.
	/// </summary>
	private static double NiceStep(double value)
	{
		if (value <= 0d || double.IsNaN(value))
		{
			return 1d;
		}
		double magnitude = Math.Pow(10d, Math.Floor(Math.Log10(value)));
		double fraction = value / magnitude;
		return (fraction < 1.5 ? 1 : fraction < 3d ? 2 : fraction < 7d ? 5 : 10) * magnitude;
	}

	/// <summary>
	/// Builds one label-and-value row per named line of each indicator at the given bar. Lines
	/// beyond info.LineNames are skipped.
	/// </summary>
	public List<string[]> GetIndicatorValues(int index)
	{
		List<string[]> rows = new List<string[]>();
		if (Series == null)
		{
			return rows;
		}
		foreach (GostergeAyar indicator in Settings.Gostergeler)
		{
			var info = IndicatorCatalog.GetInfo(indicator);
			List<double[]> lines = GetIndicatorLines(indicator);
			for (int line = 0; line < lines.Count && line < info.LineNames.Length; line++)
			{
				int position = indicator.Tur == StringTable.tY() && (line == 2 || line == 3) ? index - indicator.Periyot2 : index;
				double value = position >= 0 && position < lines[line].Length ? lines[line][position] : double.NaN;
				// Main-pane values use the instrument's price format; separate-pane values use the
				// Wy format in the invariant culture.
				rows.Add(new string[]
				{
					IndicatorCatalog.BuildLabel(indicator) + StringTable.GetString323() + info.LineNames[line],
					double.IsNaN(value) ? StringTable.GetString18() : Instrument != null && !info.SeparatePane ? Instrument.FormatPrice(value) : value.ToString(StringTable.Wy(), CultureInfo.InvariantCulture)
				});
			}
		}
		return rows;
	}
}

/*
 * Draws indicator sub-windows below the main plot, lets the user resize them with a splitter, and
 * hosts embedded child chart panels, with helpers for markers, object visibility, fonts, aligned
 * text and pixel-buffer images. ComputePanelHeights turns the weights in Settings into pixel
 * heights; a splitter drag snapshots the current heights into breakpoints and writes the adjusted
 * sizes back as those weights. DrawIndicator computes a value range per indicator, stores it in
 * indicatorRanges and maps values to y through it. SyncPanels reconciles childGraphs with
 * extraData, and applies setting points that AddPoint queued in pendingPoints for a panel's key.
 * RenderImage converts sources into bitmaps once and keeps them in bitmapCache under the sources
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
	public partial class ChartPanel : Control
	{
		private static void DrawMarker(Graphics g, Color color, float x, float y, int code, int width)
		{
			// Every shape scales with width; the default case draws a small dot so unknown codes
			// still show something.
			float size = 4 + width;
			using (SolidBrush brush = new SolidBrush(color))
			{
				switch (code)
				{
				// Two crossing diagonals.
				case 120:
				case 251:
					using (Pen pen = new Pen(color, (float)Math.Max(1, width)))
					{
						g.DrawLine(pen, x - size / 1.5f, y - size / 1.5f, x + size / 1.5f, y + size / 1.5f);
						g.DrawLine(pen, x - size / 1.5f, y + size / 1.5f, x + size / 1.5f, y - size / 1.5f);
					}
					break;
				case 108:
					g.FillEllipse(brush, x - size / 1.4f, y - size / 1.4f, size * 1.43f, size * 1.43f);
					break;
				case 110:
				case 167:
				{
					float half = ((code == 110) ? (size / 1.4f) : (1.5f + (float)width));
					g.FillRectangle(brush, x - half, y - half, 2f * half, 2f * half);
					break;
				}
				case 117:
				{
					float radius = size / 1.3f;
					g.FillPolygon(brush, new PointF[4]
					{
						new PointF(x, y - radius),
						new PointF(x + radius, y),
						new PointF(x, y + radius),
						new PointF(x - radius, y)
					});
					break;
				}
				case 159:
				{
					float radius = 2.5f + (float)width;
					g.FillEllipse(brush, x - radius, y - radius, radius * 2f, radius * 2f);
					break;
				}
				// Filled arrow whose tip sits on (x, y) and whose body extends downward, so it
				// points up at the anchor; the next group mirrors it above the point.
				case 217:
				case 221:
				case 225:
				case 233:
				case 236:
				case 241:
				case 246:
					g.FillPolygon(brush, new PointF[7]
					{
						new PointF(x, y),
						new PointF(x + size, y + size),
						new PointF(x + size / 2.5f, y + size),
						new PointF(x + size / 2.5f, y + size * 2f),
						new PointF(x - size / 2.5f, y + size * 2f),
						new PointF(x - size / 2.5f, y + size),
						new PointF(x - size, y + size)
					});
					break;
				case 218:
				case 222:
				case 226:
				case 234:
				case 238:
				case 242:
				case 248:
					g.FillPolygon(brush, new PointF[7]
					{
						new PointF(x, y),
						new PointF(x + size, y - size),
						new PointF(x + size / 2.5f, y - size),
						new PointF(x + size / 2.5f, y - size * 2f),
						new PointF(x - size / 2.5f, y - size * 2f),
						new PointF(x - size / 2.5f, y - size),
						new PointF(x - size, y - size)
					});
					break;
				// Three-point polyline that dips below the point and rises to the upper right,
				// with a pen one pixel wider than the cross.
				case 252:
					using (Pen pen = new Pen(color, (float)(Math.Max(1, width) + 1)))
					{
						g.DrawLines(pen, new PointF[3]
						{
							new PointF(x - size / 1.5f, y),
							new PointF(x - size / 5f, y + size / 1.5f),
							new PointF(x + size / 1.5f, y - size / 1.5f)
						});
					}
					break;
				default:
				{
					float radius = 1.5f + (float)width;
					g.FillEllipse(brush, x - radius, y - radius, radius * 2f, radius * 2f);
					break;
				}
				}
			}
		}

		/// <summary>
		/// On a result error, draws the label and the error text instead of any series. Otherwise
		/// it derives the y range, draws axis and level labels, then series and sub-window objects
		/// clipped to bounds, then the header.
		/// </summary>
		private void DrawIndicator(Graphics g, Rectangle bounds, GostergeAyar indicator, int firstIndex, int lastIndex, int hoverIndex)
		{
			OzelSonuc result = GetIndicatorResult(indicator);
			Color foreColor = ToColor(Settings.Renk.OnPlan);
			if (result.Hata != null)
			{
				TextRenderer.DrawText(g, IndicatorCatalog.BuildLabel(indicator), Font, new Point(4, bounds.Top + 2), foreColor);
				TextRenderer.DrawText(g, result.Hata, Font, new Rectangle(4, bounds.Top + 16, Math.Max(10, bounds.Width - 8), Math.Max(12, bounds.Height - 18)), Color.FromArgb(220, 40, 40), TextFormatFlags.WordBreak);
				return;
			}
			double min = double.MaxValue;
			double max = double.MinValue;
			bool includesZero = false;
			foreach (OzelCizim drawing in result.Cizimler)
			{
				if (drawing.Tur == 0)
				{
					continue;
				}
				// Drawing types 3 and 12 force zero into the range even if every value is on one
				// side of it.
				if (drawing.Tur == 3 || drawing.Tur == 12)
				{
					includesZero = true;
				}
				foreach (double[] values in drawing.V)
				{
					// Kaydirma shifts the visible window into the array. With firstIndex 10,
					// lastIndex 50 and shift 5, indices 5..45 are scanned, clamped to the array.
					for (int i = Math.Max(0, firstIndex - drawing.Kaydirma); i <= Math.Min(values.Length - 1, lastIndex - drawing.Kaydirma); i++)
					{
						double value = values[i];
						if (!double.IsNaN(value))
						{
							if (value < min)
							{
								min = value;
							}
							if (value > max)
							{
								max = value;
							}
						}
					}
				}
			}
			if (includesZero && min != double.MaxValue)
			{
				min = Math.Min(min, 0.0);
				max = Math.Max(max, 0.0);
			}
			// No finite value was found, so a 0..1 range keeps toY defined.
			if (min == double.MaxValue)
			{
				min = 0.0;
				max = 1.0;
			}
			// A range supplied by the result replaces the computed one and skips the 8% padding.
			bool fixedRange = result.Min.HasValue || result.Max.HasValue;
			if (result.Min.HasValue)
			{
				min = result.Min.Value;
			}
			if (result.Max.HasValue)
			{
				max = result.Max.Value;
			}
			// A flat range is widened by 1e-6 each way so toY never divides by zero.
			if (max - min < 1E-12)
			{
				max += 1E-06;
				min -= 1E-06;
			}
			// With min 20 and max 80 the margin is 4.8, giving 15.2..84.8.
			if (!fixedRange)
			{
				double margin = (max - min) * 0.08;
				max += margin;
				min -= margin;
			}
			indicatorRanges[indicator] = new double[2]
			{
				min,
				max
			};
			// Maps max to bounds.Top and min to bounds.Bottom; with range 0..100 and height 200,
			// the value 25 lands 150 pixels above the bottom.
			Func<double, float> toY = delegate(double v)
			{
				double ratio = (max - v) / (max - min);
				return (float)((double)bounds.Top + ratio * (double)bounds.Height);
			};
			// A negative Basamak falls back to the instrument's decimals, or 4 without an
			// instrument.
			int decimals = ((result.Basamak >= 0) ? result.Basamak : ((Instrument != null) ? Instrument.Decimals : 4));
			Func<double, string> format = (double v) => v.ToString("F" + decimals, CultureInfo.InvariantCulture);
			TextRenderer.DrawText(g, format(max), Font, new Point(bounds.Right + 5, bounds.Top), foreColor);
			TextRenderer.DrawText(g, format(min), Font, new Point(bounds.Right + 5, bounds.Bottom - 12), foreColor);
			// Levels set on the indicator take precedence over levels from the result.
			double[] levels = indicator.Seviyeler ?? result.Seviyeler;
			using (Pen pen = new Pen(result.SeviyeRenk ?? ToColor(Settings.Renk.Izgara), (float)Math.Max(1, result.SeviyeKalinlik))
			{
				DashStyle = ToDashStyle(result.SeviyeStil)
			})
			{
				if (levels != null)
				{
					for (int k = 0; k < levels.Length; k++)
					{
						double level = levels[k];
						// Only levels strictly inside the range are drawn.
						if (!(level <= min) && !(level >= max))
						{
							float y = toY(level);
							g.DrawLine(pen, 0f, y, bounds.Right, y);
							// Result level texts are used only when the indicator does not
							// override the levels and the text at that index is non-empty.
							string label = ((indicator.Seviyeler == null && k < result.SeviyeMetin.Length && result.SeviyeMetin[k].Length > 0) ? result.SeviyeMetin[k] : format(level));
							TextRenderer.DrawText(g, label, Font, new Point(bounds.Right + 5, (int)y - 6), foreColor);
						}
					}
				}
			}
			// The caller's clip is saved so drawing outside bounds is blocked only for the series
			// and objects.
			Region clip = g.Clip;
			g.SetClip(bounds);
			DrawSeries(g, bounds, indicator, result, firstIndex, lastIndex, toY, true);
			if (result.Nesneler != null)
			{
				List<PNesne> list = new List<PNesne>();
				PNesne[] objects = result.Nesneler;
				foreach (PNesne item in objects)
				{
					if (item.Pencere > 0)
					{
						list.Add(item);
					}
				}
				// The sub-window objects go to DrawObjects twice, the calls differing only in the
				// fourth argument.
				DrawObjects(g, bounds, list, toY, true, true);
				DrawObjects(g, bounds, list, toY, false, true);
			}
			g.Clip = clip;
			string header = IndicatorCatalog.BuildLabel(indicator);
			// Each Duz series with a valid value at the hovered bar appends that value to the
			// header.
			foreach (double[] values in result.Duz)
			{
				if (hoverIndex >= 0 && hoverIndex < values.Length && !double.IsNaN(values[hoverIndex]))
				{
					header = header + " " + format(values[hoverIndex]);
				}
			}
			TextRenderer.DrawText(g, header, Font, new Point(4, bounds.Top + 2), foreColor);
		}

		/// <summary>
		/// Slot 0 is the main plot and slot i the i-th indicator. Weights are used only when the
		/// main weight and every indicator weight are positive. For example, a height of 600 with
		/// weights 3, 1 and 1 gives 120 per indicator and 360 for the main plot.
		/// </summary>
		private int[] ComputePanelHeights(int totalHeight, List<GostergeAyar> indicators)
		{
			int count = indicators.Count;
			int[] heights = new int[count + 1];
			if (count > 0 && Settings.AnaAgirlik > 0.0 && indicators.All((GostergeAyar indicator) => indicator.PencereAgirlik > 0.0))
			{
				double totalWeight = Settings.AnaAgirlik + indicators.Sum((GostergeAyar indicator) => indicator.PencereAgirlik);
				int used = 0;
				for (int i = 1; i <= count; i++)
				{
					heights[i] = Math.Max(24, (int)Math.Round((double)totalHeight * indicators[i - 1].PencereAgirlik / totalWeight));
					used += heights[i];
				}
				// The main plot takes the remainder, so rounding errors land there.
				heights[0] = totalHeight - used;
				// If the main plot falls under 40, the shortfall is taken from the bottom panels
				// upward, never shrinking any of them below 24.
				if (heights[0] < 40)
				{
					int missing = 40 - heights[0];
					heights[0] = 40;
					for (int i = count; i >= 1 && missing > 0; i--)
					{
						int taken = Math.Min(missing, heights[i] - 24);
						heights[i] -= taken;
						missing -= taken;
					}
				}
				return heights;
			}
			// The fallback uses equal heights. With 600 and two panels, min(150, 260) gives 150
			// each and 450 for the main plot.
			int panelHeight = ((count == 0) ? 0 : Math.Max(50, Math.Min(totalHeight / 4, (totalHeight - 80) / count)));
			heights[0] = Math.Max(40, totalHeight - panelHeight * count);
			for (int k = 1; k <= count; k++)
			{
				heights[k] = panelHeight;
			}
			return heights;
		}

		private int HitTestSplitter(Point location)
		{
			if (location.X < 0 || location.X > Width)
			{
				return -1;
			}
			for (int i = 0; i < indicatorPanels.Count; i++)
			{
				// Splitter i lies one pixel above panel i, with a 3-pixel grab tolerance; the
				// first match wins.
				if (Math.Abs(location.Y - (indicatorPanels[i].Key.Top - 1)) <= 3)
				{
					return i;
				}
			}
			return -1;
		}

		private bool TryBeginSplitterDrag(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || indicatorPanels.Count == 0)
			{
				return false;
			}
			int splitter = HitTestSplitter(e.Location);
			if (splitter < 0)
			{
				return false;
			}
			activeSplitter = splitter;
			dragStartY = e.Y;
			// Snapshot of pixel sizes at press time: slot 0 is the plot height and each panel adds
			// 2. Every move is computed from this snapshot, not cumulatively.
			breakpoints = new int[indicatorPanels.Count + 1];
			breakpoints[0] = plotBounds.Height;
			for (int i = 0; i < indicatorPanels.Count; i++)
			{
				breakpoints[i + 1] = indicatorPanels[i].Key.Height + 2;
			}
			// Capture keeps move and up events arriving while the pointer leaves the control.
			base.Capture = true;
			base.Cursor = Cursors.HSplit;
			return true;
		}

		private bool UpdateSplitterDrag(MouseEventArgs e)
		{
			if (activeSplitter >= 0)
			{
				int splitter = activeSplitter;
				// The border between slot s and s+1 moves by delta, and their sum stays fixed.
				int delta = e.Y - dragStartY;
				int minimum = ((splitter == 0) ? 40 : 24);
				int upper = breakpoints[splitter] + delta;
				int lower = breakpoints[splitter + 1] - delta;
				int total = breakpoints[splitter] + breakpoints[splitter + 1];
				if (upper < minimum)
				{
					upper = minimum;
					lower = total - upper;
				}
				// The lower limit is applied last, so it wins when both limits conflict. With
				// sizes 300 and 100 and a delta of -280, the upper slot is raised to 40 and the
				// lower becomes 360.
				if (lower < 24)
				{
					lower = 24;
					upper = total - lower;
				}
				int[] sizes = (int[])breakpoints.Clone();
				sizes[splitter] = upper;
				sizes[splitter + 1] = lower;
				// The pixel sizes are stored as weights, which ComputePanelHeights normalises by
				// their sum. They are written only when the enabled indicators match the panels
				// one to one.
				List<GostergeAyar> list = Settings.Gostergeler.FindAll(IsIndicatorEnabled);
				if (list.Count == indicatorPanels.Count)
				{
					Settings.AnaAgirlik = sizes[0];
					for (int i = 0; i < list.Count; i++)
					{
						list[i].PencereAgirlik = sizes[i + 1];
					}
				}
				Invalidate();
				return true;
			}
			// Without a drag, hovering a splitter with no button pressed and no pending label
			// shows the split cursor.
			if (e.Button == MouseButtons.None && indicatorPanels.Count > 0 && PendingLabel == null && HitTestSplitter(e.Location) >= 0)
			{
				base.Cursor = Cursors.HSplit;
				return true;
			}
			// Restores the cursor only if it was the split cursor, so other cursors are left
			// alone.
			if (base.Cursor == Cursors.HSplit && activeSplitter < 0)
			{
				base.Cursor = Cursors.Default;
			}
			return false;
		}

		private bool EndSplitterDrag()
		{
			if (activeSplitter < 0)
			{
				return false;
			}
			activeSplitter = -1;
			base.Capture = false;
			base.Cursor = Cursors.Default;
			Invalidate();
			// Listeners are notified once on release, not on every move.
			RaiseRefreshed();
			return true;
		}

		/// <summary>
		/// Returns the splitter's y for a panel, or -1 when the index is beyond the panel count.
		/// </summary>
		public int GetPanelTop(int index)
		{
			if (index >= indicatorPanels.Count)
			{
				return -1;
			}
			return indicatorPanels[index].Key.Top - 1;
		}

		public int GetPanelHeight(int index)
		{
			if (index >= indicatorPanels.Count)
			{
				return -1;
			}
			return indicatorPanels[index].Key.Height;
		}

		/// <summary>
		/// Feeds a synthetic left press, move and release through the control's mouse handlers,
		/// starting at x 50 on the splitter and moving by offset pixels.
		/// </summary>
		public void SimulateSplitterDrag(int index, int offset)
		{
			int top = GetPanelTop(index);
			if (top >= 0)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 50, top, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 50, top + offset, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 50, top + offset, 0));
			}
		}

		/// <summary>
		/// Queues points per key until SyncPanels applies them; more than 200 pending points for
		/// one key are dropped.
		/// </summary>
		internal void AddPoint(long key, double[] point)
		{
			List<double[]> points;
			if (!pendingPoints.TryGetValue(key, out points))
			{
				pendingPoints[key] = points = new List<double[]>();
			}
			if (points.Count < 200)
			{
				points.Add(point);
			}
		}

		internal ChartPanel FindPanelByKey(long key)
		{
			foreach (KeyValuePair<string, object[]> item in extraData)
			{
				ChartPanel panel;
				// Index 6 of an extraData entry holds the panel key, and only entries that have it
				// are considered.
				if (item.Value.Length > 6 && (long)item.Value[6] == key && childGraphs.TryGetValue(item.Key, out panel))
				{
					return panel;
				}
			}
			return null;
		}

		public int PanelCount
		{
			get
			{
				return childGraphs.Count;
			}
		}

		public ChartPanel GetPanel(string key)
		{
			ChartPanel panel;
			if (!childGraphs.TryGetValue(key, out panel))
			{
				return null;
			}
			return panel;
		}

		private void SyncPanels()
		{
			// Iterates over a copy because entries are removed inside the loop.
			foreach (KeyValuePair<string, ChartPanel> item in childGraphs.ToList())
			{
				object[] data;
				// A child whose entry is gone, or whose Tag no longer matches fields 1 and 2, is
				// removed and disposed; a changed pair therefore causes recreation below.
				if (!extraData.TryGetValue(item.Key, out data) || (string)item.Value.Tag != (string)data[1] + "|" + (string)data[2])
				{
					base.Controls.Remove(item.Value);
					item.Value.Dispose();
					childGraphs.Remove(item.Key);
				}
			}
			if (GraphFactory == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object[]> item in extraData)
			{
				// Entry layout used here: 0 is bounds, 1 and 2 are the factory arguments, 3 is the
				// scale, 4 and 5 are axis-hiding flags, and 6 is the optional key.
				object[] data = item.Value;
				ChartPanel panel;
				if (!childGraphs.TryGetValue(item.Key, out panel))
				{
					panel = GraphFactory((string)data[1], (string)data[2]);
					if (panel == null)
					{
						continue;
					}
					panel.Tag = (string)data[1] + "|" + (string)data[2];
					base.Controls.Add(panel);
					childGraphs[item.Key] = panel;
				}
				Rectangle rectangle = (Rectangle)data[0];
				if (panel.Bounds != rectangle)
				{
					panel.Bounds = rectangle;
				}
				// The scale is clamped to 0..MaxScale, and the panel is invalidated only when it
				// changes.
				int scale = Math.Max(0, Math.Min(MaxScale, (int)data[3]));
				if (panel.Settings.Olcek != scale)
				{
					panel.Settings.Olcek = scale;
					panel.Invalidate();
				}
				bool showXAxis = !(bool)data[4];
				bool showYAxis = !(bool)data[5];
				if (panel.HasXAxis != showXAxis || panel.HasYAxis != showYAxis)
				{
					panel.HasXAxis = showXAxis;
					panel.HasYAxis = showYAxis;
					panel.Invalidate();
				}
				List<double[]> points;
				if (data.Length > 6 && pendingPoints.TryGetValue((long)data[6], out points))
				{
					// Each queued point applies element 2 to the setting numbered by element 0;
					// element 1 is not read here.
					foreach (double[] point in points)
					{
						panel.ApplySetting((int)point[0], point[2]);
					}
					pendingPoints.Remove((long)data[6]);
					panel.Invalidate();
				}
				if (!panel.Visible)
				{
					panel.Visible = true;
				}
				// Keeps children above the parent's own drawing and any earlier siblings.
				panel.BringToFront();
			}
		}

		private static string TimeframeName(int code, int platformVersion)
		{
			if (code == 0)
			{
				return null;
			}
			// Looks in the given platform version's code table first, then in the other one. Both
			// tables index the same TfAdlari names, so their positions must line up.
			int index = Array.IndexOf((platformVersion == 4) ? MqlBase.timeframeCodes4 : MqlBase.timeframeCodes5, code);
			if (index < 0)
			{
				index = Array.IndexOf((platformVersion == 4) ? MqlBase.timeframeCodes5 : MqlBase.timeframeCodes4, code);
			}
			if (index >= 0)
			{
				return MqlBase.TfAdlari[index];
			}
			return null;
		}

		/// <summary>
		/// Gathers the chart's own objects and snapshot, plus objects from cached custom indicator
		/// results, skipping results that are missing, failed or empty.
		/// </summary>
		private List<PNesne> CollectObjects()
		{
			List<PNesne> list = new List<PNesne>();
			PNesne[] objects = Objects;
			if (objects != null)
			{
				list.AddRange(objects);
			}
			objects = ObjectsSnapshot;
			if (objects != null)
			{
				list.AddRange(objects);
			}
			foreach (GostergeAyar item in GetVisibleIndicators())
			{
				if (!IndicatorCatalog.IsCustom(item))
				{
					continue;
				}
				OzelSonuc result = ResultCache.GetCachedResult(item);
				if (result == null || result.Hata != null || result.Nesneler == null)
				{
					continue;
				}
				PNesne[] resultObjects = result.Nesneler;
				foreach (PNesne resultObject in resultObjects)
				{
					// A result object is kept if it belongs to window 0, or if the result is not a
					// sub-window result.
					if (resultObject.Pencere == 0 || !result.AltPencere)
					{
						list.Add(resultObject);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Only the listed codes return true; every other value returns false.
		/// </summary>
		private static bool IsSupportedCode(int code)
		{
			return code == 0 || code == 1 || code == 2 || code == 3 || code == 16 || code == 21 || code == 22 || code == 23 || code == 24 || code == 25 || code == 26 || code == 27 || code == 28 || code == 29 || code == 30 || code == 31 || code == 32 || code == 33 || code == 34 || code == 35 || code == 36 || code == 37 || code == 38 || code == 43;
		}

		private bool IsObjectVisible(PNesne item)
		{
			long mask;
			// Objects without this mask property are always visible.
			if (!item.I.TryGetValue(PNesne.Anahtar(15, 0), out mask))
			{
				return true;
			}
			// For Dil 4, 0 means all timeframes and -1 means none. Otherwise, a bit set at the
			// position of the chart timeframe in ChartPeriodCodes enables it; an entry at index 3
			// tests bit 8.
			if (item.Dil == 4)
			{
				if (mask == 0L)
				{
					return true;
				}
				if (mask == -1L)
				{
					return false;
				}
				int chartIndex = Array.IndexOf(TimeFrames.ChartPeriodCodes, Settings.Tf);
				return chartIndex < 0 || (mask & (1L << chartIndex)) != 0;
			}
			// For other values of Dil, a zero mask hides the object, and bits are indexed by
			// AllPeriodCodes. A timeframe missing from the table always counts as visible.
			if (mask == 0L)
			{
				return false;
			}
			int periodIndex = Array.IndexOf(TimeFrames.AllPeriodCodes, Settings.Tf);
			return periodIndex < 0 || (mask & (1L << periodIndex)) != 0;
		}

		private static Color ReadColor(PNesne item, int key, int defaultValue)
		{
			return GostergeSabit.Argb((int)item.Int(key, defaultValue));
		}

		private Font ReadFont(PNesne item, int defaultSize)
		{
			// Property 1004 gives the family and property 100 gives the size, clamped to 4..72
			// points.
			string family = item.Str(1004, Font.FontFamily.Name);
			if (string.IsNullOrEmpty(family))
			{
				family = Font.FontFamily.Name;
			}
			int size = (int)Math.Max(4L, Math.Min(72L, item.Int(100, defaultSize)));
			string key = family + "|" + size;
			Font font;
			if (!fontCache.TryGetValue(key, out font))
			{
				try
				{
					font = new Font(family, size, GraphicsUnit.Point);
				}
				catch
				{
					// If the family cannot be constructed, the control's font family is used at
					// the same size.
					font = new Font(Font.FontFamily, size, GraphicsUnit.Point);
				}
				// The cache is emptied wholesale once it holds more than 64 entries.
				if (fontCache.Count > 64)
				{
					fontCache.Clear();
				}
				fontCache[key] = font;
			}
			return font;
		}

		private static void ReadFlags(PNesne item, out bool first, out bool second)
		{
			// The two low bits of property 101 decode differently by Dil. For Dil 4, 1, 2 and 3
			// give (true,false), (false,true) and (true,true); for other values they give
			// (false,true), (true,true) and (true,false).
			int flags = (int)(item.Int(101, 0) & 3);
			if (item.Dil == 4)
			{
				first = flags == 1 || flags == 3;
				second = flags >= 2;
			}
			else
			{
				first = flags == 2 || flags == 3;
				second = flags == 1 || flags == 2;
			}
		}

		/// <summary>
		/// Anchors 0-2 put the left edge at the point and 4-6 the right edge, otherwise the text is
		/// centred horizontally. Anchors 0, 6 and 7 put the top at the point and 2-4 the bottom,
		/// otherwise it is centred vertically. Anchor 4, for example, shifts the text left by its
		/// width and up by its height.
		/// </summary>
		private static PointF AlignText(int anchor, PointF point, SizeF size)
		{
			float x = ((anchor == 0 || anchor == 1 || anchor == 2) ? point.X : ((anchor == 4 || anchor == 5 || anchor == 6) ? (point.X - size.Width) : (point.X - size.Width / 2f)));
			float y = ((anchor == 0 || anchor == 6 || anchor == 7) ? point.Y : ((anchor == 2 || anchor == 3 || anchor == 4) ? (point.Y - size.Height) : (point.Y - size.Height / 2f)));
			return new PointF(x, y);
		}

		private void DrawAlignedText(Graphics g, string text, Font font, Color color, PointF point, int anchor, double angle)
		{
			if (string.IsNullOrEmpty(text) || color.A == 0)
			{
				return;
			}
			TextFormatFlags textFormatFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
			Size size = TextRenderer.MeasureText(g, text, font, Size.Empty, textFormatFlags);
			// Near-zero angles take the TextRenderer path at a rounded position.
			if (Math.Abs(angle) < 0.01)
			{
				PointF location = AlignText(anchor, point, size);
				TextRenderer.DrawText(g, text, font, Point.Round(location), color, textFormatFlags);
				return;
			}
			// For rotated text, the point becomes the origin and the rotation is negated, so a
			// positive angle turns counterclockwise on screen. The transform and rendering hint
			// are restored afterwards.
			Matrix transform = g.Transform;
			g.TranslateTransform(point.X, point.Y);
			g.RotateTransform((float)(0.0 - angle));
			PointF origin = AlignText(anchor, PointF.Empty, size);
			using (SolidBrush brush = new SolidBrush(color))
			{
				TextRenderingHint textRenderingHint = g.TextRenderingHint;
				g.TextRenderingHint = TextRenderingHint.AntiAlias;
				g.DrawString(text, font, brush, origin, StringFormat.GenericTypographic);
				g.TextRenderingHint = textRenderingHint;
			}
			g.Transform = transform;
		}

		/// <summary>
		/// Bitmaps are built once per name and kept in the cache, which owns them, so later calls
		/// return the same instance. Missing or zero-sized sources return null and are not cached.
		/// </summary>
		private Bitmap RenderImage(string name)
		{
			lock (sources)
			{
				Bitmap bitmap;
				if (bitmapCache.TryGetValue(name, out bitmap))
				{
					return bitmap;
				}
				PKaynak source;
				if (!sources.TryGetValue(name, out source) || source.W <= 0 || source.H <= 0)
				{
					return null;
				}
				bitmap = new Bitmap(source.W, source.H, PixelFormat.Format32bppArgb);
				BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, source.W, source.H), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				int[] pixels = source.Piksel;
				// Format 0 gets an opaque alpha by ORing in 0xFF000000, on a clone so the source
				// array is untouched.
				if (source.Bicim == 0)
				{
					pixels = (int[])pixels.Clone();
					for (int i = 0; i < pixels.Length; i++)
					{
						pixels[i] |= -16777216;
					}
				}
				// Rows are copied one at a time because Stride can differ from W times 4.
				for (int row = 0; row < source.H; row++)
				{
					Marshal.Copy(pixels, row * source.W, bitmapData.Scan0 + row * bitmapData.Stride, source.W);
				}
				bitmap.UnlockBits(bitmapData);
				if (source.Yazilar.Length > 0)
				{
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
						foreach (ImageText imageText in source.Yazilar)
						{
							Font font;
							try
							{
								font = new Font(imageText.Font, Math.Max(4, imageText.Boyut), (imageText.Kalin != 0) ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point);
							}
							catch
							{
								font = new Font(Font.FontFamily.Name, Math.Max(4, imageText.Boyut), GraphicsUnit.Point);
							}
							using (font)
							{
								// An alpha of zero in the text colour is treated as fully opaque.
								using (SolidBrush brush = new SolidBrush(Color.FromArgb(((imageText.Renk >> 24) & 0xFF) == 0 ? 255 : ((imageText.Renk >> 24) & 0xFF), (imageText.Renk >> 16) & 0xFF, (imageText.Renk >> 8) & 0xFF, imageText.Renk & 0xFF)))
								{
									SizeF textSize = graphics.MeasureString(imageText.Metin, font, PointF.Empty, StringFormat.GenericTypographic);
									// The low two bits of Hiza choose right (1) or centred (2)
									// alignment, bit 4 anchors the bottom, and bit 8 centres the
									// text vertically.
									float offsetX = (((imageText.Hiza & 3) == 1) ? (0f - textSize.Width) : (((imageText.Hiza & 3) == 2) ? ((0f - textSize.Width) / 2f) : 0f));
									float offsetY = (((imageText.Hiza & 4) != 0) ? (0f - textSize.Height) : (((imageText.Hiza & 8) != 0) ? ((0f - textSize.Height) / 2f) : 0f));
									Matrix transform = graphics.Transform;
									graphics.TranslateTransform((float)imageText.X, (float)imageText.Y);
									if (Math.Abs(imageText.Aci) > 0.01)
									{
										graphics.RotateTransform((float)(0.0 - imageText.Aci));
									}
									graphics.DrawString(imageText.Metin, font, brush, offsetX, offsetY, StringFormat.GenericTypographic);
									graphics.Transform = transform;
								}
							}
						}
					}
				}
				bitmapCache[name] = bitmap;
				return bitmap;
			}
		}
	}
}

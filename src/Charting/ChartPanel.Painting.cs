/*
 * Paints the chart and converts between bar indices, pixel x positions, timestamps and prices.
 * OnPaint first fixes plotBounds, RangeStart, RangeEnd and isLogScale for the frame, because
 * PriceToY and YToPrice read them. It takes the visible price range from bars, quotes and overlay
 * indicator values, then draws grid, volume, clouds, objects, candles, indicators, labels and
 * crosshair, in that order. The x helpers share hoverIndex, step width and scroll width, so BarX
 * and XToIndex stay exact inverses. Indicator lines and smoothed candles are cached under key
 * strings built from the bars and settings, and are recomputed only when that key changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
	public partial class ChartPanel : Control
	{
		/// <summary>
		/// The bar at hoverIndex sits half a step left of the scroll boundary, and each lower index
		/// moves one step further left. Example: Right 800, scroll 50, step 10, hoverIndex 100,
		/// index 98 gives 800-50-20-5-1 = 724.
		/// </summary>
		private int BarX(Rectangle bounds, int index)
		{
			return bounds.Right - this.GetScrollWidth(bounds) - (this.hoverIndex - index) * this.GetStepWidth() - this.GetStepWidth() / 2 - 1;
		}
		/// <summary>
		/// Uses the same formula as BarX but takes a fractional index, so times that fall between
		/// bars land between their x positions.
		/// </summary>
		private float FractionalBarX(Rectangle bounds, double index)
		{
			return (float)(bounds.Right - this.GetScrollWidth(bounds) - (this.hoverIndex - index) * (double)this.GetStepWidth() - (double)this.GetStepWidth() / 2.0 - 1.0);
		}
		/// <summary>
		/// Inverts BarX with the same integer half-step. Example: x 724 with the BarX numbers gives
		/// (800-50-5-1-724)/10 = 2, and 100-2 = 98.
		/// </summary>
		private double XToIndex(Rectangle bounds, int x)
		{
			return (double)this.hoverIndex - (double)(bounds.Right - this.GetScrollWidth(bounds) - this.GetStepWidth() / 2 - 1 - x) / (double)this.GetStepWidth();
		}
		private int XToBarIndex(Rectangle bounds, int x)
		{
			return (int)Math.Round(this.XToIndex(bounds, x));
		}
		/// <summary>
		/// Gives the nominal bar length, which is used only to extrapolate past either end of the
		/// series.
		/// </summary>
		private long BarDurationMs()
		{
			return (long)TimeFrames.PeriodToMinutes(this.Settings.Tf) * 60000L;
		}
		/// <summary>
		/// Maps a timestamp to a fractional bar index. An empty series gives 0. Times outside the
		/// series are extrapolated with the nominal bar length. Inner times are binary searched, so
		/// irregular gaps still span exactly one index.
		/// </summary>
		private double TimeToIndex(long time)
		{
			List<Candle> bars = this.Series.Bars;
			int count = bars.Count;
			if (count == 0)
			{
				return 0.0;
			}
			if (time >= bars[count - 1].Ts)
			{
				// Example: last bar at index 9 with Ts 600000 on a 1-minute frame, time 630000
				// gives 9 + 30000/60000 = 9.5.
				return (double)(count - 1) + (double)(time - bars[count - 1].Ts) / (double)this.BarDurationMs();
			}
			if (time <= bars[0].Ts)
			{
				return (double)(time - bars[0].Ts) / (double)this.BarDurationMs();
			}
			int low = 0;
			int high = count - 1;
			// The checks above ensure bars[low].Ts <= time < bars[high].Ts, and the loop keeps
			// this true until the two indices are adjacent.
			while (high - low > 1)
			{
				int mid = (low + high) / 2;
				if (bars[mid].Ts <= time)
				{
					low = mid;
				}
				else
				{
					high = mid;
				}
			}
			// Gives the fraction of the gap between the two bars. Max(1) avoids division by zero
			// for duplicate timestamps, and Min caps the fraction at 1.
			return (double)low + Math.Min(1.0, (double)(time - bars[low].Ts) / (double)Math.Max(1L, bars[high].Ts - bars[low].Ts));
		}
		/// <summary>
		/// Inverse of TimeToIndex: it extrapolates with the nominal duration outside the series and
		/// interpolates between neighbours inside it.
		/// </summary>
		private long IndexToTime(double index)
		{
			List<Candle> bars = this.Series.Bars;
			int count = bars.Count;
			if (count == 0)
			{
				return 0L;
			}
			if (index >= (double)(count - 1))
			{
				return bars[count - 1].Ts + (long)((index - (double)(count - 1)) * (double)this.BarDurationMs());
			}
			if (index <= 0.0)
			{
				return bars[0].Ts + (long)(index * (double)this.BarDurationMs());
			}
			int whole = (int)Math.Floor(index);
			// whole+1 is valid because index is below count-1 here. Example: bars at 60000 and
			// 120000, index whole+0.5 gives 90000.
			return bars[whole].Ts + (long)((index - (double)whole) * (double)(bars[whole + 1].Ts - bars[whole].Ts));
		}
		/// <summary>
		/// Leaves 4 pixels of padding at top and bottom, so RangeEnd maps to Top+4 and RangeStart
		/// to Bottom-4. Example: Top 0, Height 408, range 100..200, price 150 gives 4 + 0.5*400 =
		/// 204.
		/// </summary>
		private float PriceToY(double price)
		{
			if (this.isLogScale)
			{
				double logMax = Math.Log(this.RangeEnd);
				double logMin = Math.Log(this.RangeStart);
				// Prices are clamped to one thousandth of RangeStart, so zero or negative values
				// still give a finite logarithm.
				return (float)((double)this.plotBounds.Top + 4.0 + (logMax - Math.Log(Math.Max(price, this.RangeStart * 0.001))) / (logMax - logMin) * (double)(this.plotBounds.Height - 8));
			}
			return (float)((double)this.plotBounds.Top + 4.0 + (this.RangeEnd - price) / (this.RangeEnd - this.RangeStart) * (double)(this.plotBounds.Height - 8));
		}
		/// <summary>
		/// Exact inverse of PriceToY, with the same padding and log handling. The crosshair uses it
		/// to label the mouse price.
		/// </summary>
		private double YToPrice(double y)
		{
			if (this.isLogScale)
			{
				double logMax = Math.Log(this.RangeEnd);
				double logMin = Math.Log(this.RangeStart);
				return Math.Exp(logMax - (y - (double)this.plotBounds.Top - 4.0) / (double)(this.plotBounds.Height - 8) * (logMax - logMin));
			}
			return this.RangeEnd - (y - (double)this.plotBounds.Top - 4.0) / (double)(this.plotBounds.Height - 8) * (this.RangeEnd - this.RangeStart);
		}
		private PointF BarPoint(long time, double price)
		{
			return new PointF((float)this.FractionalBarX(this.plotBounds, this.TimeToIndex(time)), this.PriceToY(price));
		}
		/// <summary>
		/// Without a series or instrument, it falls back to a cached result, or to an empty one
		/// that carries only the label.
		/// </summary>
		private OzelSonuc GetIndicatorResult(GostergeAyar setting)
		{
			if (this.Series == null || this.Instrument == null)
			{
				OzelSonuc result;
				if ((result = ResultCache.GetCachedResult(setting)) == null)
				{
					result = new OzelSonuc
					{
						KisaAd = IndicatorCatalog.BuildLabel(setting)
					};
				}
				return result;
			}
			OzelSonuc ozelSonuc = ResultCache.RunIndicator(setting, this.Series.Bars, AccountMonitor.BuildSymbolInfo(this.Instrument, this.Settings.Tf), this.LiveFeed);
			// ProgramIslendi marks program output as delivered, so OnProgramOutput runs once per
			// result object and not on every paint.
			if (ozelSonuc != null && ozelSonuc.Program != null && !ozelSonuc.ProgramIslendi)
			{
				ozelSonuc.ProgramIslendi = true;
				this.OnProgramOutput(setting, ozelSonuc.Program);
			}
			return ozelSonuc;
		}
		private List<double[]> GetIndicatorLines(GostergeAyar setting)
		{
			// Custom indicators skip the local cache and return the Duz lines of their result.
			if (IndicatorCatalog.IsCustom(setting))
			{
				return this.GetIndicatorResult(setting).Duz;
			}
			List<Candle> bars = this.Series.Bars;
			int count = bars.Count;
			// The key holds bar count, last bar timestamp and close, first bar timestamp, and
			// every parameter. A new bar, a tick on the last close or prepended history each
			// change it.
			string text = string.Concat(new object[]
			{
				count,
				StringTable.fs(),
				(count > 0) ? string.Concat(new object[]
				{
					bars[count - 1].Ts,
					StringTable.fs(),
					bars[count - 1].C,
					StringTable.fs(),
					bars[0].Ts
				}) : StringTable.GetString18(),
				StringTable.fs(),
				setting.Tur,
				setting.Periyot,
				setting.Periyot2,
				setting.Periyot3,
				setting.Yontem,
				setting.Fiyat,
				setting.Sapma,
				setting.Adim,
				setting.Maks,
				setting.Kaydirma
			});
			KeyValuePair<string, List<double[]>> keyValuePair;
			// The cache is keyed by the setting object, and an entry is reused only while its
			// stored key string still matches.
			if (this.cache.TryGetValue(setting, out keyValuePair) && keyValuePair.Key == text)
			{
				return keyValuePair.Value;
			}
			List<double[]> list = IndicatorCatalog.Calculate(bars, setting);
			this.cache[setting] = new KeyValuePair<string, List<double[]>>(text, list);
			return list;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			this.UpdateButtonTexts();
			Graphics graphics = e.Graphics;
			GrafikRenk renk = this.Settings.Renk;
			// The theme is reapplied only when the background colour changes.
			if (renk.Zemin != this.backgroundArgb)
			{
				this.ApplyTheme();
			}
			graphics.Clear(this.ToColor(renk.Zemin));
			// LiveFeed's Kullanici is refreshed from the visible objects before any indicator runs
			// in this paint.
			if (this.Series != null && this.Series.Bars.Count > 0)
			{
				GrafikAnlik grafikAnlik = this.LiveFeed;
				if (grafikAnlik != null)
				{
					grafikAnlik.Kullanici = this.RebuildVisibleObjects();
				}
			}
			// Custom indicators run up front, so program output is delivered before layout and
			// drawing.
			if (this.Series != null && this.Series.Bars.Count > 0)
			{
				List<GostergeAyar> list = this.GetVisibleIndicators();
				for (int i = 0; i < list.Count; i++)
				{
					GostergeAyar indicator = list[i];
					if (IndicatorCatalog.IsCustom(indicator))
					{
						this.GetIndicatorResult(indicator);
					}
				}
			}
			// The returned rectangle becomes plotBounds, which PriceToY and BarPoint read for the
			// rest of the frame.
			Rectangle rectangle = this.LayoutLegend(graphics, this.indicatorPanels);
			this.plotBounds = rectangle;
			Color foreColor = this.ToColor(renk.OnPlan);
			// The lowest indicator pane, or else the plot, sets how far vertical lines and the
			// time axis extend.
			int bottom = (this.indicatorPanels.Count > 0) ? this.indicatorPanels[this.indicatorPanels.Count - 1].Key.Bottom : rectangle.Bottom;
			using (Pen borderPen = new Pen(foreColor))
			{
				graphics.DrawLine(borderPen, rectangle.Right, 0, rectangle.Right, bottom);
				graphics.DrawLine(borderPen, 0, bottom, rectangle.Right, bottom);
				foreach (KeyValuePair<Rectangle, GostergeAyar> pane in this.indicatorPanels)
				{
					graphics.DrawLine(borderPen, 0, pane.Key.Top - 1, base.Width, pane.Key.Top - 1);
				}
			}
			if (this.Series == null || this.Series.Bars.Count == 0)
			{
				TextRenderer.DrawText(graphics, (this.Series != null && this.Series.LastError != null) ? this.Series.LastError : Translations.Translate(StringTable.WY()), this.Font, rectangle, foreColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				this.DrawOverlay(graphics, rectangle, -1);
				return;
			}
			List<Candle> bars = this.Series.Bars;
			int first;
			int last;
			this.GetVisibleRange(rectangle, out first, out last);
			// When the view nears the oldest bar (index 5 or less), older history is requested
			// unless the series is exhausted or already loading.
			if (first <= 5 && !this.Series.IsExhausted && !this.Series.IsLoading)
			{
				this.Series.LoadMore();
			}
			double min = double.MaxValue;
			double max = double.MinValue;
			// Starting at 1 rather than 0 keeps the later volume scaling from dividing by zero.
			long maxVolume = 1L;
			for (int index = first; index <= last; index++)
			{
				if (bars[index].L < min)
				{
					min = bars[index].L;
				}
				if (bars[index].H > max)
				{
					max = bars[index].H;
				}
				if (bars[index].V > maxVolume)
				{
					maxVolume = bars[index].V;
				}
			}
			// Smoothed candles can reach past the raw highs and lows, so their entries 1 (high)
			// and 2 (low) widen the range too.
			if (this.Settings.Tur == StringTable.Fe())
			{
				double[][] smoothed = this.GetHeikinAshi();
				for (int index = first; index <= last; index++)
				{
					if (index >= smoothed.Length)
					{
						break;
					}
					if (smoothed[index][2] < min)
					{
						min = smoothed[index][2];
					}
					if (smoothed[index][1] > max)
					{
						max = smoothed[index][1];
					}
				}
			}
			// Quotes count toward the range only while the newest bar is visible, and the ask only
			// when the ask line is shown.
			if (this.Instrument != null && this.Instrument.Bid > 0.0 && last == bars.Count - 1)
			{
				min = Math.Min(min, this.Instrument.Bid);
				max = Math.Max(max, this.Settings.AskCizgi ? this.Instrument.Ask : this.Instrument.Bid);
			}
			List<GostergeAyar> list2 = this.GetVisibleIndicators();
			for (int l = 0; l < list2.Count; l++)
			{
				GostergeAyar gostergeAyar = list2[l];
				// Only main-pane overlays widen the range, and the type matching UB() is excluded.
				if (!IndicatorCatalog.GetInfo(gostergeAyar).SeparatePane && !(gostergeAyar.Tur == StringTable.UB()))
				{
					if (IndicatorCatalog.IsCustom(gostergeAyar))
					{
						OzelSonuc ozelSonuc = this.GetIndicatorResult(gostergeAyar);
						for (int m = 0; m < ozelSonuc.Cizimler.Count; m++)
						{
							OzelCizim ozelCizim = ozelSonuc.Cizimler[m];
							if (ozelCizim.Tur != OzelCizimTur.yok)
							{
								for (int n = 0; n < ozelCizim.V.Length; n++)
								{
									double[] values = ozelCizim.V[n];
									// Values drawn shifted by Kaydirma bars are scanned over the
									// same shifted window, clamped to the array bounds.
									for (int k = Math.Max(0, first - ozelCizim.Kaydirma); k <= Math.Min(values.Length - 1, last - ozelCizim.Kaydirma); k++)
									{
										double value = values[k];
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
						}
					}
					else
					{
						List<double[]> lines = this.GetIndicatorLines(gostergeAyar);
						int cloudShift = (gostergeAyar.Tur == StringTable.tY()) ? gostergeAyar.Periyot2 : 0;
						for (int line = 0; line < lines.Count; line++)
						{
							int shift = (gostergeAyar.Tur == StringTable.tY() && (line == 2 || line == 3)) ? cloudShift : 0;
							for (int k = Math.Max(0, first - shift); k <= Math.Min(lines[line].Length - 1, last - shift); k++)
							{
								double value = lines[line][k];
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
				}
			}
			// Example: Decimals 5 gives a tick of 0.00001, and with no instrument that value is
			// the default.
			double tick = (this.Instrument != null) ? Math.Pow(10.0, (double)(-(double)this.Instrument.Decimals)) : 1E-05;
			// A range narrower than ten ticks is widened to exactly ten around its middle, so a
			// flat series cannot give a zero span. Example: min = max = 1.2, tick 0.0001 gives
			// 1.1995..1.2005.
			if (max - min < tick * 10.0)
			{
				double middle = (max + min) / 2.0;
				min = middle - tick * 5.0;
				max = middle + tick * 5.0;
			}
			// Adds 6% of the span above and below. Fixed limits, when set and ordered, replace the
			// range entirely.
			double margin = (max - min) * 0.06;
			min -= margin;
			max += margin;
			if (this.hasPriceLimits && this.limitMax > this.limitMin)
			{
				min = this.limitMin;
				max = this.limitMax;
			}
			this.RangeStart = min;
			this.RangeEnd = max;
			this.isLogScale = (this.Settings.Log && min > 0.0);
			this.UpdateRenderState(rectangle, first, last);
			Func<double, float> priceToY = this.PriceToY;
			// Aims for about one grid line per 40 pixels, with at least two divisions.
			double step = NiceStep((max - min) / (double)Math.Max(2, rectangle.Height / 40));
			List<float> gridLines = new List<float>();
			List<KeyValuePair<float, string>> gridLabels = new List<KeyValuePair<float, string>>();
			// Starts at the first multiple of step at or above min. Levels within 2 pixels of the
			// plot edge get no line or label.
			double level = Math.Ceiling(min / step) * step;
			while (level < max)
			{
				float y = priceToY(level);
				if (y >= (float)rectangle.Top + 2f && y <= (float)rectangle.Bottom - 2f)
				{
					gridLines.Add(y);
					gridLabels.Add(new KeyValuePair<float, string>(y, (this.Instrument != null) ? this.Instrument.FormatPrice(level) : level.ToString(StringTable.Wy())));
				}
				level += step;
			}
			List<int> timeLines = new List<int>();
			List<KeyValuePair<int, string>> timeLabels = new List<KeyValuePair<int, string>>();
			this.CollectTimeLabels(rectangle, first, last, timeLines, timeLabels);
			this.DrawGrid(graphics, rectangle, bottom, this.ToColor(renk.Izgara), foreColor, gridLines, gridLabels, timeLines, timeLabels);
			// The clip is saved here and restored after plot drawing, so axis labels drawn later
			// can extend outside the plot.
			Region clip = graphics.Clip;
			graphics.SetClip(rectangle);
			// Cleared before the plot drawing, so the markers read below come only from this
			// frame.
			this.plotMarkers.Clear();
			this.bottomY = bottom;
			if (this.Settings.Hacim)
			{
				using (SolidBrush solidBrush = new SolidBrush(this.ToColor(renk.Hacim)))
				{
					// Volume bars use at most a fifth of the plot height. Example: V 500, max
					// 1000, height 400 gives 40 pixels.
					int volumeHeight = rectangle.Height / 5;
					for (int index = first; index <= last; index++)
					{
						int barHeight = (int)((double)bars[index].V * (double)volumeHeight / (double)maxVolume);
						if (barHeight > 0)
						{
							int x = this.BarX(rectangle, index);
							graphics.FillRectangle(solidBrush, x - Math.Max(0, this.GetBarWidth() / 2), rectangle.Bottom - barHeight, Math.Max(1, this.GetBarWidth()), barHeight);
						}
					}
				}
			}
			if (this.Settings.DonemAyirici)
			{
				using (Pen pen = new Pen(foreColor)
				{
					DashStyle = DashStyle.Dot
				})
				{
					// Starts at index 1 at the earliest, because each bar is compared with the one
					// before it. The line falls half a step left, between the two bars.
					for (int index = Math.Max(1, first); index <= last; index++)
					{
						if (this.IsDifferentPeriod(bars[index - 1].Ts, bars[index].Ts))
						{
							int x = this.BarX(rectangle, index) - this.GetStepWidth() / 2;
							graphics.DrawLine(pen, x, 0, x, bottom);
						}
					}
				}
			}
			List<GostergeAyar> list8 = this.GetVisibleIndicators();
			for (int i = 0; i < list8.Count; i++)
			{
				GostergeAyar cloudIndicator = list8[i];
				if (cloudIndicator.Tur == StringTable.tY())
				{
					this.DrawCloud(graphics, rectangle, cloudIndicator, first, last);
				}
			}
			// Call order sets the stacking, since later calls draw on top: clouds, first object
			// passes, candles, overlays, rows, second object passes, then trend lines.
			this.DrawObjects(graphics, rectangle, this.CollectObjects(), this.PriceToY, true, false);
			this.DrawObjects(graphics, rectangle, true);
			graphics.SmoothingMode = SmoothingMode.None;
			this.DrawCandles(graphics, rectangle, first, last);
			List<GostergeAyar> list9 = this.GetVisibleIndicators();
			for (int i = 0; i < list9.Count; i++)
			{
				GostergeAyar overlay = list9[i];
				if (!IndicatorCatalog.GetInfo(overlay).SeparatePane)
				{
					this.DrawIndicator(graphics, rectangle, overlay, first, last);
				}
			}
			this.DrawRows(graphics, rectangle, min, max);
			this.DrawObjects(graphics, rectangle, false);
			this.DrawObjects(graphics, rectangle, this.CollectObjects(), this.PriceToY, false, false);
			this.DrawTrendLines(graphics, rectangle);
			graphics.Clip = clip;
			graphics.SmoothingMode = SmoothingMode.None;
			foreach (ChartPanel.DrawStyle marker in this.plotMarkers)
			{
				// Uses the marker's LineWidth as its y position and labels only markers inside the
				// plot's vertical span.
				if (marker.LineWidth >= (float)rectangle.Top && marker.LineWidth <= (float)rectangle.Bottom)
				{
					this.DrawLabel(graphics, new Point(rectangle.Right + 1, (int)Math.Round((double)marker.LineWidth)), marker.Label, marker.BackColor, marker.ForeColor, true);
				}
			}
			if (this.Instrument != null && this.Instrument.Bid > 0.0)
			{
				if (this.Settings.AskCizgi)
				{
					this.DrawPriceLine(graphics, rectangle, priceToY(this.Instrument.Ask), this.ToColor(renk.AskCizgi), this.Instrument.FormatPrice(this.Instrument.Ask), Color.White);
				}
				if (this.Settings.BidCizgi)
				{
					this.DrawPriceLine(graphics, rectangle, priceToY(this.Instrument.Bid), this.ToColor(renk.BidCizgi), this.Instrument.FormatPrice(this.Instrument.Bid), Color.Black);
				}
			}
			if (this.Settings.Kaydirma)
			{
				// The shift marker is drawn in the foreground colour when isOnPlan is set, and in
				// grey otherwise.
				using (SolidBrush solidBrush2 = new SolidBrush(this.isOnPlan ? foreColor : Color.FromArgb(128, 128, 128)))
				{
					int shiftX = rectangle.Right - this.GetScrollWidth(rectangle);
					graphics.FillPolygon(solidBrush2, new Point[]
					{
						new Point(shiftX - 5, rectangle.Top),
						new Point(shiftX + 5, rectangle.Top),
						new Point(shiftX, rectangle.Top + 6)
					});
				}
			}
			int hover = -1;
			// A hover bar exists only while isPanning and the mouse is inside the plot width and
			// above bottom. It is clamped to the visible bars, and panes and overlay fall back to
			// the last bar.
			if (this.isPanning && this.lastMouse.X >= 0 && this.lastMouse.X < rectangle.Right && this.lastMouse.Y < bottom)
			{
				hover = Math.Max(first, Math.Min(last, this.XToBarIndex(rectangle, this.lastMouse.X)));
			}
			foreach (KeyValuePair<Rectangle, GostergeAyar> keyValuePair in this.indicatorPanels)
			{
				this.DrawSeries(graphics, keyValuePair.Key, keyValuePair.Value, first, last, (hover >= 0) ? hover : last);
			}
			if (this.CrosshairMode && hover >= 0)
			{
				using (Pen pen2 = new Pen(foreColor)
				{
					DashStyle = DashStyle.Dash
				})
				{
					graphics.DrawLine(pen2, new Point(this.lastMouse.X, 0), new Point(this.lastMouse.X, bottom));
					graphics.DrawLine(pen2, new Point(0, this.lastMouse.Y), new Point(rectangle.Right, this.lastMouse.Y));
				}
				if (rectangle.Contains(this.lastMouse))
				{
					this.DrawLabel(graphics, new Point(rectangle.Right + 1, this.lastMouse.Y), (this.Instrument != null) ? this.Instrument.FormatPrice(this.YToPrice((double)this.lastMouse.Y)) : this.YToPrice((double)this.lastMouse.Y).ToString(StringTable.Wy()), foreColor, this.ToColor(renk.Zemin), true);
				}
				this.DrawLabel(graphics, new Point(this.lastMouse.X, bottom + 1), this.FormatDateLabel(bars[hover].Ts, true), foreColor, this.ToColor(renk.Zemin), false);
			}
			if (this.IsMeasuring)
			{
				this.DrawCrosshair(graphics, rectangle, foreColor, this.ToColor(renk.Zemin));
			}
			this.DrawOverlay(graphics, rectangle, (hover >= 0) ? hover : (bars.Count - 1));
			if (this.ShowFrame)
			{
				using (Pen pen3 = new Pen(SystemColors.Highlight))
				{
					graphics.DrawRectangle(pen3, 0, 0, base.Width - 1, base.Height - 1);
				}
			}
		}
		public double[][] GetHeikinAshi()
		{
			List<Candle> bars = this.Series.Bars;
			int count = bars.Count;
			// Includes the last bar's close, high and low, so live updates to the forming bar
			// rebuild the cache.
			string text = count + StringTable.fs() + ((count > 0) ? (bars[0].Ts + StringTable.fs() + bars[count - 1].Ts + StringTable.fs() + bars[count - 1].C + StringTable.fs() + bars[count - 1].H + StringTable.fs() + bars[count - 1].L) : StringTable.GetString18());
			if (this.heikinAshiCache != null && this.heikinAshiKey == text)
			{
				return this.heikinAshiCache;
			}
			double[][] array = new double[count][];
			for (int i = 0; i < count; i++)
			{
				Candle candle = bars[i];
				// Each entry is [open, high, low, close]. Close averages O, H, L and C, and open
				// is the midpoint of the previous smoothed open and close. Example: first bar O10
				// H14 L8 C12 gives open 11, close 11, high 14, low 8.
				double close = (candle.O + candle.H + candle.L + candle.C) / 4.0;
				double open = (i == 0) ? ((candle.O + candle.C) / 2.0) : ((array[i - 1][0] + array[i - 1][3]) / 2.0);
				array[i] = new double[]
				{
					open,
					Math.Max(candle.H, Math.Max(open, close)),
					Math.Min(candle.L, Math.Min(open, close)),
					close
				};
			}
			this.heikinAshiKey = text;
			return this.heikinAshiCache = array;
		}
		private void DrawCandles(Graphics graphics, Rectangle bounds, int first, int last)
		{
			List<Candle> bars = this.Series.Bars;
			GrafikRenk renk = this.Settings.Renk;
			// This chart type draws only a polyline through the closes, and it needs at least two
			// visible bars.
			if (this.Settings.Tur == StringTable.GetString261())
			{
				using (Pen pen = new Pen(this.ToColor(renk.Cizgi)))
				{
					List<PointF> list = new List<PointF>();
					for (int i = first; i <= last; i++)
					{
						list.Add(new PointF((float)this.BarX(bounds, i), this.PriceToY(bars[i].C)));
					}
					if (list.Count > 1)
					{
						graphics.DrawLines(pen, list.ToArray());
					}
					return;
				}
			}
			using (Pen upPen = new Pen(this.ToColor(renk.CubukYukari)))
			{
				using (Pen downPen = new Pen(this.ToColor(renk.CubukAsagi)))
				{
					using (SolidBrush bullBrush = new SolidBrush(this.ToColor(renk.BogaMum)))
					{
						using (SolidBrush bearBrush = new SolidBrush(this.ToColor(renk.AyiMum)))
						{
							int width = this.GetBarWidth();
							int halfWidth = width / 2;
							double[][] array = (this.Settings.Tur == StringTable.Fe()) ? this.GetHeikinAshi() : null;
							for (int j = first; j <= last; j++)
							{
								Candle candle = bars[j];
								int x = this.BarX(bounds, j);
								double open = candle.O;
								double high = candle.H;
								double low = candle.L;
								double close = candle.C;
								if (array != null && j < array.Length)
								{
									open = array[j][0];
									high = array[j][1];
									low = array[j][2];
									close = array[j][3];
								}
								bool rising = close >= open;
								Pen pen4 = rising ? upPen : downPen;
								float highY = this.PriceToY(high);
								float lowY = this.PriceToY(low);
								float openY = this.PriceToY(open);
								float closeY = this.PriceToY(close);
								// This type draws a vertical range with an open tick on the left
								// and a close tick on the right, each a third of a step wide.
								if (this.Settings.Tur == StringTable.GetString257())
								{
									graphics.DrawLine(pen4, (float)x, highY, (float)x, lowY);
									int tick = Math.Max(1, this.GetStepWidth() / 3);
									graphics.DrawLine(pen4, (float)(x - tick), openY, (float)x, openY);
									graphics.DrawLine(pen4, (float)x, closeY, (float)(x + tick), closeY);
								}
								else if (width <= 1)
								{
									graphics.DrawLine(pen4, (float)x, highY, (float)x, lowY);
								}
								else
								{
									float bodyTop = Math.Min(openY, closeY);
									float bodyBottom = Math.Max(openY, closeY);
									graphics.DrawLine(pen4, (float)x, highY, (float)x, bodyTop);
									graphics.DrawLine(pen4, (float)x, bodyBottom, (float)x, lowY);
									// A body under one pixel tall is drawn as a horizontal line so
									// it stays visible.
									if (bodyBottom - bodyTop < 1f)
									{
										graphics.DrawLine(pen4, (float)(x - halfWidth), bodyTop, (float)(x + halfWidth), bodyTop);
									}
									else
									{
										graphics.FillRectangle(rising ? bullBrush : bearBrush, (float)(x - halfWidth), bodyTop, (float)width, bodyBottom - bodyTop);
										graphics.DrawRectangle(pen4, (float)(x - halfWidth), bodyTop, (float)width, bodyBottom - bodyTop);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Reads source index i and draws it at bar i+shift. A NaN ends the current segment, and
		/// segments with fewer than two points are not drawn.
		/// </summary>
		private void DrawPolyline(Graphics graphics, Rectangle bounds, double[] values, int first, int last, int shift, Pen pen, Func<double, float> toY)
		{
			List<PointF> list = new List<PointF>();
			for (int i = first - shift; i <= last - shift; i++)
			{
				if (i >= 0 && i < values.Length)
				{
					double value = values[i];
					if (double.IsNaN(value))
					{
						if (list.Count > 1)
						{
							graphics.DrawLines(pen, list.ToArray());
						}
						list.Clear();
					}
					else
					{
						list.Add(new PointF((float)this.BarX(bounds, i + shift), toY(value)));
					}
				}
			}
			if (list.Count > 1)
			{
				graphics.DrawLines(pen, list.ToArray());
			}
		}
	}
}

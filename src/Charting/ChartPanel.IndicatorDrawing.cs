/*
 * Draws indicators on top of the price area and in their own panes with a separate value axis,
 * draws order rows as labelled horizontal lines, and manages the floating trade panel's volume
 * box, position and colours. DrawIndicator and DrawSeries both take an indicator's lines from
 * GetIndicatorLines, pick a drawing style from its Tur string and map values to pixels:
 * DrawIndicator through PriceToY, DrawSeries through a PriceAxis built from the visible value
 * range. Both style lookup tables are built on first use and cached in IdTables. UpdateVolumeRange
 * rescales the volume input whenever the instrument's divisor changes, and GetVolume and SetVolume
 * call it before reading or writing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace Charting
{
	public partial class ChartPanel : Control
	{
		/// <summary>
		/// Draws an indicator that shares the price scale. Custom indicators are handed to
		/// DrawSeries. All others get three pens built from Renk, Renk2 and Renk3 at Kalinlik
		/// width, and the outer finally disposes them whichever case runs.
		/// </summary>
		private void DrawIndicator(Graphics graphics, Rectangle rectangle, GostergeAyar gostergeAyar, int firstBar, int lastBar)
		{
			if (IndicatorCatalog.IsCustom(gostergeAyar))
			{
				this.DrawSeries(graphics, rectangle, gostergeAyar, this.GetIndicatorResult(gostergeAyar), firstBar, lastBar, (double p0) => this.PriceToY(p0), false);
			}
			else
			{
				// The cases below index this list at fixed positions, so it must hold enough lines
				// for the chosen case; case 3, for example, reads list[4] and needs at least five.
				List<double[]> list = this.GetIndicatorLines(gostergeAyar);
				Pen pen = new Pen(this.ToColor(gostergeAyar.Renk), (float)gostergeAyar.Kalinlik);
				Pen pen2 = new Pen(this.ToColor(gostergeAyar.Renk2), (float)gostergeAyar.Kalinlik);
				Pen pen3 = new Pen(this.ToColor(gostergeAyar.Renk3), (float)gostergeAyar.Kalinlik);
				try
				{
					// The table is built on the first call and reused after that. Dictionary.Add
					// throws on a duplicate key, so the seven keys must be distinct strings.
					if (IdTables.IndicatorDrawCases == null)
					{
						Dictionary<string, int> drawCases = new Dictionary<string, int>(7);
						drawCases.Add(Resources.StringTable.tx(), 0);
						drawCases.Add(Resources.StringTable.tX(), 1);
						drawCases.Add(Resources.StringTable.tw(), 2);
						drawCases.Add(Resources.StringTable.tY(), 3);
						drawCases.Add(Resources.StringTable.UB(), 4);
						drawCases.Add(Resources.StringTable.WZ(), 5);
						drawCases.Add(Resources.StringTable.Wz(), 6);
						IdTables.IndicatorDrawCases = drawCases;
					}
					int drawCase;
					// TryGetValue throws on a null key, so a null Tur is caught first; a null or
					// unknown Tur falls to the default case as -1.
					if (gostergeAyar.Tur == null || !IdTables.IndicatorDrawCases.TryGetValue(gostergeAyar.Tur, out drawCase))
					{
						drawCase = -1;
					}
					switch (drawCase)
					{
					// Dots: a 4x4 ellipse is centred on the bar's X and the value's Y, and bars
					// past the end of the array or holding NaN are skipped.
					case 0:
					{
						SolidBrush solidBrush = new SolidBrush(this.ToColor(gostergeAyar.Renk));
						try
						{
							for (int i = firstBar; i <= lastBar; i++)
							{
								if (i < list[0].Length)
								{
									double value = list[0][i];
									if (!double.IsNaN(value))
									{
										graphics.FillEllipse(solidBrush, (float)(this.BarX(rectangle, i) - 2), this.PriceToY(value) - 2f, 4f, 4f);
									}
								}
							}
						}
						finally
						{
							IDisposable disposable = solidBrush;
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
						break;
					}
					case 1:
					{
						// Draws the first three lines, all with the first pen.
						for (int j = 0; j < 3; j++)
						{
							this.DrawPolyline(graphics, rectangle, list[j], firstBar, lastBar, 0, pen, (double p0) => this.PriceToY(p0));
						}
						break;
					}
					case 2:
					{
						this.DrawPolyline(graphics, rectangle, list[0], firstBar, lastBar, 0, pen, (double p0) => this.PriceToY(p0));
						this.DrawPolyline(graphics, rectangle, list[1], firstBar, lastBar, 0, pen2, (double p0) => this.PriceToY(p0));
						break;
					}
					case 3:
					{
						this.DrawPolyline(graphics, rectangle, list[0], firstBar, lastBar, 0, pen, (double p0) => this.PriceToY(p0));
						this.DrawPolyline(graphics, rectangle, list[1], firstBar, lastBar, 0, pen2, (double p0) => this.PriceToY(p0));

						Pen pen4 = new Pen(Color.FromArgb(0, 200, 0), (float)gostergeAyar.Kalinlik);
						try
						{
							this.DrawPolyline(graphics, rectangle, list[4], firstBar, lastBar, 0, pen4, (double p0) => this.PriceToY(p0));
						}
						finally
						{
							bool flag4 = pen4 != null;
							if (flag4)
							{
								pen4.Dispose();
							}
						}
						// pen5 gets its own try before pen6 is created, so it is still disposed if
						// creating pen6 or drawing throws.
						Pen pen5 = new Pen(this.ToColor(gostergeAyar.Renk3))
						{
							DashStyle = DashStyle.Dot
						};
						try
						{
							Pen pen6 = new Pen(Color.Thistle)
							{
								DashStyle = DashStyle.Dot
							};
							try
							{
								// Periyot2 is passed as the shift and added to the last index, so
								// these lines reach Periyot2 bars further than lastBar, matching
								// the forward shift DrawCloud applies to the same lines.
								this.DrawPolyline(graphics, rectangle, list[2], firstBar, lastBar + gostergeAyar.Periyot2, gostergeAyar.Periyot2, pen5, (double p0) => this.PriceToY(p0));
								this.DrawPolyline(graphics, rectangle, list[3], firstBar, lastBar + gostergeAyar.Periyot2, gostergeAyar.Periyot2, pen6, (double p0) => this.PriceToY(p0));
							}
							finally
							{
								bool flag4 = pen6 != null;
								if (flag4)
								{
									pen6.Dispose();
								}
							}
						}
						finally
						{
							bool flag4 = pen5 != null;
							if (flag4)
							{
								pen5.Dispose();
							}
						}
						break;
					}
					case 4:
					{
						// Level ticks: each line is drawn as a short horizontal stroke one step
						// wide at each bar, with a text label next to its last visible value.
						string[] lineLabels = new string[]
						{
							Resources.StringTable.wA(),
							Resources.StringTable.wa(),
							Resources.StringTable.wB(),
							Resources.StringTable.wb(),
							Resources.StringTable.wC(),
							Resources.StringTable.wc(),
							Resources.StringTable.wD()
						};
						int k = 0;
						// Stops at the shorter of the line count and the seven labels, so any
						// extra lines are not drawn.
						while (k < list.Count && k < lineLabels.Length)
						{
							Pen pen4 = ((k == 0) ? pen : (((k % 2 == 1) ? pen2 : pen3)));
							double[] lineValues = list[k];
							for (int l = firstBar; l <= lastBar; l++)
							{
								bool flag4 = l < lineValues.Length;
								if (flag4)
								{
									double value2 = lineValues[l];
									if (!double.IsNaN(value2))
									{
										float tickY = this.PriceToY(value2);
										// The stroke spans half a step width either side of the
										// bar centre, so ticks on neighbouring bars meet.
										graphics.DrawLine(pen4, (float)this.BarX(rectangle, l) - this.GetStepWidth() / 2f, tickY, (float)this.BarX(rectangle, l) + this.GetStepWidth() / 2f, tickY);
									}
								}
							}
							// The label is drawn only when the last visible bar has a value. It
							// sits 4 px right of that bar and 6 px above the line, in
							// IndicatorColor rather than the pen colours.
							if (lastBar < lineValues.Length && !double.IsNaN(lineValues[lastBar]))
							{
								DrawLabelIfVisible(graphics, rectangle, lineLabels[k], this.Font, new Point(this.BarX(rectangle, lastBar) + 4, (int)this.PriceToY(lineValues[lastBar]) - 6), this.IndicatorColor(gostergeAyar));
							}
							k++;
						}
						break;
					}
					case 5:
					{
						this.DrawPolyline(graphics, rectangle, list[0], firstBar, lastBar, 0, pen, (double p0) => this.PriceToY(p0));
						this.DrawPolyline(graphics, rectangle, list[1], firstBar, lastBar, 0, pen2, (double p0) => this.PriceToY(p0));
						this.DrawPolyline(graphics, rectangle, list[2], firstBar, lastBar, 0, pen3, (double p0) => this.PriceToY(p0));
						break;
					}
					case 6:
					{
						SolidBrush solidBrush2 = new SolidBrush(this.ToColor(gostergeAyar.Renk));
						try
						{
							for (int m = firstBar; m <= lastBar; m++)
							{
								if (m < list[0].Length)
								{
									if (!double.IsNaN(list[0][m]))
									{
										int upMarkerX = this.BarX(rectangle, m);
										// For a value at y = 100 the up triangle has its apex at
										// 89 and its base at 96, so it never covers the price
										// point.
										float upMarkerY = this.PriceToY(list[0][m]) - 6f;
										graphics.FillPolygon(solidBrush2, new PointF[]
										{
											new PointF((float)upMarkerX, upMarkerY - 5f),
											new PointF((float)(upMarkerX + 4), upMarkerY + 2f),
											new PointF((float)(upMarkerX - 4), upMarkerY + 2f)
										});
									}
									if (!double.IsNaN(list[1][m]))
									{
										int downMarkerX = this.BarX(rectangle, m);
										// Mirror of the up marker: for y = 100 the base is at 104
										// and the apex at 111.
										float downMarkerY = this.PriceToY(list[1][m]) + 6f;
										graphics.FillPolygon(solidBrush2, new PointF[]
										{
											new PointF((float)downMarkerX, downMarkerY + 5f),
											new PointF((float)(downMarkerX + 4), downMarkerY - 2f),
											new PointF((float)(downMarkerX - 4), downMarkerY - 2f)
										});
									}
								}
							}
						}
						finally
						{
							IDisposable disposable2 = solidBrush2;
							if (disposable2 != null)
							{
								disposable2.Dispose();
							}
						}

						break;
					}
					default:
					{
						this.DrawPolyline(graphics, rectangle, list[0], firstBar, lastBar, 0, pen, (double p0) => this.PriceToY(p0));
						if (list.Count > 1)
						{
							this.DrawPolyline(graphics, rectangle, list[1], firstBar, lastBar, 0, pen2, (double p0) => this.PriceToY(p0));
						}
						if (list.Count > 2)
						{
							this.DrawPolyline(graphics, rectangle, list[2], firstBar, lastBar, 0, pen3, (double p0) => this.PriceToY(p0));
						}
						break;
					}
					}
				}
				finally
				{
					IDisposable disposable3 = pen;
					if (disposable3 != null)
					{
						disposable3.Dispose();
					}
					if (pen2 != null)
					{
						pen2.Dispose();
					}
					if (pen3 != null)
					{
						pen3.Dispose();
					}
				}
			}
		}

		private void DrawCloud(Graphics graphics, Rectangle rectangle, GostergeAyar gostergeAyar, int firstBar, int lastBar)
		{
			List<double[]> list = this.GetIndicatorLines(gostergeAyar);
			int forwardShift = gostergeAyar.Periyot2;
			double[] cloudLineA = list[2];
			double[] cloudLineB = list[3];
			SolidBrush solidBrush = new SolidBrush(Color.FromArgb(70, this.ToColor(gostergeAyar.Renk3)));
			SolidBrush solidBrush2 = new SolidBrush(Color.FromArgb(70, Color.Thistle));
			try
			{
				// Source index i is drawn at bar i + shift, so the loop starts shift bars early to
				// cover segments that appear at firstBar. With firstBar 100 and shift 26, i starts
				// at 74, which lands at X of bar 100. The lower bound of 1 keeps i - 1 valid.
				for (int i = Math.Max(1, firstBar - forwardShift); i <= lastBar; i++)
				{
					// Only line A's length is checked, so line B must be at least as long. All
					// four corner values must be non-NaN, or the segment is skipped.
					if (i < cloudLineA.Length && !double.IsNaN(cloudLineA[i]) && !double.IsNaN(cloudLineB[i]) && !double.IsNaN(cloudLineA[i - 1]) && !double.IsNaN(cloudLineB[i - 1]))
					{
						// Corners run A(i-1), A(i), B(i), B(i-1), so the polygon stays a simple
						// trapezoid even where the lines cross.
						PointF[] points = new PointF[]
						{
							new PointF((float)this.BarX(rectangle, i - 1 + forwardShift), this.PriceToY(cloudLineA[i - 1])),
							new PointF((float)this.BarX(rectangle, i + forwardShift), this.PriceToY(cloudLineA[i])),
							new PointF((float)this.BarX(rectangle, i + forwardShift), this.PriceToY(cloudLineB[i])),
							new PointF((float)this.BarX(rectangle, i - 1 + forwardShift), this.PriceToY(cloudLineB[i - 1]))
						};
						// The colour follows the right-hand end of the segment, so a segment where
						// the lines cross takes the colour of the new leader.
						bool lineAOnTop = cloudLineA[i] >= cloudLineB[i];
						graphics.FillPolygon(lineAOnTop ? solidBrush : solidBrush2, points);
					}
				}
			}
			finally
			{
				IDisposable disposable = solidBrush;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				IDisposable disposable2 = solidBrush2;
				if (disposable2 != null)
				{
					disposable2.Dispose();
				}
			}
		}

		/// <summary>
		/// Draws an indicator in its own pane with its own value axis. The PriceAxis holds the
		/// bounds, the indicator and the final min/max range, and supplies ToY for mapping values
		/// and FormatLabel for text.
		/// </summary>
		private void DrawSeries(Graphics graphics, Rectangle rectangle, GostergeAyar gostergeAyar, int firstBar, int lastBar, int hoverBar)
		{
			PriceAxis axis = new PriceAxis();
			axis.Bounds = rectangle;
			axis.Indicator = gostergeAyar;
			axis.Owner = this;
			bool isCustom = IndicatorCatalog.IsCustom(axis.Indicator);
			if (isCustom)
			{
				DrawIndicator(graphics, axis.Bounds, axis.Indicator, firstBar, lastBar, hoverBar);
			}
			else
			{
				axis.Model = IndicatorCatalog.GetInfo(axis.Indicator);
				List<double[]> list = GetIndicatorLines(axis.Indicator);
				Color color = ToColor(Settings.Renk.OnPlan);
				// Starting with min at the largest double and max at the most negative one lets
				// the first non-NaN value replace both.
				axis.MinValue = double.MaxValue;
				axis.MaxValue = double.MinValue;
				foreach (double[] rangeLine in list)
				{
					for (int i = firstBar; i <= lastBar; i++)
					{
						if (i < rangeLine.Length)
						{
							if (!double.IsNaN(rangeLine[i]))
							{
								axis.MinValue = Math.Min(axis.MinValue, rangeLine[i]);
								axis.MaxValue = Math.Max(axis.MaxValue, rangeLine[i]);
							}
						}
					}
				}
				// These three types always include zero in the range, so bars drawn from a zero
				// baseline stay inside the pane.
				if (axis.Indicator.Tur == Resources.StringTable.tz() || axis.Indicator.Tur == Resources.StringTable.ty() || axis.Indicator.Tur == Resources.StringTable.UA())
				{
					axis.MinValue = Math.Min(axis.MinValue, 0.0);
				}
				// Fixed bounds from the catalog model replace the computed ones.
				if (axis.Model.Min != null)
				{
					axis.MinValue = axis.Model.Min.Value;
				}
				if (axis.Model.Max != null)
				{
					axis.MaxValue = axis.Model.Max.Value;
				}
				// If min still holds its start value, no visible value was found and the model
				// gave no Min, so the range falls back to 0..1. This also replaces a model Max.
				if (axis.MinValue == 1.7976931348623157E+308)
				{
					axis.MinValue = 0.0;
					axis.MaxValue = 1.0;
				}
				// A flat range is widened by 1e-6 on each side: all values at 50 give 49.999999 to
				// 50.000001, so the range never has zero width.
				if (axis.MaxValue - axis.MinValue < 1E-12)
				{
					axis.MaxValue += 1E-06;
					axis.MinValue -= 1E-06;
				}
				// Only when the model fixes neither bound, 8% of the range is added as headroom.
				// For 0..100 that gives -8..108, except for type tz, whose minimum stays where it
				// is.
				if (axis.Model.Min == null && axis.Model.Max == null)
				{
					double headroom = (axis.MaxValue - axis.MinValue) * 0.08;
					axis.MaxValue += headroom;
					if (axis.Indicator.Tur != Resources.StringTable.tz())
					{
						axis.MinValue -= headroom;
					}
				}
				// The final range is saved per indicator instance in indicatorRanges.
				indicatorRanges[axis.Indicator] = new double[]
				{
					axis.MinValue,
					axis.MaxValue
				};
				Func<double, float> func = axis.ToY;
				// The current clip is saved because the axis labels are drawn outside Bounds at
				// Right + 5. It is restored after the series so the caption is not clipped.
				Region clip = graphics.Clip;
				Func<double, string> func2 = axis.FormatLabel;
				// The max label goes at the pane top and the min label 12 px above its bottom,
				// both right of the pane.
				TextRenderer.DrawText(graphics, func2(axis.MaxValue), this.Font, new Point(axis.Bounds.Right + 5, axis.Bounds.Top), color);
				TextRenderer.DrawText(graphics, func2(axis.MinValue), this.Font, new Point(axis.Bounds.Right + 5, axis.Bounds.Bottom - 12), color);
				Pen pen = new Pen(this.ToColor(Settings.Renk.Izgara))
				{
					DashStyle = DashStyle.Dot
				};
				try
				{
					// Level lines are drawn only when strictly inside the range, so a level equal
					// to min or max is skipped. Each is dotted in the grid colour from x 0 to the
					// pane's right edge and labelled at the right.
					if (axis.Indicator.Seviyeler != null)
					{
						double[] seviyeler = axis.Indicator.Seviyeler;
						for (int i = 0; i < seviyeler.Length; i++)
						{
							double level = seviyeler[i];
							bool outsideRange = level <= axis.MinValue || level >= axis.MaxValue;
							if (!outsideRange)
							{
								float levelY = func(level);
								graphics.DrawLine(pen, 0f, levelY, (float)axis.Bounds.Right, levelY);
								TextRenderer.DrawText(graphics, func2(level), this.Font, new Point(axis.Bounds.Right + 5, (int)levelY - 6), color);
							}
						}
					}
				}
				finally
				{
					IDisposable disposable = pen;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				graphics.SetClip(axis.Bounds);
				// Bar width is at least 1 px so histograms stay visible when zoomed far out.
				int barWidth = Math.Max(1, this.GetBarWidth());
				if (axis.Indicator.Tur == Resources.StringTable.wd())
				{
					float zeroY = func(0.0);
					for (int j = 0; j < 2; j++)
					{
						if (j >= list.Count)
						{
							break;
						}
						double[] histogramLine = list[j];
						SolidBrush solidBrush = new SolidBrush(this.ToColor((j == 0) ? axis.Indicator.Renk : axis.Indicator.Renk2));
						try
						{
							for (int i = firstBar; i <= lastBar; i++)
							{
								if (i < histogramLine.Length)
								{
									if (!double.IsNaN(histogramLine[i]))
									{
										float histogramY = func(histogramLine[i]);
										graphics.FillRectangle(solidBrush, (float)(this.BarX(axis.Bounds, i) - barWidth / 2), Math.Min(histogramY, zeroY), (float)barWidth, Math.Max(1f, Math.Abs(zeroY - histogramY)));
									}
								}
							}
						}
						finally
						{
							IDisposable disposable2 = solidBrush;
							if (disposable2 != null)
							{
								disposable2.Dispose();
							}
						}
					}
				}
				else
				{
					if (axis.Indicator.Tur == Resources.StringTable.tz() || axis.Indicator.Tur == Resources.StringTable.UA() || axis.Indicator.Tur == Resources.StringTable.ty() || axis.Indicator.Tur == Resources.StringTable.wE() || axis.Indicator.Tur == Resources.StringTable.we() || axis.Indicator.Tur == Resources.StringTable.wF())
					{
						double[] barValues = list[0];
						float baselineY = func(0.0);
						for (int i = firstBar; i <= lastBar; i++)
						{
							if (i < barValues.Length)
							{
								if (!double.IsNaN(barValues[i]))
								{
									// Type ty always uses the main colour. The first bar, or one
									// after a NaN, is forced to the main colour, and the
									// short-circuit keeps barValues[i - 1] from being read at i =
									// 0.
									bool forceMainColor = axis.Indicator.Tur == Resources.StringTable.ty() || i == 0 || double.IsNaN(barValues[i - 1]);
									// Otherwise the bar uses the main colour when the value did
									// not fall: previous 5, current 4 gives Renk2.
									bool useMainColor = forceMainColor || ((axis.Indicator.Tur == Resources.StringTable.tz()) ? (barValues[i] >= barValues[i - 1]) : (barValues[i] >= barValues[i - 1]));
									Color color2 = ((axis.Indicator.Tur == Resources.StringTable.ty()) ? ToColor(axis.Indicator.Renk) : (useMainColor ? ToColor(axis.Indicator.Renk) : ToColor(axis.Indicator.Renk2)));
									float barValueY = func(barValues[i]);
									// A new brush is made and disposed for each bar because the
									// colour can change from bar to bar.
									SolidBrush solidBrush2 = new SolidBrush(color2);
									try
									{
										graphics.FillRectangle(solidBrush2, (float)(this.BarX(axis.Bounds, i) - barWidth / 2), Math.Min(barValueY, baselineY), (float)barWidth, Math.Max(1f, Math.Abs(baselineY - barValueY)));
									}
									finally
									{
										IDisposable disposable3 = solidBrush2;
										if (disposable3 != null)
										{
											disposable3.Dispose();
										}
									}
								}
							}
						}
						if (axis.Indicator.Tur == Resources.StringTable.ty())
						{
							Pen pen2 = new Pen(this.ToColor(axis.Indicator.Renk2), (float)axis.Indicator.Kalinlik);
							pen2.DashStyle = DashStyle.Dot;
							try
							{
								this.DrawPolyline(graphics, axis.Bounds, list[1], firstBar, lastBar, 0, pen2, func);
							}
							finally
							{
								IDisposable disposable4 = pen2;
								if (disposable4 != null)
								{
									disposable4.Dispose();
								}
							}
						}
					}
					else
					{
						Pen pen3 = new Pen(this.ToColor(axis.Indicator.Renk), (float)axis.Indicator.Kalinlik);
						try
						{
							this.DrawPolyline(graphics, axis.Bounds, list[0], firstBar, lastBar, 0, pen3, func);
						}
						finally
						{
							IDisposable disposable5 = pen3;
							if (disposable5 != null)
							{
								disposable5.Dispose();
							}
						}
						if (list.Count > 1)
						{
							Pen pen4 = new Pen(this.ToColor(axis.Indicator.Renk2), (float)axis.Indicator.Kalinlik)
							{
								DashStyle = DashStyle.Dash
							};
							try
							{
								this.DrawPolyline(graphics, axis.Bounds, list[1], firstBar, lastBar, 0, pen4, func);
							}
							finally
							{
								IDisposable disposable6 = pen4;
								if (disposable6 != null)
								{
									disposable6.Dispose();
								}
							}
						}
						if (list.Count > 2)
						{
							Pen pen5 = new Pen(this.ToColor(axis.Indicator.Renk3), (float)axis.Indicator.Kalinlik)
							{
								DashStyle = DashStyle.Dash
							};
							try
							{
								this.DrawPolyline(graphics, axis.Bounds, list[2], firstBar, lastBar, 0, pen5, func);
							}
							finally
							{
								IDisposable disposable7 = pen5;
								if (disposable7 != null)
								{
									disposable7.Dispose();
								}
							}
						}
					}
				}
				graphics.Clip = clip;
				// The caption starts from the catalog label. For each line with a non-NaN value at
				// hoverBar, a separator and the formatted value are appended in list order; a
				// negative hoverBar appends nothing.
				string labelText = IndicatorCatalog.BuildLabel(axis.Indicator);
				foreach (double[] captionLine in list)
				{
					if (hoverBar >= 0 && hoverBar < captionLine.Length && !double.IsNaN(captionLine[hoverBar]))
					{
						labelText = string.Concat(new string[]
						{
							labelText,
							Resources.StringTable.GetString323(),
							func2(captionLine[hoverBar])
						});
					}
				}
				// The caption is drawn at the pane's top-left, 4 px in and 2 px down.
				TextRenderer.DrawText(graphics, labelText, this.Font, new Point(4, axis.Bounds.Top + 2), color);
			}
		}

		/// <summary>
		/// Returns true only when tur is one of the eleven keys in the lazily built table; a null
		/// tur returns false without touching the table.
		/// </summary>
		private static bool IsSupportedType(string tur)
		{
			string typeName;
			if ((typeName = tur) != null)
			{
				// Built once, like IndicatorDrawCases.
				if (IdTables.SupportedTypeCases == null)
				{
					Dictionary<string, int> typeCases = new Dictionary<string, int>(11);
					typeCases.Add(Resources.StringTable.wf(), 0);
					typeCases.Add(Resources.StringTable.ty(), 1);
					typeCases.Add(Resources.StringTable.UA(), 2);
					typeCases.Add(Resources.StringTable.wE(), 3);
					typeCases.Add(Resources.StringTable.we(), 4);
					typeCases.Add(Resources.StringTable.wG(), 5);
					typeCases.Add(Resources.StringTable.wg(), 6);
					typeCases.Add(Resources.StringTable.wH(), 7);
					typeCases.Add(Resources.StringTable.wh(), 8);
					typeCases.Add(Resources.StringTable.wd(), 9);
					typeCases.Add(Resources.StringTable.wF(), 10);
					
					IdTables.SupportedTypeCases = typeCases;
				}
				int caseIndex;
				if (IdTables.SupportedTypeCases.TryGetValue(typeName, out caseIndex))
				{
					// Every index the table can yield is listed, so any key found returns true.
					switch (caseIndex)
					{
					case 0:
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
					case 8:
					case 9:
					case 10:
							return true;
					}
				}
			}
			return false;
		}

		private void DrawRows(Graphics graphics, Rectangle rectangle, double baslangicMaliyetSeviyesi, double takipZararSeviyesi)
		{
			// Nothing is drawn when the levels setting is off or there is no row provider or
			// instrument.
			bool levelsHidden = !this.Settings.IslemSeviyeleri || this.RowProvider == null || this.Instrument == null;
			if (!levelsHidden)
			{
				// The provider is called on every draw. Each row is a dictionary read through
				// JsonHelper, and rows for other symbols than Instrument.DefaultName are skipped.
				List<Dictionary<string, object>> list2 = this.RowProvider();
				foreach (Dictionary<string, object> current2 in list2)
				{
					bool isOtherSymbol = App.JsonHelper.GetString(current2, Resources.StringTable.GetString386()) != this.Instrument.DefaultName;
					if (!isOtherSymbol)
					{
						// isPinned decides which keys the type, price and label come from. In
						// pinned rows the type is passed through ToSpacedWords and the label is
						// cut to at most eight characters, while other rows get a lowercased type
						// and an untruncated label.
						bool isPinned = App.JsonHelper.GetBool(current2, Resources.StringTable.GetString584());
						string orderType = isPinned ? CaseConverter.ToSpacedWords(App.JsonHelper.GetString(current2, Resources.StringTable.GetString658())) : App.JsonHelper.GetString(current2, Resources.StringTable.GetString654()).ToLowerInvariant();
						double orderPrice = isPinned ? App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString659()) : App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString1239());
						string ticketLabel = isPinned ? App.JsonHelper.GetString(current2, Resources.StringTable.GetString661()).Substring(0, Math.Min(8, App.JsonHelper.GetString(current2, Resources.StringTable.GetString661()).Length)) : App.JsonHelper.GetString(current2, Resources.StringTable.GetString662());
						// A row is being edited when editing is active and its key matches
						// activeKey. For that row, the line named by activeTarget shows
						// activeValue instead of the stored price and gets true as its last
						// argument.
						bool isEditedRow = this.isActive && App.JsonHelper.GetString(current2, Resources.StringTable.GetString661()) == this.activeKey;
						// The main line is green and labelled with the row label, type and
						// quantity, the quantity scaled by the instrument's multiplier.
						this.DrawHorizontalLine(graphics, rectangle, (isEditedRow && this.activeTarget == Resources.StringTable.GetString670()) ? this.activeValue : orderPrice, Color.FromArgb(0, 170, 0), Resources.StringTable.JL() + ticketLabel + Resources.StringTable.GetString323() + orderType + Resources.StringTable.GetString323() + App.Formatter.FormatScaled(App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString353()), this.Instrument.Multiplier), baslangicMaliyetSeviyesi, takipZararSeviyesi, isEditedRow && this.activeTarget == Resources.StringTable.GetString670());
						// The two extra lines are drawn only when their stored value is positive
						// or they are the edit target, so a line with a stored zero appears once
						// editing starts on it.
						if (App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString668()) > 0.0 || (isEditedRow && this.activeTarget == Resources.StringTable.GetString663()))
						{
							this.DrawHorizontalLine(graphics, rectangle, (isEditedRow && this.activeTarget == Resources.StringTable.GetString663()) ? this.activeValue : App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString668()), this.ToColor(this.Settings.Renk.StopSeviye), Resources.StringTable.JL() + ticketLabel + Resources.StringTable.wI(), baslangicMaliyetSeviyesi, takipZararSeviyesi, isEditedRow && this.activeTarget == Resources.StringTable.GetString663());
						}
						if (App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString669()) > 0.0 || (isEditedRow && this.activeTarget == Resources.StringTable.GetString664()))
						{
							this.DrawHorizontalLine(graphics, rectangle, (isEditedRow && this.activeTarget == Resources.StringTable.GetString664()) ? this.activeValue : App.JsonHelper.GetDouble(current2, Resources.StringTable.GetString669()), this.ToColor(this.Settings.Renk.StopSeviye), Resources.StringTable.JL() + ticketLabel + Resources.StringTable.wi(), baslangicMaliyetSeviyesi, takipZararSeviyesi, isEditedRow && this.activeTarget == Resources.StringTable.GetString664());
						}
					}
				}
			}
		}

		/// <summary>
		/// These methods attach or detach handlers on the panel's delegates; each add combines, so
		/// adding one handler twice makes it run twice.
		/// </summary>
		public void AddRowAction(Action<ChartPanel, Dictionary<string, object>, string, double> handler)
		{
			this.rowAction += handler;
		}

		public void RemoveRowAction(Action<ChartPanel, Dictionary<string, object>, string, double> handler)
		{
			this.rowAction -= handler;
		}

		public void AddTradeRequested(Action<ChartPanel, bool, double> handler)
		{
			this.TradeRequested += handler;
		}

		public void RemoveTradeRequested(Action<ChartPanel, bool, double> handler)
		{
			this.TradeRequested -= handler;
		}

		public void AddTradePanelMoved(Action<ChartPanel, Point> handler)
		{
			this.TradePanelMoved += handler;
		}

		public void RemoveTradePanelMoved(Action<ChartPanel, Point> handler)
		{
			this.TradePanelMoved -= handler;
		}

		public void AddRedrawn(Action<ChartPanel> handler)
		{
			this.Redrawn += handler;
		}

		public void AddHoverIndexChanged(Action<ChartPanel, int> handler)
		{
			this.HoverIndexChanged += handler;
		}

		public void AddObjectSelected(Action<ChartPanel, NesneAyar> handler)
		{
			this.ObjectSelected += handler;
		}

		public void AddSelectionChanged(Action<ChartPanel> handler)
		{
			this.selectionChanged += handler;
		}

		public void AddRefreshed(Action<ChartPanel> handler)
		{
			this.Refreshed += handler;
		}

		public void AddScrolled(Action<ChartPanel> handler)
		{
			this.Scrolled += handler;
		}

		public bool GetPanelVisible()
		{
			return this.TradePanel.Visible;
		}

		/// <summary>
		/// Showing the panel clamps its current location into the control again and refreshes the
		/// button texts.
		/// </summary>
		public void SetPanelVisible(bool value)
		{
			this.TradePanel.Visible = value;
			if (value)
			{
				this.PositionPanel(this.TradePanel.Location);
				this.UpdateButtonTexts();
			}
		}

		private void UpdateVolumeRange()
		{
			// The divisor is the instrument's multiplier when the formatter is scaled and the
			// multiplier is positive; otherwise it is 1. All work is skipped while it equals the
			// stored VolumeDivisor.
			Decimal divisor = (App.Formatter.IsScaled && this.Instrument != null && this.Instrument.Multiplier > 0.0) ? new Decimal(this.Instrument.Multiplier) : new Decimal(1);
			bool divisorUnchanged = divisor == this.VolumeDivisor;
			if (!divisorUnchanged)
			{
				this.VolumeDivisor = divisor;
				// IsSyncing stays true while the input is reconfigured and is reset in finally
				// even if a property setter throws.
				this.IsSyncing = true;
				try
				{
					// Minimum drops to 0 first so the new Value cannot fall below an old, larger
					// minimum. The real minimum of 0.01 × divisor is set last.
					this.VolumeInput.Minimum = new Decimal(0);
					this.VolumeInput.Maximum = 100000m * divisor;
					// The increment is 0.01 × divisor: divisor 1000 gives 10, divisor 2.5 gives
					// 0.025.
					this.VolumeInput.Increment = new Decimal(1, 0, 0, false, 2) * divisor;
					int decimalPlaces = 0;
					// Finds the fewest decimal places, up to 6, that show the increment exactly:
					// 10 needs 0 and 0.025 needs 3.
					while (decimalPlaces < 6 && Decimal.Remainder(this.VolumeInput.Increment * new Decimal(Math.Pow(10.0, (double)decimalPlaces)), new Decimal(1)) != new Decimal(0))
					{
						decimalPlaces++;
					}
					// An unscaled input always shows 2 decimals and no thousands separator.
					this.VolumeInput.DecimalPlaces = ((divisor == new Decimal(1)) ? 2 : decimalPlaces);
					this.VolumeInput.ThousandsSeparator = (divisor != new Decimal(1));
					// Volume is stored unscaled; the input shows it multiplied by the divisor and
					// capped at the maximum.
					this.VolumeInput.Value = Math.Min(this.VolumeInput.Maximum, (Decimal)this.Volume * divisor);
					this.VolumeInput.Minimum = new Decimal(1, 0, 0, false, 2) * divisor;
				}
				finally
				{
					this.IsSyncing = false;
				}
			}
		}

		/// <summary>
		/// The range is refreshed first, so reading the volume also picks up a changed instrument
		/// multiplier.
		/// </summary>
		public double GetVolume()
		{
			this.UpdateVolumeRange();
			return this.Volume;
		}

		public void SetVolume(double value)
		{
			try
			{
				// Values below 0.01 are ignored. Others are stored, scaled, and clamped into the
				// input's range before being shown.
				if (value >= 0.01)
				{
					this.Volume = value;
					this.UpdateVolumeRange();
					this.IsSyncing = true;
					this.VolumeInput.Value = Math.Max(this.VolumeInput.Minimum, Math.Min(this.VolumeInput.Maximum, (Decimal)value * this.VolumeDivisor));
					this.IsSyncing = false;
				}
			}
			catch
			{
				// Any exception is swallowed and IsSyncing is cleared so it cannot stay stuck on.
				this.IsSyncing = false;
			}
		}

		public Point GetPanelLocation()
		{
			return this.TradePanel.Location;
		}

		public void SetPanelLocation(Point value)
		{
			this.PositionPanel(value);
		}

		private void PositionPanel(Point point)
		{
			// X is kept between 2 and Width minus panel width minus 4. With Width 300 and a 120 px
			// panel, a requested X of 250 becomes 176. The inner Max keeps the lower bound when
			// the control is narrower than the panel.
			int x = Math.Max(2, Math.Min(point.X, Math.Max(2, base.Width - this.TradePanel.Width - 4)));
			// Y works the same way but keeps at least 16 px at the top.
			int y = Math.Max(16, Math.Min(point.Y, Math.Max(16, base.Height - this.TradePanel.Height - 4)));
			this.TradePanel.Location = new Point(x, y);
		}

		private void ApplyTheme()
		{
			ColorShade shade = new ColorShade();
			this.backgroundArgb = Settings.Renk.Zemin;
			shade.BaseColor = Color.FromArgb(this.backgroundArgb);
			// The background counts as dark when its weighted brightness (0.299 R, 0.587 G, 0.114
			// B) is below 128; pure black scores 0.
			bool isDarkBackground = (double)shade.BaseColor.R * 0.299 + (double)shade.BaseColor.G * 0.587 + (double)shade.BaseColor.B * 0.114 < 128.0;
			Func<int, Color> darken = shade.Shade;

			// On dark backgrounds, colours are derived from the background through Shade with
			// different amounts; on light ones, fixed greys and white are used.
			TradePanel.BackColor = isDarkBackground ? darken(34) : Color.FromArgb(246, 246, 246);
			VolumeInput.BackColor = isDarkBackground ? darken(14) : Color.White;
			VolumeInput.ForeColor = isDarkBackground ? Color.FromArgb(235, 235, 235) : Color.Black;
			GripDotColor = isDarkBackground ? darken(95) : Color.FromArgb(150, 150, 150);
			GripBorderColor = isDarkBackground ? darken(70) : Color.FromArgb(160, 160, 160);
			try
			{
				// The input's first child control gets a Win32 window theme chosen by darkness.
				// Any failure, such as creating the handle, is swallowed so theming never blocks
				// the rest.
				if (VolumeInput.Controls.Count > 0)
				{
					Control control = VolumeInput.Controls[0];
					SetWindowTheme(control.Handle, isDarkBackground ? Resources.StringTable.wj() : Resources.StringTable.wJ(), null);
					control.Invalidate();
				}
			}
			catch
			{
			}
			// Repaints the panel so the new colours show at once.
			TradePanel.Invalidate();
		}
	}

}

/*
 * Nested helpers for ChartPanel: two scales that map values to pixel rows, a collector that
 * gathers settings of visible chart objects, an applier that pushes a program's output into the
 * chart and its sub-panels, a numeric-colour converter and a style record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class ChartPanel : Control
    {
        /// <summary>
        /// ValueToY puts MaxValue at Bounds.Top + 2 and MinValue two pixels above the bottom.
        /// Example: Top 0, Height 104, range 10–20 → 15 maps to 52. MaxValue must differ from
        /// MinValue.
        /// </summary>
        private sealed class PriceAxis2
        {
            public double MinValue, MaxValue;
            public int DecimalPlaces;
            public Rectangle Bounds;
            public float ValueToY(double value) { return (float)(Bounds.Top + 2 + (MaxValue - value) / (MaxValue - MinValue) * (Bounds.Height - 4)); }
            /// <summary>
            /// Decimal places are clamped to 0–10 before they become part of the format string.
            /// </summary>
            public string FormatValue(double value) { return value.ToString(StringTable.Xf() + Math.Max(0, Math.Min(10, DecimalPlaces)), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Owner and Collected must be set before CollectVisibleSettings is called.
        /// </summary>
        private sealed class SettingsCollector
        {
            public List<NesneAyar> Collected;
            public ChartPanel Owner;

            public void CollectVisibleSettings(PNesne[] objects, bool allPanels)
            {
                if (objects == null) return;
                // Settings for the array come from groupsByArray, with ConvertToSettings supplied
                // to build them.
                List<NesneAyar> settings = Owner.groupsByArray.GetValue(objects, ConvertToSettings);
                for (int i = 0; i < settings.Count; i++)
                {
                    PNesne source = Owner.FindObject(settings[i]);
                    if (source == null) continue;
                    // Settings whose object cannot be found are skipped; without allPanels, only
                    // objects in window 0 are kept.
                    if ((allPanels || source.Pencere == 0) && Owner.IsObjectVisible(source))
                        Collected.Add(settings[i]);
                }
            }

            private List<NesneAyar> ConvertToSettings(PNesne[] objects)
            {
                var settings = new List<NesneAyar>();
                foreach (PNesne item in objects)
                {
                    NesneAyar setting = Owner.CreateSetting(item);
                    if (setting != null) settings.Add(setting);
                }
                return settings;
            }
        }

        private sealed class OutputApplier
        {
            public ChartPanel Chart;
            public object Source;
            public ProgramCikti Output;

            /// <summary>
            /// Each Ayar row uses index 0 as setting id, index 2 as value and index 3 as panel key.
            /// A non-zero key goes to the matching panel, or to AddPoint when no panel has it.
            /// </summary>
            public void ApplyOutput()
            {
                if (Output.Ayar.Length > 0)
                {
                    foreach (double[] setting in Output.Ayar)
                    {
                        if (setting.Length > 3 && setting[3] != 0d)
                        {
                            ChartPanel panel = Chart.FindPanelByKey((long)setting[3]);
                            if (panel != null)
                            {
                                panel.ApplySetting((int)setting[0], setting[2]);
                                panel.Invalidate();
                            }
                            else Chart.AddPoint((long)setting[3], setting);
                        }
                        else Chart.ApplySetting((int)setting[0], setting[2]);
                    }
                    // Repaint and Refreshed happen once, after all rows are applied.
                    Chart.Invalidate();
                    Chart.RaiseRefreshed();
                }
                if (Output.KullaniciYaz.Length > 0 || Output.KullaniciSil.Length > 0)
                    Chart.ApplyProgramOutput(Output);
                // A comment is shown as status text only when Source is not a string.
                if (Output.Yorum != null && !(Source is string))
                {
                    Chart.StatusText = Output.Yorum;
                    Chart.Invalidate();
                }
                foreach (GrafikOlayi item in Output.Giden)
                    Chart.NotifyCommand(item.Id, item.Updater, item.D, item.S, null);
                // The symbol request is raised only if a handler is attached.
                if (Output.SembolIstek != null && Chart.TextRequested != null)
                    Chart.TextRequested(Chart, Output.SembolIstek, Output.TfIstek);
            }
        }

        private sealed class ColorValue
        {
            public double Value;

            public int ToArgb2()
            {
                // The value is truncated to int, and its low three bytes are read as red, green
                // and blue, with alpha always 255. Example: 255 → pure red.
                int value = (int)Value;
                return Color.FromArgb(255, value & 255, value >> 8 & 255, value >> 16 & 255).ToArgb();
            }
        }

        /// <summary>
        /// Same mapping and margins as PriceAxis2.ValueToY.
        /// </summary>
        private sealed class LinearScale
        {
            public Rectangle Bounds;
            public double Min, Max;
            public float ValueToY(double value) { return (float)(Bounds.Top + 2 + (Max - value) / (Max - Min) * (Bounds.Height - 4)); }
        }

        private struct DrawStyle
        {
            public float LineWidth;
            public string Label;
            public Color ForeColor;
            public Color BackColor;
        }
    }
}

/*
 * Shows a two-column field/value grid for one bar of a chart's series, followed by that chart's
 * indicator rows, and keeps a list of parameterless callbacks that are raised when the header
 * bar's close handler fires. Subscribers are added and removed through lock-free compare-exchange
 * loops on one delegate field. ShowDetails rebuilds the grid rows only when the row count changes
 * and otherwise rewrites cell texts in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Hosting;
using Resources;
using ZalvaRa.Terminal;

namespace Charting
{
    public class DetailsPanel : Panel
    {
        /// <summary>
        /// Multicast delegate of subscribers. The add and remove methods replace it as a whole and
        /// never change it in place.
        /// </summary>
        private Action refreshed;

        /// <summary>
        /// Combines from the value last read and publishes only if the field still holds it. If
        /// another thread swapped the field in between, CompareExchange returns the newer value and
        /// the loop combines again from that, so concurrent adds are not lost.
        /// </summary>
        public void AddRefreshedHandler(Action handler)
        {
            Action current = refreshed;
            Action previous;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref refreshed, (Action)Delegate.Combine(previous, handler), previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Uses the same retry loop as the add method, with Delegate.Remove. Removing a handler
        /// that is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveRefreshedHandler(Action handler)
        {
            Action current = refreshed;
            Action previous;
            do
            {
                previous = current;
                current = Interlocked.CompareExchange(ref refreshed, (Action)Delegate.Remove(previous, handler), previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Two columns 110 and 120 pixels wide, with the value column right-aligned.
        /// </summary>
        private readonly ReportGrid grid = ReportGrid.Build(StringTable.GetGridName(), new ColumnSpec[2]
        {
            ColumnSpec.Create(StringTable.GetFieldColumnText(), 110),
            ColumnSpec.CreateRightAligned(StringTable.GetValueColumnText(), 120)
        });

        private readonly HeaderBar historyButton = new HeaderBar
        {
            Text = Translations.Translate(StringTable.GetString217())
        };

        public DetailsPanel()
        {
            Action value = null;
            // With the header hidden and sorting off, rows stay in the order ShowDetails builds
            // them.
            grid.HeaderStyle = ColumnHeaderStyle.None;
            grid.Sortable = false;
            Controls.Add(grid);
            Controls.Add(historyButton);
            HeaderBar hb = historyButton;
            // value is always null at this point, so the header bar's close handler is always
            // RaiseRefreshed.
            if (value == null)
            {
                value = RaiseRefreshed;
            }
            hb.AddCloseHandler(value);
        }

        /// <summary>
        /// Clears the grid when there is no bar to show. An out-of-range index falls back to the
        /// last bar: with 50 bars, an index of -1 or 50 shows bar 49.
        /// </summary>
        public void ShowDetails(ChartPanel tab, int selectedIndex)
        {
            if (tab == null || tab.Series == null || tab.Series.Bars.Count == 0)
            {
                grid.Items.Clear();
                return;
            }
            if (selectedIndex < 0 || selectedIndex >= tab.Series.Bars.Count)
            {
                selectedIndex = tab.Series.Bars.Count - 1;
            }
            Candle tick = tab.Series.Bars[selectedIndex];
            Instrument instrumentInfo = tab.Instrument;
            // Ts is read as Unix milliseconds and then shown in local time.
            DateTime start = TimeFrames.FromUnixMs(tick.Ts);
            DateTime dateTime = start.ToLocalTime();
            // Prices use the instrument's own formatting when there is one, otherwise
            // invariant-culture text.
            Func<double, string> format = delegate(double v)
            {
                return (instrumentInfo == null) ? v.ToString(CultureInfo.InvariantCulture) : instrumentInfo.FormatPrice(v);
            };
            // Nine fixed rows, the first being the chart title. The spread row shows a value only
            // when the instrument has a positive Volume.
            string[][] itemsArray = new string[9][]
            {
                new string[2] { tab.GetTitle(), StringTable.GetString18() },
                new string[2]
                {
                    Translations.Translate(StringTable.GetServerTimeLabel()),
                    dateTime.ToString(StringTable.GetMillisTimeFormat())
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetString4()),
                    dateTime.ToString(StringTable.GetDetailTimeFormat())
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetOpenLabel()),
                    format(tick.O)
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetHighLabel()),
                    format(tick.H)
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetLowLabel()),
                    format(tick.L)
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetString12()),
                    format(tick.C)
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetVolumeLabel()),
                    tick.V.ToString(CultureInfo.InvariantCulture)
                },
                new string[2]
                {
                    Translations.Translate(StringTable.GetString3()),
                    (instrumentInfo != null && instrumentInfo.Volume > 0.0) ? instrumentInfo.SpreadPoints.ToString(CultureInfo.InvariantCulture) : StringTable.GetString18()
                }
            };
            List<string[]> list = new List<string[]>(itemsArray);
            // Indicator rows follow the fixed rows, so the total row count depends on the chart's
            // indicators.
            list.AddRange(tab.GetIndicatorValues(selectedIndex));
            itemsArray = list.ToArray();
            // Rows are recreated only when the count differs. The in-place pass below never
            // touches ForeColor, so the blue title row set here stays blue across later updates.
            if (grid.Items.Count != itemsArray.Length)
            {
                grid.BeginUpdate();
                grid.Items.Clear();
                string[][] array = itemsArray;
                for (int i = 0; i < array.Length; i++)
                {
                    string[] itemArray = array[i];
                    grid.Items.Add(new ListViewItem(itemArray)
                    {
                        UseItemStyleForSubItems = true
                    });
                }
                grid.EndUpdate();
                grid.Items[0].ForeColor = Color.Blue;
            }
            // Each cell is compared before it is assigned, so text that has not changed is not
            // written again.
            for (int j = 0; j < itemsArray.Length; j++)
            {
                ListViewItem item = grid.Items[j];
                if (item.Text != itemsArray[j][0])
                {
                    item.Text = itemsArray[j][0];
                }
                if (item.SubItems[1].Text != itemsArray[j][1])
                {
                    item.SubItems[1].Text = itemsArray[j][1];
                }
            }
        }

        /// <summary>
        /// Invokes every current subscriber in order, and does nothing when there are none.
        /// </summary>
        private void RaiseRefreshed()
        {
            if (refreshed != null)
            {
                refreshed();
            }
        }
    }
}

using System.Windows.Forms;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class MainForm
    {
        /// <summary>
        /// Keeps the indicator whose settings a chart click asked for, and finds the timeframe
        /// box of that chart's timeframe in a settings form.
        /// </summary>
        private sealed class GaugeCapture
        {
            public ActionContext Parent;
            public ChartPanel Chart;
            public GostergeAyar Selected;

            public void Capture(GostergeAyar gauge)
            {
                Selected = gauge;
            }

            public bool IsTarget(CheckBox box)
            {
                return box.Tag as string == Chart.Settings.Tf;
            }
        }
    }
}

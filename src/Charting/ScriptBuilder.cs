/*
 * Builds the source text of a new simple moving average indicator, with the language chosen by the
 * extension. The C# extension gets a C# class. Every other extension gets MQL text, and an exact
 * MQL5 match adds the MQL5-only lines. ReplacementMap calls BuildScript once per language while
 * the type initializes, which yields three sample files named SampleName plus each extension.
 */
using System.Collections.Generic;
using System.Linq;
using Resources;

namespace Charting
{
    /// <summary>
    /// Source text of new custom indicators: a simple moving average of the close in MQL5, MQL4
    /// or C#, chosen by the file extension, and the sample files put into the indicator folder.
    /// </summary>
    public static class ScriptBuilder
    {
        /// <summary>
        /// The C# sample's class name comes from this after the letter/digit filter: "Sample Moving
        /// Average" becomes SampleMovingAverage.
        /// </summary>
        private const string SampleName = "Sample Moving Average";

        /// <summary>Sample indicator files (name, text); the folder gets those it lacks.</summary>
        public static readonly List<KeyValuePair<string, string>> ReplacementMap = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(SampleName + global::App.FileExtensions.Mql5, BuildScript(SampleName, global::App.FileExtensions.Mql5)),
            new KeyValuePair<string, string>(SampleName + global::App.FileExtensions.Mql4, BuildScript(SampleName, global::App.FileExtensions.Mql4)),
            new KeyValuePair<string, string>(SampleName + global::App.FileExtensions.CSharp, BuildScript(SampleName, global::App.FileExtensions.CSharp))
        };

        /// <summary>
        /// The name goes raw into the header comment, and for C# also into the class name and the
        /// ShortName string literal. Both outputs are the same loop: each bar's average is the sum
        /// of Period closes divided by Period, so Period 3 with closes 1, 2, 3 gives 2.
        /// </summary>
        public static string BuildScript(string name, string extension)
        {
            if (extension == global::App.FileExtensions.CSharp)
            {
                // Only letters and digits make the class name, which may not start with a digit.
                string className = new string(name.Where(char.IsLetterOrDigit).ToArray());
                // If nothing is left (a name of only punctuation or spaces), or the result starts
                // with a digit, the name is not a valid identifier, so it gets a prefix: "3 Line"
                // becomes 3Line, then Indicator3Line.
                if (className.Length == 0 || char.IsDigit(className[0]))
                {
                    className = "Indicator" + className;
                }
                // Backslashes are doubled before quotes are escaped. In the other order, the
                // backslash added for each quote would be doubled again. With a"b the literal
                // becomes a\"b. The generated loop starts at max(Period-1, prevCalculated-1). On
                // the first call with Period 14 it starts at bar 13, the first bar with 14 closes.
                // Later calls redo the last calculated bar onward.
                return "// " + name + extension + "\n" +
                    "using System;\nusing ZalvaRa.Ea;\n\n" +
                    "[EaMain]\npublic class " + className + " : Indicator\n{\n" +
                    "    [Input(\"Period\")] public int Period = 14;\n" +
                    "    private IndicatorBuffer average;\n\n" +
                    "    public override int OnInit()\n    {\n" +
                    "        ShortName = \"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + " (\" + Period + \")\";\n" +
                    "        average = AddPlot(\"Average\", DrawType.Line, \"#1E90FF\");\n" +
                    "        return INIT_SUCCEEDED;\n    }\n\n" +
                    "    public override int OnCalculate(int ratesTotal, int prevCalculated, IndicatorData data)\n    {\n" +
                    "        for (int i = Math.Max(Period - 1, prevCalculated - 1); i < ratesTotal; i++)\n        {\n" +
                    "            double sum = 0;\n" +
                    "            for (int k = 0; k < Period; k++) sum += data.Close[i - k];\n" +
                    "            average[i] = sum / Period;\n        }\n" +
                    "        return ratesTotal;\n    }\n}\n";
            }
            // MQL5 declares the plot count and line type as properties. MQL4 sets the line style
            // with SetIndexStyle in OnInit instead.
            bool mql5 = extension == global::App.FileExtensions.Mql5;
            // ArraySetAsSeries(false) makes index 0 the oldest bar, so close[i - k] reaches back k
            // bars, as in the C# version.
            return "//+------------------------------------------------------------------+\n" +
                "//| " + name + extension + "\n" +
                "//+------------------------------------------------------------------+\n" +
                "#property indicator_chart_window\n" +
                "#property indicator_buffers 1\n" +
                (mql5 ? "#property indicator_plots 1\n#property indicator_type1 DRAW_LINE\n" : "") +
                "#property indicator_color1 DodgerBlue\n\n" +
                "input int Period = 14;\n\n" +
                "double Average[];\n\n" +
                "int OnInit()\n{\n" +
                "   SetIndexBuffer(0, Average);\n" +
                (mql5 ? "" : "   SetIndexStyle(0, DRAW_LINE);\n") +
                "   return(INIT_SUCCEEDED);\n}\n\n" +
                "int OnCalculate(const int rates_total, const int prev_calculated, const datetime &time[], const double &open[],\n" +
                "                const double &high[], const double &low[], const double &close[], const long &tick_volume[],\n" +
                "                const long &volume[], const int &spread[])\n{\n" +
                "   ArraySetAsSeries(Average, false);\n" +
                "   ArraySetAsSeries(close, false);\n" +
                "   for(int i = MathMax(Period - 1, prev_calculated - 1); i < rates_total; i++)\n   {\n" +
                "      double sum = 0;\n" +
                "      for(int k = 0; k < Period; k++) sum += close[i - k];\n" +
                "      Average[i] = sum / Period;\n   }\n" +
                "   return(rates_total);\n}\n";
        }
    }
}

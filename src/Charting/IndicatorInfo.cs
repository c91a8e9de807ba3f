namespace Charting
{
    /// <summary>
    /// One entry of the indicator catalog: a key, a display name, a group, whether it draws in its
    /// own sub-pane, the names of its output lines, and an optional fixed lower and upper bound.
    /// </summary>
    public class IndicatorInfo
    {
        public string Key;
        public string Name;
        public string Category;
        public bool SeparatePane;
        public string[] LineNames;
        public double? Min;
        public double? Max;

        public IndicatorInfo(string key, string name, string category, bool separatePane, string[] lineNames, double? min, double? max)
        {
            Key = key;
            Name = name;
            Category = category;
            SeparatePane = separatePane;
            LineNames = lineNames;
            Min = min;
            Max = max;
        }

        /// <summary>Labels for the colour rows of the settings dialog: one per output line.</summary>
        public string[] ColorLabels
        {
            get { return LineNames; }
        }

        /// <summary>Sub-pane indicators get a levels tab in the settings dialog.</summary>
        public bool HasLevels
        {
            get { return SeparatePane; }
        }
    }
}

namespace Charting
{
    /// <summary>
    /// A closed trade drawn on the chart: a dashed line from its open to its close, with a
    /// tooltip shown when the pointer rests on either end.
    /// </summary>
    public class ChartRow
    {
        public string Symbol;
        public string OrderId;
        public bool IsSell;
        public long OpenTime;
        public long CloseTime;
        public double OpenPrice;
        public double ClosePrice;
        public string Tooltip;
    }
}

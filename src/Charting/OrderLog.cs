namespace Charting
{
    /// <summary>
    /// Where TradeForm reports each order it sent: the description, the error (null on
    /// success) and the time the request took in milliseconds. The main window implements it.
    /// </summary>
    public interface OrderLog
    {
        void ReportOrderResult(string description, string error, int elapsedMs);
    }
}

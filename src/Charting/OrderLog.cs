namespace Charting
{
    /// <summary>
    /// Where TradeForm reports each order it sent: the description, the error (null on
    /// success) and the time the request took in milliseconds. The main window implements it.
    /// </summary>
    public interface OrderLog
    {
        void NotifyUser(string text, string detail, int code);
    }
}

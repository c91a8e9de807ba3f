namespace Charting
{
    public partial class MainForm
    {
        /// <summary>Keeps the last message the main window reported while it is attached.</summary>
        private sealed class MessageCapture
        {
            public ActionContext Parent;
            public string Message;

            public void Capture(string message)
            {
                Message = message;
            }
        }
    }
}

/*
 * Panel that paints through a double buffer and repaints in full whenever it is resized.
 */
using System.Windows.Forms;

namespace Charting
{
    internal class BufferedPanel : Panel
    {
        public BufferedPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }
    }
}

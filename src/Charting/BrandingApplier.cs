using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Charting
{
    /// <summary>
    /// Gives a window the broker's icons: the large one for the task bar and Alt+Tab and the
    /// small one for the caption. Returns a short report of what was applied.
    /// </summary>
    public static class BrandingApplier
    {
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static string Apply(Form form, ServerBranding branding)
        {
            Icon big = branding.CreateIcon(48);
            Icon small = branding.CreateIcon(16);
            if (big == null || small == null)
            {
                return "no icon";
            }
            // The icons must outlive the window, which keeps only their handles.
            form.Disposed += delegate { big.Dispose(); small.Dispose(); };
            if (form.IsHandleCreated)
            {
                SendMessage(form.Handle, WM_SETICON, (IntPtr)ICON_BIG, big.Handle);
                SendMessage(form.Handle, WM_SETICON, (IntPtr)ICON_SMALL, small.Handle);
            }
            return "big " + big.Width + "x" + big.Height + ", small " + small.Width + "x" + small.Height + (form.IsHandleCreated ? "" : ", window not created");
        }
    }
}

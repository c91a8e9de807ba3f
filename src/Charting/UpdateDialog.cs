using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using App;

namespace Charting
{
    /// <summary>
    /// Tells of a newer version: its number, date, size, notes and checksum, with a link to get it.
    /// The one update notice: the version check and the main window's release-notes preview both show it.
    /// </summary>
    public class UpdateDialog : Form
    {
        public UpdateDialog(Updater.UpdateInfo info)
        {
            Text = Translations.Translate("New version available");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(440, 250);
            string details = Translations.Translate("Version") + ": " + info.version + " (" + Updater.CurrentVersion() + ")"
                + (info.date.Length > 0 ? "\r\n" + Translations.Translate("Date") + ": " + info.date : string.Empty)
                + (info.size > 0 ? "\r\n" + Translations.Translate("Size") + ": " + (info.size / 1048576.0).ToString("0.0") + " MB" : string.Empty)
                + (info.sha256.Length > 0 ? "\r\nSHA-256: " + info.sha256 : string.Empty);
            Controls.Add(new Label { Text = details, Bounds = new Rectangle(14, 12, 412, 70) });
            Controls.Add(new TextBox { Text = info.notes, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(14, 86, 412, 110) });
            var link = new LinkLabel { Text = info.Url, AutoSize = false, Bounds = new Rectangle(14, 214, 320, 20) };
            link.LinkClicked += (s, e) => Process.Start(info.Url);
            var close = new Button { Text = Translations.Translate("Close"), DialogResult = DialogResult.OK, Bounds = new Rectangle(346, 210, 80, 26) };
            Controls.Add(link);
            Controls.Add(close);
            AcceptButton = CancelButton = close;
        }
    }
}

/*
 * A fixed dialog that lists entries from the account info in a sortable list, with a status line
 * and buttons for new, capture and close. LoadEntries fetches on a thread-pool thread and fills
 * the list on the dialog's thread, showing progress, an error or a row count. New opens SubmitForm
 * and reloads only when that form returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    public class HistoryDialog : Form
    {
        private readonly ApiSession session;
        private readonly SortableListView list = new SortableListView { Dock = DockStyle.Fill };
        /// <summary>
        /// This text and the close button's text are replaced with translated labels in the
        /// constructor.
        /// </summary>
        private readonly Button newButton = new Button { Text = StringTable.GetString18(), AutoSize = true };
        private readonly Button closeButton = new Button { Text = StringTable.GetString18(), AutoSize = true };
        private readonly Label statusLabel = new Label { Dock = DockStyle.Bottom, Height = 20, Padding = new Padding(12, 0, 12, 0), ForeColor = ThemeManager.Palette.MutedText };

        public HistoryDialog(ApiSession session)
        {
            this.session = session;
            Text = Translations.Translate(StringTable.xB());
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 340);
            Font = new Font(StringTable.GetString13(), 9f);
            BackColor = ThemeManager.Palette.Surface;

            newButton.Text = Translations.Translate(StringTable.GetString188()) + StringTable.he();
            closeButton.Text = Translations.Translate(StringTable.GetString12());

            // The five columns must stay in step with LoadEntries: item text first, then four
            // sub-items in this order.
            list.Columns.Add(Translations.Translate(StringTable.mM()), 90);
            list.Columns.Add(Translations.Translate(StringTable.TU()), 190);
            list.Columns.Add(Translations.Translate(StringTable.eP()), 70);
            list.Columns.Add(Translations.Translate(StringTable.QZ()), 90, HorizontalAlignment.Right);
            list.Columns.Add(Translations.Translate(StringTable.mY()), 60);

            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 42, Padding = new Padding(10, 8, 10, 8) };
            newButton.Location = new Point(12, 8);
            buttonPanel.Controls.Add(newButton);
            closeButton.Click += delegate { Close(); };
            closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Button captureButton = ScreenCapture.CreateCaptureButton(this, () => StringTable.dg(), Translations.Translate(StringTable.GetString182()), null);
            captureButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // Keeps the right-anchored buttons in place: close sits 12 px from the right edge, and
            // capture sits 8 px left of close.
            buttonPanel.Resize += delegate { closeButton.Location = new Point(buttonPanel.Width - closeButton.Width - 12, 8); captureButton.Location = new Point(closeButton.Left - captureButton.Width - 8, 8); };
            buttonPanel.Controls.Add(closeButton);
            buttonPanel.Controls.Add(captureButton);
            // The fill list is added first, so it takes the space left after the bottom-docked
            // status label and button panel, which ends up lowest.
            Controls.Add(list);
            Controls.Add(statusLabel);
            Controls.Add(buttonPanel);
            newButton.Click += delegate { OpenSubmitForm(); };
            // Places the close button for the initial width, then starts the first load.
            Load += delegate { closeButton.Location = new Point(buttonPanel.Width - closeButton.Width - 12, 8); LoadEntries(); };
        }

        private void LoadEntries()
        {
            statusLabel.Text = Translations.Translate(StringTable.sS()) + StringTable.he();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                Dictionary<string, object> data = null; string error = null;
                try { data = session.GetAccountInfo(); } catch (Exception ex) { error = ex.Message; }
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    // On error the old rows stay in place, and the message is shown in the error
                    // colour.
                    if (error != null) { statusLabel.ForeColor = ThemeManager.Palette.Error; statusLabel.Text = error; return; }
                    // Restores the normal colour after an earlier error, and replaces old rows
                    // only on success.
                    statusLabel.ForeColor = ThemeManager.Palette.MutedText; list.Items.Clear();
                    foreach (var entry in JsonHelper.AsArray(JsonHelper.GetValue(data, StringTable.aHf()))) {
                        var row = JsonHelper.AsDictionary(entry); if (row == null) continue;
                        var item = new ListViewItem(JsonHelper.GetString(row, StringTable.agv()));
                        item.SubItems.Add(JsonHelper.GetString(row, StringTable.dn()));
                        // Type column: one of two translated labels, chosen by whether the field
                        // equals one fixed value.
                        item.SubItems.Add(JsonHelper.GetString(row, StringTable.Mz()) == StringTable.GetString166() ? Translations.Translate(StringTable.xb()) : Translations.Translate(StringTable.xC()));
                        item.SubItems.Add(Formatter.FormatNumber(JsonHelper.GetDouble(row, StringTable.Mb())));
                        string status = JsonHelper.GetString(row, StringTable.mc());
                        // Status column: one label for a matching status; otherwise a second label
                        // if the boolean flag is set, else the default text.
                        item.SubItems.Add(status == StringTable.GetString4821() ? Translations.Translate(StringTable.Ta()) : (JsonHelper.GetBool(row, StringTable.OG()) ? Translations.Translate(StringTable.Rf()) : StringTable.GetString18()));
                        // Rows with that flag set are shown in bold.
                        if (JsonHelper.GetBool(row, StringTable.OG())) item.Font = new Font(list.Font, FontStyle.Bold);
                        list.Items.Add(item);
                    }
                    // Status ends with the number of rows actually added, since rows that are not
                    // objects are skipped.
                    statusLabel.Text = Translations.Translate(StringTable.xB()) + StringTable.ds() + list.Items.Count;
                });
            });
        }

        private void OpenSubmitForm()
        {
            // The form is disposed after closing, and the list reloads only after an OK result.
            using (var form = new SubmitForm(session))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    LoadEntries();
            }
        }
    }
}

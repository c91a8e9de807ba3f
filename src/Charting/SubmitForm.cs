/*
 * Dialog that collects the account type, virtual balance and leverage and sends them through
 * session.QueryItems on a pool thread. The result is then reported on the UI thread. While a
 * request runs the submit button is disabled. On failure the exception message shows in red and
 * the dialog stays open for another try. On success DialogResult becomes OK, after a notice in the
 * live case. Escape or the Cancel button closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>
    /// Asks the server for a new account: a demo one with the chosen virtual balance, or a live
    /// one, which waits for the broker's approval. Closes with OK once the server took it.
    /// </summary>
    public class SubmitForm : Form
    {
        private readonly ApiSession session;
        private readonly RadioButton demo = new RadioButton { AutoSize = true, Checked = true };
        private readonly RadioButton live = new RadioButton { AutoSize = true };
        /// <summary>
        /// Range 100 to 10,000,000, default 10,000, stepping by 1000. It is only read for demo
        /// requests.
        /// </summary>
        private readonly NumericUpDown balance = new NumericUpDown { Minimum = 100, Maximum = 10000000, Increment = 1000, Value = 10000, ThousandsSeparator = true, Width = 120 };
        private readonly NumericUpDown leverage = new NumericUpDown { Minimum = 1, Maximum = 1000, Value = 100, Width = 120 };
        private readonly Label statusLabel = new Label { AutoSize = false, Height = 36 };
        private readonly Button submitButton = new Button { AutoSize = true };

        public SubmitForm(ApiSession session)
        {
            this.session = session;
            Text = Translations.Translate("New account");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 210);
            Font = new Font(StringTable.GetString13(), 9f);
            demo.Text = Translations.Translate("Demo");
            live.Text = Translations.Translate("Live");
            demo.Location = new Point(16, 14);
            live.Location = new Point(120, 14);
            // Selecting Live unchecks Demo, which fires this handler and disables the balance.
            // Selecting Demo again re-enables it.
            demo.CheckedChanged += delegate { balance.Enabled = demo.Checked; };
            Label balanceLabel = new Label { Text = Translations.Translate("Virtual balance"), Location = new Point(16, 52), AutoSize = true };
            balance.Location = new Point(180, 48);
            Label leverageLabel = new Label { Text = Translations.Translate("Leverage"), Location = new Point(16, 84), AutoSize = true };
            leverage.Location = new Point(180, 80);
            statusLabel.Location = new Point(16, 114);
            statusLabel.Width = 308;
            submitButton.Text = Translations.Translate("Submit request");
            submitButton.Location = new Point(16, 166);
            submitButton.Click += delegate { Submit(); };
            Button cancelButton = new Button { Text = Translations.Translate("Cancel"), AutoSize = true, DialogResult = DialogResult.Cancel };
            cancelButton.Location = new Point(240, 166);
            // Escape clicks this button, and its DialogResult of Cancel closes the dialog.
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { demo, live, balanceLabel, balance, leverageLabel, leverage, statusLabel, submitButton, cancelButton });
        }

        private void Submit()
        {
            // All control values are read here on the UI thread, before queuing, so the worker
            // never touches a control.
            bool isDemo = demo.Checked;
            string type = isDemo ? StringTable.GetString166() : StringTable.Tw();
            // A live request always sends 0 as the amount. The leverage decimal is cast to int,
            // e.g. 100 becomes 100.
            double amount = isDemo ? (double)balance.Value : 0;
            int ratio = (int)leverage.Value;
            // Blocks a second request while one is pending. Both outcomes re-enable it.
            submitButton.Enabled = false;
            statusLabel.ForeColor = SystemColors.ControlText;
            statusLabel.Text = Translations.Translate("Sending") + StringTable.he();
            // The request runs on a pool thread; the answer is shown back on the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                string error = null;
                // Any exception becomes a message string, which is shown instead of the dialog
                // closing.
                try { session.QueryItems(type, amount, ratio); } catch (Exception ex) { error = ex.Message; }
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    submitButton.Enabled = true;
                    if (error != null)
                    {
                        statusLabel.ForeColor = Color.Firebrick;
                        statusLabel.Text = error;
                        return;
                    }
                    if (!isDemo)
                    {
                        MessageDialogs.Show(this, Translations.Translate("Your live account request was submitted and is awaiting approval."));
                    }
                    // Setting DialogResult on a dialog shown with ShowDialog closes it and returns
                    // OK to the caller.
                    DialogResult = DialogResult.OK;
                });
            });
        }
    }
}

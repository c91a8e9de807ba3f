/*
 * The wallet dialog: a deposit tab, a withdrawal tab and a history tab. Each request tab checks
 * its fields on the UI thread, then Send runs the session call on the thread pool and marshals the
 * outcome back through UiDispatch.BeginInvokeSafe, reloading the history after a success.
 * LoadRecords runs when the form loads and after each successful request, replacing the whole
 * list. A chosen receipt is kept as Base64 in a field that the deposit request reads when it is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>
    /// The wallet: deposit and withdrawal requests to the broker, and the list of earlier
    /// requests. Each request waits for the broker's approval.
    /// </summary>
    public class RecordDialog : Form
    {
        /// <summary>
        /// The values are cast to tab indexes, so their order must match the order the pages are
        /// added: deposit, withdrawal, history.
        /// </summary>
        public enum TabKind { Primary, Secondary, Records }

        /// <summary>
        /// 3 MiB, that is 3,145,728 bytes.
        /// </summary>
        private const long MaxReceiptBytes = 3 * 1024 * 1024;

        private readonly ApiSession session;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ListView records = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private readonly Label statusLabel = new Label { Dock = DockStyle.Bottom, Height = 22, Padding = new Padding(8, 0, 8, 0), TextAlign = ContentAlignment.MiddleLeft };
        /// <summary>
        /// Null until a file is chosen; a new choice replaces it, and a submit does not clear it.
        /// </summary>
        private string receipt;

        // The fields of a record, in column order.
        private static readonly string[] RecordKeys = { StringTable.GetString1981(), StringTable.GetString1983(), StringTable.GetString1984(), StringTable.GetString1986(), StringTable.GetString1987(), StringTable.GetString1311() };

        public RecordDialog(ApiSession session, TabKind kind)
        {
            this.session = session;
            Text = Translations.Translate("Wallet");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 360);
            Font = new Font(StringTable.GetString13(), 9f);

            TextBox depositNote = new TextBox();
            NumericUpDown depositAmount = AmountBox();
            Button receiptButton = new Button { Text = Translations.Translate("Choose file"), AutoSize = true };
            Label receiptLabel = new Label { AutoSize = true };
            receiptButton.Click += delegate { ChooseReceipt(receiptLabel); };
            FlowLayoutPanel receiptRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            receiptRow.Controls.Add(receiptButton);
            receiptRow.Controls.Add(receiptLabel);
            TextBox depositMethod = new TextBox();
            tabs.TabPages.Add(BuildRequestPage(Translations.Translate("Deposit"), delegate
            {
                // NumericUpDown's minimum is 0 by default, so this rejects an amount left at zero.
                if (depositAmount.Value <= 0) { ShowStatus(Translations.Translate("Enter a valid amount"), true); return; }
                // The decimal amount is sent as a double; the receipt may still be null when no
                // file was chosen.
                Send(() => session.SubmitTransaction((double)depositAmount.Value, depositMethod.Text, depositNote.Text, receipt), "Deposit request submitted — awaiting approval.");
            }, new KeyValuePair<string, Control>[]
            {
                Row("Amount", depositAmount), Row("Method", depositMethod), Row("Receipt", receiptRow), Row("Comment", depositNote)
            }));

            NumericUpDown withdrawalAmount = AmountBox();
            TextBox withdrawalMethod = new TextBox();
            TextBox bank = new TextBox(), address = new TextBox(), holder = new TextBox(), withdrawalNote = new TextBox();
            tabs.TabPages.Add(BuildRequestPage(Translations.Translate("Withdrawal"), delegate
            {
                if (withdrawalAmount.Value <= 0) { ShowStatus(Translations.Translate("Enter a valid amount"), true); return; }
                // The address is the only required text field; the bank, address and holder are
                // trimmed, the comment is sent as typed.
                if (address.Text.Trim().Length == 0) { ShowStatus(Translations.Translate("Withdrawal address/account required"), true); return; }
                Send(() => session.SubmitDetailedTransaction((double)withdrawalAmount.Value, withdrawalMethod.Text, bank.Text.Trim(), address.Text.Trim(), holder.Text.Trim(), withdrawalNote.Text), "Withdrawal request submitted — awaiting approval.");
            }, new KeyValuePair<string, Control>[]
            {
                Row("Amount", withdrawalAmount), Row("Method", withdrawalMethod), Row("Bank", bank), Row("IBAN / address", address), Row("Account holder", holder), Row("Comment", withdrawalNote)
            }));

            foreach (string column in new[] { "Time", "Type", "Method", "Amount", "Balance", "Comment" })
            {
                // Headers are translated from English keys; the columns must stay in the order of
                // RecordKeys, which fills them.
                records.Columns.Add(Translations.Translate(column), column == "Comment" ? 140 : 80);
            }
            TabPage recordPage = new TabPage(Translations.Translate("History"));
            recordPage.Controls.Add(records);
            tabs.TabPages.Add(recordPage);
            tabs.SelectedIndex = (int)kind;

            Controls.Add(tabs);
            Controls.Add(statusLabel);
            // History is fetched when the form loads, not in the constructor.
            Load += delegate { LoadRecords(); };
        }

        /// <summary>Puts one record at the top of the list.</summary>
        public void AddRecord(Dictionary<string, object> record)
        {
            // The first key fills the item text and the others its sub-items, one per column.
            ListViewItem item = new ListViewItem(FormatField(record, RecordKeys[0]));
            for (int i = 1; i < RecordKeys.Length; i++)
            {
                item.SubItems.Add(FormatField(record, RecordKeys[i]));
            }
            records.Items.Insert(0, item);
        }

        private static string FormatField(Dictionary<string, object> record, string key)
        {
            object value = JsonHelper.GetValue(record, key);
            // Numeric values are converted with the invariant culture and formatted by
            // Formatter.FormatNumber; everything else goes through Convert.ToString.
            return value is double || value is int || value is long || value is decimal
                ? Formatter.FormatNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture))
                : Convert.ToString(value, CultureInfo.InvariantCulture) ?? StringTable.GetString18();
        }

        private static KeyValuePair<string, Control> Row(string label, Control control)
        {
            return new KeyValuePair<string, Control>(label, control);
        }

        private static NumericUpDown AmountBox()
        {
            return new NumericUpDown { Maximum = 100000000, DecimalPlaces = 2, ThousandsSeparator = true, Width = 140 };
        }

        private TabPage BuildRequestPage(string title, Action submit, KeyValuePair<string, Control>[] rows)
        {
            // The table fills row by row across two columns, so each label lands on the left with
            // its control beside it.
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(12), AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (KeyValuePair<string, Control> row in rows)
            {
                table.Controls.Add(new Label { Text = Translations.Translate(row.Key), AutoSize = true, Anchor = AnchorStyles.Left });
                row.Value.Anchor = AnchorStyles.Left;
                // Only text boxes are widened; the amount box keeps its own width and the receipt
                // row its automatic size.
                if (row.Value is TextBox) row.Value.Width = 300;
                table.Controls.Add(row.Value);
            }
            Button send = new Button { Text = Translations.Translate("Submit request"), AutoSize = true };
            send.Click += delegate { submit(); };
            // An empty label takes the label column so the submit button sits under the input
            // fields.
            table.Controls.Add(new Label());
            table.Controls.Add(send);
            TabPage page = new TabPage(title);
            page.Controls.Add(table);
            return page;
        }

        private void ChooseReceipt(Label nameLabel)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = Translations.Translate("Receipt") })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // The size is checked before reading, so a file over 3 MiB is never loaded.
                if (new FileInfo(dialog.FileName).Length > MaxReceiptBytes)
                {
                    ShowStatus(Translations.Translate("File too large (max 3 MB)"), true);
                    return;
                }
                // The whole file is held as Base64 text.
                receipt = Convert.ToBase64String(File.ReadAllBytes(dialog.FileName));
                nameLabel.Text = Path.GetFileName(dialog.FileName);
            }
        }

        private void ShowStatus(string text, bool error)
        {
            // Errors are shown in red, other messages in the normal text colour.
            statusLabel.ForeColor = error ? Color.Firebrick : SystemColors.ControlText;
            statusLabel.Text = text;
        }

        /// <summary>Sends a request off the UI thread, then shows the outcome and reloads the list.</summary>
        private void Send(Action request, string done)
        {
            ShowStatus(Translations.Translate("Sending") + StringTable.he(), false);
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                string error = null;
                // The exception is caught on the worker thread and only its message is passed on.
                try { request(); } catch (Exception ex) { error = ex.Message; }
                // The outcome is shown back on the UI thread through UiDispatch.BeginInvokeSafe,
                // since the controls belong to it.
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    ShowStatus(error ?? Translations.Translate(done), error != null);
                    // After a failure the list is not reloaded and keeps what it showed before.
                    if (error == null) LoadRecords();
                });
            });
        }

        /// <summary>Loads the earlier requests.</summary>
        private void LoadRecords()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                object[] history = null; string error = null;
                try { history = session.GetHistory(); } catch (Exception ex) { error = ex.Message; }
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    // On a failure the status shows the error and the current list is kept.
                    if (error != null) { ShowStatus(error, true); return; }
                    records.Items.Clear();
                    // Walking backwards while inserting each record at the top keeps the server's
                    // order: for A, B, C it inserts C, then B above it, then A, giving A, B, C.
                    for (int i = history.Length - 1; i >= 0; i--)
                    {
                        Dictionary<string, object> record = JsonHelper.AsDictionary(history[i]);
                        // Entries for which AsDictionary gives null are skipped.
                        if (record != null) AddRecord(record);
                    }
                });
            });
        }
    }
}

/*
 * Builds one row per document kind, each with a title, a state label and an upload button, and
 * fills the rows from the server once the form loads. Loading and uploading both go through Run,
 * which queues the request on the thread pool and then updates the form on the UI thread. Each
 * successful answer replaces the shared states map as a whole, and ShowStates redraws every row
 * and the summary from it. An upload starts from a button, passes through a file dialog and then
 * StartUpload, which checks the size and builds the POST body.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>
    /// Account verification (KYC): the three documents the broker reviews, each with its state,
    /// and an upload for each. The server keeps the documents under "/kyc": GET answers
    /// {"documents": {kind: state}}, POST {"kind", "name", "data" (base64)} stores one and
    /// answers the same way. States are "approved", "pending" and "rejected".
    /// </summary>
    public class SyncDialog : Form
    {
        private const string Endpoint = "/kyc";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; a file of exactly this size is accepted, because
        /// StartUpload refuses only lengths above it.
        /// </summary>
        private const long MaxBytes = 10 * 1024 * 1024;
        /// <summary>
        /// Kinds, Titles, stateLabels and uploadButtons are matched by index, so they must keep the
        /// same order and length; the kinds are the keys sent in each POST and read back from each
        /// answer.
        /// </summary>
        private static readonly string[] Kinds = { "id_front", "id_back", "address" };
        private static readonly string[] Titles = { "ID card — front", "ID card — back", "Proof of address (utility bill)" };

        /// <summary>The verification state as shown at the top of the dialog.</summary>
        public string summaryText = StringTable.GetString18();

        private readonly ApiSession session;
        private readonly Label summaryLabel = new Label { Dock = DockStyle.Top, Height = 40, Padding = new Padding(12, 8, 12, 0), Font = new Font(StringTable.GetString13(), 10f, FontStyle.Bold) };
        private readonly Label[] stateLabels = new Label[Kinds.Length];
        private readonly Button[] uploadButtons = new Button[Kinds.Length];
        /// <summary>
        /// Replaced whole, never merged, after each successful answer, and only on the UI thread.
        /// </summary>
        private Dictionary<string, object> states = new Dictionary<string, object>();

        public SyncDialog(ApiSession session)
        {
            this.session = session;
            Text = Translations.Translate("Account Verification (KYC)");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 230);
            Font = new Font(StringTable.GetString13(), 9f);
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, Padding = new Padding(12, 4, 12, 4) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            for (int i = 0; i < Kinds.Length; i++)
            {
                // Copied into a local so each click handler keeps its own kind; a for loop's
                // variable is shared by every iteration.
                string kind = Kinds[i];
                stateLabels[i] = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
                uploadButtons[i] = new Button { Text = Translations.Translate("Upload..."), AutoSize = true };
                uploadButtons[i].Click += delegate { ChooseAndUpload(kind); };
                // The three Adds per row fill the three-column table left to right: title, state,
                // then button.
                table.Controls.Add(new Label { Text = Translations.Translate(Titles[i]), AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(stateLabels[i]);
                table.Controls.Add(uploadButtons[i]);
            }
            Label note = new Label { Dock = DockStyle.Bottom, Height = 36, Padding = new Padding(12, 0, 12, 0), Text = Translations.Translate("Accepted: JPG, PNG, WEBP, PDF — max 10 MB. Documents are reviewed by the broker.") };
            Controls.Add(table);
            Controls.Add(note);
            // Added last, the summary label is docked first, so it takes the top edge above the
            // table.
            Controls.Add(summaryLabel);
            // done is null here, so the first load shows only the status, with no completion note.
            Load += delegate { Run(() => JsonHelper.AsDictionary(session.apiClient.Get(Endpoint)), null); };
        }

        /// <summary>
        /// Uploads one document of the given kind. A file over 10 MB is refused here; the state
        /// is shown again once the server answers.
        /// </summary>
        public void StartUpload(string kind, string path)
        {
            // The size is checked before the file is read, so an oversize file sends no request
            // and the buttons stay enabled.
            if (new FileInfo(path).Length > MaxBytes)
            {
                ShowSummary(Translations.Translate("File is too large (max 10 MB)"));
                return;
            }
            // Base64 makes the data field about a third larger than the file, so a 9 MB file sends
            // roughly 12 MB of text.
            Dictionary<string, object> body = new Dictionary<string, object> { { "kind", kind }, { "name", Path.GetFileName(path) }, { "data", Convert.ToBase64String(File.ReadAllBytes(path)) } };
            ShowSummary(Translations.Translate("Uploading..."));
            Run(() => JsonHelper.AsDictionary(session.apiClient.Post(Endpoint, body)), Translations.Translate("Document uploaded — it will be reviewed by the broker."));
        }

        private void ChooseAndUpload(string kind)
        {
            // The filter only narrows the dialog; StartUpload itself checks the size but not the
            // extension.
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "JPG, PNG, WEBP, PDF|*.jpg;*.jpeg;*.png;*.webp;*.pdf" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) StartUpload(kind, dialog.FileName);
            }
        }

        /// <summary>Runs a request off the UI thread and shows the states it answers with.</summary>
        private void Run(Func<Dictionary<string, object>> request, string done)
        {
            // With every button disabled, no second request can start while one is running,
            // whether it came from the load or from an upload.
            Array.ForEach(uploadButtons, b => b.Enabled = false);
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                Dictionary<string, object> answer = null; string error = null;
                // An exception on the worker is kept as its message and shown as the summary
                // later, on the UI thread.
                try { answer = request(); } catch (Exception ex) { error = ex.Message; }
                UiDispatch.BeginInvokeSafe(this, delegate
                {
                    Array.ForEach(uploadButtons, b => b.Enabled = true);
                    // On error the previous states, row labels and button texts stay as they were.
                    if (error != null) { ShowSummary(error); return; }
                    // When AsDictionary yields null, an empty map is used instead, so every row
                    // then shows Not uploaded.
                    states = JsonHelper.AsDictionary(JsonHelper.GetValue(answer, "documents")) ?? new Dictionary<string, object>();
                    ShowStates(done);
                });
            });
        }

        /// <summary>
        /// All three approved makes the account approved; a rejected one shows as rejected; all
        /// three sent and none rejected is under review; anything less is incomplete.
        /// </summary>
        private void ShowStates(string done)
        {
            string[] values = Kinds.Select(k => states.ContainsKey(k) ? Convert.ToString(states[k]) : "").ToArray();
            for (int i = 0; i < Kinds.Length; i++)
            {
                stateLabels[i].Text = Translations.Translate(StateTitle(values[i]));
                uploadButtons[i].Text = Translations.Translate(values[i].Length == 0 ? "Upload..." : "Replace...");
            }
            // The order of checks matters: approved, rejected, approved gives Rejected; approved,
            // pending, approved gives Under review; approved, missing, approved gives Incomplete;
            // a rejected document wins over a missing one.
            string overall = values.All(v => v == "approved") ? "Approved" : values.Contains("rejected") ? "Rejected" : values.All(v => v.Length > 0) ? "Under review" : "Incomplete";
            // Only uploads pass a done note, which is appended after a dash.
            ShowSummary(Translations.Translate("Verification status") + ": " + Translations.Translate(overall) + (done != null ? " — " + done : ""));
        }

        /// <summary>
        /// Any state not named here, including "pending" or an unknown word, reads as Under review.
        /// </summary>
        private static string StateTitle(string state)
        {
            switch (state)
            {
                case "approved": return "Approved";
                case "rejected": return "Rejected";
                case "": return "Not uploaded";
                default: return "Under review";
            }
        }

        private void ShowSummary(string text)
        {
            // Kept in step with the label, so the current status can be read without going through
            // the control.
            summaryText = text;
            summaryLabel.Text = text;
        }
    }
}

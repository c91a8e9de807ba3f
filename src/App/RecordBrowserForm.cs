/*
 * Shows a dialog that lists records from the session's server, with the text of the selected
 * record. After the form is first shown, BeginLoad fetches the list on a thread-pool thread. It
 * hands the result, or an error message, back through UiDispatch.BeginInvokeSafe to ShowRecords,
 * which fills the list and selects the first item. Each selection calls SelectRecord, which
 * fetches that record's detail the same way and uses requestCounter to drop replies for stale
 * selections. StatusMessage is a public copy of the current status.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resources;

namespace App
{
    public class RecordBrowserForm : Form
    {
        private readonly ApiSession session;
        private readonly ListBox recordList = new ListBox{Dock=DockStyle.Fill, IntegralHeight=false, BorderStyle=BorderStyle.FixedSingle};
        private readonly TextBox detailBox = new TextBox{Multiline=true, ReadOnly=true, ScrollBars=ScrollBars.Vertical, Dock=DockStyle.Fill,
            BackColor=SystemColors.Window, Font=new Font(StringTable.GetString13(),9.5f), WordWrap=true};
        private readonly Label headerLabel = new Label{Dock=DockStyle.Top, Height=28, Padding=new Padding(2,6,2,0), AutoEllipsis=true};
        private readonly Label statusLabel = new Label{Dock=DockStyle.Fill, TextAlign=ContentAlignment.MiddleLeft, ForeColor=ThemeManager.Palette.MutedText};
        public string StatusMessage = StringTable.GetString18();
        /// <summary>
        /// Bumped on each selection. A detail reply is applied only if the counter still holds the
        /// value taken when its request started.
        /// </summary>
        private int requestCounter;

        public RecordBrowserForm(ApiSession z)
        {
            session = z;
            Text = Translations.Translate(StringTable.GetString231());
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox=false; ShowInTaskbar=false; ShowIcon=false; StartPosition=FormStartPosition.CenterParent;
            ClientSize=new Size(820,520); MinimumSize=new Size(560,360); Font=new Font(StringTable.GetString13(),9f);
            var split=new SplitContainer{Dock=DockStyle.Fill,FixedPanel=FixedPanel.Panel1,Padding=new Padding(10,10,10,0)};
            // Each fill control is added before the controls docked beside it, because WinForms
            // docks later-added controls first and leaves the rest to the earlier one. The same
            // order holds for statusLabel and btns, and for split and bot.
            split.Panel1.Controls.Add(recordList); split.Panel2.Controls.Add(detailBox); split.Panel2.Controls.Add(headerLabel);
            var bot=new Panel{Dock=DockStyle.Bottom,Height=40,Padding=new Padding(12,6,12,6)};
            var btns=new FlowLayoutPanel{Dock=DockStyle.Right,FlowDirection=FlowDirection.RightToLeft,Width=260,WrapContents=false};
            // Setting DialogResult.Cancel together with CancelButton lets Esc close the dialog.
            var kapat=new Button{Text=Translations.Translate(StringTable.GetString12()),Size=new Size(90,28),DialogResult=DialogResult.Cancel};
            btns.Controls.Add(kapat); CancelButton=kapat;
            kapat.Click += delegate { Close(); };
            btns.Controls.Add(ScreenCapture.CreateCaptureButton(this,delegate{return StringTable.agN();},Translations.Translate(StringTable.GetString182()),null));
            bot.Controls.Add(statusLabel); bot.Controls.Add(btns);
            Controls.Add(split); Controls.Add(bot);
            // SplitterDistance throws when the value does not fit the current size; that failure
            // is ignored and the default split stays.
            Load += delegate { try{split.SplitterDistance=250;}catch{} };
            recordList.SelectedIndexChanged += delegate {
                var o=recordList.SelectedItem as RecordItem; if(o!=null) SelectRecord(o); };
            // Loading starts on Shown, so the form is already visible when the loading text
            // appears.
            Shown += delegate { BeginLoad(); };
        }

        /// <summary>
        /// RoundtripKind keeps a UTC or offset marker from the text, so ToLocalTime converts from
        /// that zone. Null, empty or unparseable input gives StringTable.GetString18().
        /// </summary>
        private static string FormatDate(object z)
        {
            string ab=Convert.ToString(z ?? StringTable.GetString18()); DateTime at;
            if (ab.Length>0 && DateTime.TryParse(ab,null,System.Globalization.DateTimeStyles.RoundtripKind,out at))
                return at.ToLocalTime().ToString(StringTable.fg());
            return StringTable.GetString18();
        }

        public void BeginLoad()
        {
            statusLabel.Text = Translations.Translate(StringTable.GetString315()); statusLabel.ForeColor = ThemeManager.Palette.MutedText;
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object z)
            {
                System.Collections.Generic.Dictionary<string, object> ab = null; string ac = null;
                try { ab = JsonHelper.AsDictionary(session.apiClient.GetWithHeader(StringTable.agn(),Translator.CurrentLanguage)); } catch(Exception az) { ac=az.Message; }
                // The IsDisposed check skips the update if the form closed while the request ran.
                UiDispatch.BeginInvokeSafe(this, delegate { if(!IsDisposed) ShowRecords(ab,ac); });
            });
        }

        private void ShowRecords(System.Collections.Generic.Dictionary<string, object> z, string aa)
        {
            // Cleared first, so an error or an empty result never leaves the previous list on
            // screen.
            recordList.Items.Clear(); detailBox.Text=StringTable.GetString18(); headerLabel.Text=StringTable.GetString18();
            if (aa != null) { statusLabel.ForeColor = ThemeManager.Palette.Error; statusLabel.Text=aa; StatusMessage=StringTable.nH()+aa; return; }
            var ab = new System.Collections.Generic.Dictionary<string, string>();
            // The first pass builds an id-to-summary map and drops non-dictionary entries and
            // empty ids. Only the first entry per id counts: of two entries with the same id, the
            // second is ignored.
            foreach (var ac in System.Linq.Enumerable.Select(JsonHelper.AsArray(JsonHelper.GetValue(z,StringTable.agI())), JsonHelper.AsDictionary)
                .Where(delegate(System.Collections.Generic.Dictionary<string, object> c){return c!=null;})) {
                string ad=JsonHelper.GetString(ac,StringTable.agi());
                if (ad.Length > 0 && !ab.ContainsKey(ad))
                    ab[ad] = Translations.Translate(StringTable.agJ()) + StringTable.GetString323() + ((int)JsonHelper.GetDouble(ac,StringTable.NS())) + StringTable.IL() + FormatDate(JsonHelper.GetValue(ac,StringTable.GS()));
            }
            // The second pass adds one item per entry with a non-empty id and attaches the map's
            // summary when one exists. Numbers are truncated, so 3.9 becomes 3.
            foreach (var ae in System.Linq.Enumerable.Select(JsonHelper.AsArray(JsonHelper.GetValue(z,StringTable.agj())), JsonHelper.AsDictionary)
                .Where(delegate(System.Collections.Generic.Dictionary<string, object> c){return c!=null;}))
            {
                var af = new RecordItem { Id=JsonHelper.GetString(ae,StringTable.Gs()), Title=JsonHelper.GetString(ae,StringTable.agK()),
                    Number=(int)JsonHelper.GetDouble(ae,StringTable.NS()), Timestamp=FormatDate(JsonHelper.GetValue(ae,StringTable.agk())) };
                string ag; af.Summary = ab.TryGetValue(af.Id,out ag)?ag:StringTable.GetString18();
                if (af.Id.Length>0) recordList.Items.Add(af);
            }
            if (recordList.Items.Count==0) { detailBox.Text=Translations.Translate(StringTable.agL()); statusLabel.Text=StringTable.GetString18(); StatusMessage=StringTable.agl(); return; }
            statusLabel.Text=recordList.Items.Count + StringTable.GetString323() + Translations.Translate(StringTable.agM());
            statusLabel.ForeColor=ThemeManager.Palette.MutedText; StatusMessage=StringTable.agm()+recordList.Items.Count;
            // Setting the index raises SelectedIndexChanged, which loads the first record's
            // detail.
            recordList.SelectedIndex=0;
        }

        private void SelectRecord(RecordItem z)
        {
            // Example: selecting A takes 1, then selecting B takes 2 before A's reply arrives. A's
            // callback sees 1 != 2 and drops its result.
            int ab=++requestCounter;
            headerLabel.Text=z.Title; detailBox.Text=Translations.Translate(StringTable.GetString315());
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object y)
            {
                System.Collections.Generic.Dictionary<string, object> ac=null; string ad=null;
                // The id is escaped, so characters such as '/' or '?' in it stay part of a single
                // path segment.
                try { ac=JsonHelper.AsDictionary(session.apiClient.GetWithHeader(StringTable.GetString4903()+Uri.EscapeDataString(z.Id),Translator.CurrentLanguage)); } catch(Exception az){ ad=az.Message; }
                UiDispatch.BeginInvokeSafe(this, delegate {
                    if (IsDisposed || ab != requestCounter) return;
                    if (ad != null) { detailBox.Text=StringTable.GetString18(); statusLabel.ForeColor=ThemeManager.Palette.Error; statusLabel.Text=ad; StatusMessage=StringTable.nH()+ad; return; }
                    // Two chained replacements: every StringTable.GetString327() first becomes
                    // StringTable.Es(), then every StringTable.Es() becomes
                    // StringTable.GetString327(). The text therefore ends up with the second form
                    // throughout.
                    string ae = JsonHelper.GetString(ac,StringTable.GetString150()).Replace(StringTable.GetString327(),StringTable.Es()).Replace(StringTable.Es(),StringTable.GetString327());
                    detailBox.Text=ae; detailBox.SelectionStart=0; detailBox.SelectionLength=0;
                    // The header always shows the number. It adds the date only when it formats
                    // and the list summary only when non-empty, joined with StringTable.TH().
                    var af=new System.Collections.Generic.List<string>{ Translations.Translate(StringTable.GetString328())+StringTable.GetString323()+((int)JsonHelper.GetDouble(ac,StringTable.NS())) };
                    string ag = RecordBrowserForm.FormatDate(JsonHelper.GetValue(ac,StringTable.agk()));
                    if(ag.Length>0) af.Add(Translations.Translate(StringTable.qa())+StringTable.GetString323()+ag);
                    if(z.Summary.Length>0) af.Add(z.Summary);
                    headerLabel.Text = string.Join(StringTable.TH(),af.ToArray());
                    // Records the item count, the title from the detail reply, the text length,
                    // and a suffix when a summary exists.
                    StatusMessage = StringTable.agm()+recordList.Items.Count+StringTable.GetString4963()+JsonHelper.GetString(ac,StringTable.agK())+StringTable.GetString4964()+ae.Length+(z.Summary.Length>0?StringTable.GetString4965():StringTable.GetString18());
                });
            });
        }

        private class RecordItem
        {
            public string Id, Title, Timestamp, Summary; public int Number;
            /// <summary>
            /// ListBox displays items through ToString, so the title is the visible text.
            /// </summary>
            public override string ToString() { return Title; }
        }
    }
}

/*
 * Feeds live server data into the main form and hosts the embedded code-editor window.
 * HandleServerMessage sorts incoming topics into quote, snapshot and seen-key buffers under
 * cacheLock, and ProcessPendingUpdates later swaps those buffers out and applies them to
 * instruments, lists, charts and documents. AppSettings counts ticks and spreads background work
 * over them. The editor is a non-top-level Form inside BottomPanel, built lazily, with a file tree
 * on the left and one tab per open file keyed in Documents. It can be collapsed into a small
 * clickable bar (DocumentHost) and restored from it.
 */
namespace Charting
{
    using App;
    using App.Hosting;
    using ZalvaRa.Terminal;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        /// <summary>
        /// Only fills the shared buffers under cacheLock or queues UI work through
        /// UiDispatch.BeginInvokeSafe, so ProcessPendingUpdates can apply the changes in batches.
        /// Each topic is handled by exactly one branch, and topics that match none are ignored.
        /// </summary>
        private void HandleServerMessage(string topic, object payload)
        {
            if (IsClosing)
            {
                return;
            }
            if (topic == StringTable.dh())
            {
                Dictionary<string, object> message = JsonHelper.AsDictionary(payload);
                // One timestamp comes from the message envelope and is stored with every quote in
                // the batch.
                long timestamp = (long) JsonHelper.GetDouble(message, StringTable.dI());
                lock (cacheLock)
                {
                    foreach (object entry in JsonHelper.AsArray(JsonHelper.GetValue(message, StringTable.di())))
                    {
                        Dictionary<string, object> quote = JsonHelper.AsDictionary(entry);
                        double price = JsonHelper.GetDouble(quote, StringTable.dJ());
                        // Non-positive prices are dropped, so a zero quote never overwrites a good
                        // cached one. A later quote for the same key in the same or an earlier
                        // batch is replaced, because only the newest value per key is kept until
                        // the next drain.
                        if (price > 0.0)
                        {
                            QuoteCache[JsonHelper.GetString(quote, StringTable.dj())] = new KeyValuePair<double, long>(price, timestamp);
                        }
                    }
                    return;
                }
            }
            // The snapshot topic is specific to the tenant. Only the most recent snapshot is kept,
            // and earlier undrained ones are discarded.
            if (topic == StringTable.dK() + session.TenantName)
            {
                Dictionary<string, object> snapshot = JsonHelper.AsDictionary(payload);
                if (snapshot != null)
                {
                    lock (cacheLock)
                    {
                        LatestSnapshot = snapshot;
                    }
                }
            }
            else if (topic == StringTable.dk())
            {
                Dictionary<string, object> notice = JsonHelper.AsDictionary(payload);
                // When the payload is not a dictionary, a fallback value from StringTable is used
                // instead. Only keys of non-zero length are recorded.
                string key = (notice != null) ? JsonHelper.GetString(notice, StringTable.dL()) : StringTable.GetString18();
                if (key.Length > 0)
                {
                    lock (cacheLock)
                    {
                        SeenKeys.Add(key);
                        return;
                    }
                }
            }
            else if (topic == StringTable.GetString339())
            {
                UiDispatch.BeginInvokeSafe(this, this.MarkPendingRefresh);
            }
            else
            {
                // Only the two session-ending topics get past this point.
                if ((topic != StringTable.dl()) && (topic != StringTable.dM()))
                {
                    return;
                }
                Dictionary<string, object> notice = JsonHelper.AsDictionary(payload);
                if (notice != null)
                {
                    string subject = JsonHelper.GetString(notice, StringTable.dm());
                    // A notice that names a subject concerns this user only when that subject
                    // equals the session's token subject. Without a subject, it concerns the user
                    // when it names this tenant, or matches the user code ignoring case, and the
                    // session value must be non-empty in either case. For example, user code "ab1"
                    // matches a notice carrying "AB1" even when the tenant differs.
                    bool concernsUser = (subject.Length > 0) ? (subject == session.GetTokenSubject()) : (((JsonHelper.GetString(notice, StringTable.dN()) == session.TenantName) && (session.TenantName.Length > 0)) || ((session.UserCode.Length > 0) && string.Equals(JsonHelper.GetString(notice, StringTable.dn()), session.UserCode, StringComparison.OrdinalIgnoreCase)));
                    if (concernsUser)
                    {
                        // The topic dM gets its own text. Otherwise the text depends on whether
                        // the match came from the subject or from tenant or user code.
                        session.ForceEndSession((topic == StringTable.dM()) ? Translations.Translate(StringTable.dP()) : ((subject.Length > 0) ? Translations.Translate(StringTable.@do()) : Translations.Translate(StringTable.dO())));
                    }
                }
            }
        }

        /// <summary>
        /// Refits only lists that belong to this form, are visible, have a handle and report
        /// AutoFit. Instances is copied with ToArray so that FitColumns cannot disturb the
        /// enumeration.
        /// </summary>
        private void FitListColumns()
        {
            foreach (SortableListView list in SortableListView.Instances.ToArray())
            {
                if (!list.IsDisposed && list.IsHandleCreated && list.Visible && list.AutoFit() && object.ReferenceEquals(list.FindForm(), this))
                {
                    int total = 0;
                    foreach (ColumnHeader header in list.Columns)
                    {
                        total += header.Width;
                    }
                    // The 2 px subtracted here matches the threshold below. For example, with a
                    // client width of 500 and columns summing to 498, the difference is 0 and
                    // nothing happens, while a sum of 400 triggers a refit.
                    int available = list.ClientSize.Width - 2;
                    // Lists narrower than 51 px are skipped, as are differences of 2 px or less,
                    // so tiny rounding gaps do not cause repeated refits.
                    if ((available > 50) && (Math.Abs((int) (total - available)) > 2))
                    {
                        list.FitColumns();
                        // In SinamaModu each refit appends one line with the widths before and
                        // after to a file in TAyar.Klasor. Write errors are ignored so that
                        // logging cannot break layout.
                        if (TAyar.SinamaModu)
                        {
                            int fitted = 0;
                            foreach (ColumnHeader header2 in list.Columns)
                            {
                                fitted += header2.Width;
                            }
                            try
                            {
                                File.AppendAllText(Path.Combine(TAyar.Klasor, StringTable.dp()), string.Concat(new object[] { DateTime.Now.ToString(StringTable.dQ()), StringTable.GetString323(), list.StateKey, StringTable.dq(), total, StringTable.dR(), fitted, StringTable.dr(), available, StringTable.dS(), list.ClientSize.Width - 2, StringTable.GetString327() }));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI side. It applies everything HandleServerMessage buffered since the last
        /// call.
        /// </summary>
        private void ProcessPendingUpdates()
        {
            if (IsClosing)
            {
                return;
            }
            int previous = this.PendingCount;
            this.PendingCount = previous + 1;
            // Column fitting runs on each of the first 40 calls and then on every fourth call. For
            // example, when previous is 40 the count becomes 41, and 41 & 3 = 1, so it is skipped;
            // at a count of 44, 44 & 3 = 0, so it runs.
            if ((previous < 40) || ((this.PendingCount & 3) == 0))
            {
                this.FitListColumns();
            }
            Dictionary<string, KeyValuePair<double, long>> quotes = null;
            Dictionary<string, object> snapshot = null;
            HashSet<string> seen = null;
            // The buffers are copied or taken and then cleared while the lock is held, and all
            // slower work happens after the lock is released. This keeps the message handler from
            // waiting on UI refreshes.
            lock (this.cacheLock)
            {
                if (this.QuoteCache.Count > 0)
                {
                    quotes = new Dictionary<string, KeyValuePair<double, long>>(this.QuoteCache);
                    this.QuoteCache.Clear();
                }
                if (this.LatestSnapshot != null)
                {
                    snapshot = this.LatestSnapshot;
                    this.LatestSnapshot = null;
                }
                if (this.SeenKeys.Count > 0)
                {
                    seen = new HashSet<string>(this.SeenKeys);
                    this.SeenKeys.Clear();
                }
            }
            if (seen != null)
            {
                // Charts are matched by Instrument.DefaultName; charts without an instrument or
                // series are skipped.
                foreach (ChartPanel chart in chartHost2.Charts)
                {
                    // A chart refreshes only if its instrument's DefaultName was among the seen
                    // keys.
                    if (((chart.Instrument != null) && (chart.Series != null)) && seen.Contains(chart.Instrument.DefaultName))
                    {
                        chart.Series.RefreshLatest();
                    }
                }
            }
            HashSet<string> changed = new HashSet<string>();
            if (quotes != null)
            {
                foreach (KeyValuePair<string, KeyValuePair<double, long>> pair in quotes)
                {
                    // Quote keys that the catalog does not know are dropped and are left out of
                    // changed.
                    Instrument instrument = itemCatalog.Find(pair.Key);
                    if (instrument != null)
                    {
                        // The stream's price is the bid, recorded as Instrument.UpdatePosition does.
                        instrument.RecordPosition(pair.Value.Key - instrument.PointOffset, pair.Value.Value);
                        changed.Add(pair.Key);
                    }
                }
            }
            if (snapshot != null)
            {
                // IsBusy is false until the first snapshot arrives, so LoadHistory runs only once
                // per form, after StateMap and the item lists are first filled.
                bool firstSnapshot = !this.IsBusy;
                this.StateMap = snapshot;
                this.IsBusy = true;
                this.RefreshItems();
                this.InvalidateVisibleCharts();
                if (firstSnapshot)
                {
                    this.LoadHistory();
                }
                this.MarkPendingRefresh();
            }
            if (changed.Count > 0)
            {
                this.RefreshItems(changed);
                this.RefreshChangedItems(changed);
                this.RefreshVisibleCharts(changed);
            }
            // Runs even when nothing changed; the flag tells it whether a new snapshot was
            // applied.
            this.RefreshDocuments(changed, snapshot != null);
            // The header title is stamped with the local time of every pass, so it shows when the
            // last update ran.
            this.headerBar.SetTitle(Translations.Translate(StringTable.GetString206()) + StringTable.ds() + DateTime.Now.ToString(StringTable.GetString19()));
        }

        /// <summary>
        /// Each call advances ActiveIndex by one and picks work from it. For example, tick 40 runs
        /// CacheSnapshot, the cache-sync check, the detail and watched-item reload and the summary
        /// and item reload, but no background refresh. Tick 41 runs only CacheSnapshot and the
        /// background refresh.
        /// </summary>
        private void AppSettings()
        {
            if (!IsClosing)
            {
                this.ActiveIndex++;
                ThreadPool.QueueUserWorkItem(this.CacheSnapshot);
                // The background refresh and the cache-sync check exclude each other: three ticks
                // out of four run the refresh, and the fourth runs the check.
                if ((this.ActiveIndex % 4) != 0)
                {
                    ThreadPool.QueueUserWorkItem(this.RunBackgroundRefresh);
                }
                if ((this.ActiveIndex % 4) == 0)
                {
                    this.StartCacheSyncCheck();
                }
                if ((this.ActiveIndex % 20) == 0)
                {
                    this.RunDetailQuery();
                    this.ReloadWatchedItems();
                }
                if ((this.ActiveIndex % 40) == 0)
                {
                    this.RunSummaryQuery();
                    this.ReloadItems();
                }
            }
        }

        private void StartCacheSyncCheck()
        {
            CacheSyncChecker checker = new CacheSyncChecker();
            checker.Owner = this;
            // RetryCount is incremented before it is assigned, so the first checker gets 1 and
            // each later one gets a higher number.
            checker.Counter = ++this.RetryCount;
            ThreadPool.QueueUserWorkItem(checker.RunAsync);
        }

        private void UpdateConnectionStatus()
        {
            // The connection counts as up only when the last message equals this exact StringTable
            // value; anything else shows the error state.
            bool connected = this.LastMessage == StringTable.dT();
            this.StatusMessage.Image = (Image) IconFactory.GetIcon(connected ? StringTable.dt() : StringTable.GetString307());
            this.ClockLabel.Image = this.StatusMessage.Image;
            long received = this.session.apiClient.BytesReceived;
            // Kilobytes come from integer division, so 5000 bytes shows as 4 and anything under
            // 1024 shows as 0.
            this.StatusMessage.Text = connected ? string.Concat(new object[] { Translations.Translate(StringTable.dU()), StringTable.GetString21(), this.session.apiClient.RequestCount, StringTable.du(), received / 1024L, StringTable.dV() }) : Translations.Translate(StringTable.GetString308());
            this.StatusMessage.ForeColor = connected ? ThemeManager.currentTheme.Success : ThemeManager.currentTheme.Error;
            // The tooltip adds the last refresh time only when LastRefreshMs is zero or more. A
            // negative value leaves that part out.
            this.ClockLabel.ToolTipText = connected ? string.Concat(new object[] { Translations.Translate(StringTable.dU()), (this.LastRefreshMs >= 0L) ? string.Concat(StringTable.GetString21(), this.LastRefreshMs, StringTable.dv()) : StringTable.GetString18(), StringTable.GetString21(), this.session.apiClient.RequestCount, StringTable.du(), received / 1024L, StringTable.dV() }) : Translations.Translate(StringTable.GetString308());
        }

        /// <summary>
        /// The Journal page (JournalGrid): the terminal's own entries, order results among them,
        /// which WriteLogFile reads back. Programs' output goes to AppendLogEntry.
        /// </summary>
        public void AddLogEntry(string source, string message, string kind)
        {
            if ((this.JournalGrid != null) && !this.JournalGrid.IsDisposed)
            {
                ListViewItem item = new ListViewItem(new string[] { DateTime.Now.ToString(StringTable.dW()), source, message }) {
                    // The two recognised kinds keep their own image keys, and any other kind,
                    // including null, gets the third key.
                    ImageKey = (kind == StringTable.GetString320()) ? StringTable.GetString320() : ((kind == StringTable.dw()) ? StringTable.dw() : StringTable.dX())
                };
                this.JournalGrid.Items.Add(item);
                // The grid holds at most 3000 rows. Adding the 3001st drops the oldest row, so the
                // view behaves like a rolling window.
                if (this.JournalGrid.Items.Count > 3000)
                {
                    this.JournalGrid.Items.RemoveAt(0);
                }
                item.EnsureVisible();
                // The file copy is written only outside SinamaModu. Its file name comes from the
                // current date formatted with a StringTable pattern, and the row's own time text
                // is reused so the file and the grid agree.
                if (!TAyar.SinamaModu)
                {
                    try
                    {
                        string folder = Path.Combine(TAyar.Klasor, StringTable.dx());
                        // CreateDirectory does nothing when the folder already exists. Any I/O
                        // error is swallowed, so the grid row stays even when the file write
                        // fails.
                        Directory.CreateDirectory(folder);
                        File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString(StringTable.dY()) + StringTable.dy()), string.Join(StringTable.dZ(), new string[] { item.SubItems[0].Text, source, message }) + StringTable.GetString327());
                    }
                    catch
                    {
                    }
                }
            }
        }

        public bool IsEditorMinimized
        {
            get
            {
                // True while the collapsed bar is showing, which MessageReader turns on and
                // RestoreEditorWindow turns off.
                return ((this.DocumentHost != null) && this.DocumentHost.Visible);
            }
        }

        /// <summary>
        /// Collapses the editor window into a small bar at the bottom left of BottomPanel. It does
        /// nothing while no editor window exists.
        /// </summary>
        private void MessageReader()
        {
            if (this.ChildForm != null)
            {
                // The bar and its labels are built once and reused. Because the BottomPanel Resize
                // handler is attached inside this block, it is attached only once.
                if (this.DocumentHost == null)
                {
                    this.DocumentHost = new Panel();
                    this.DocumentHost.Size = new Size(230, 24);
                    this.DocumentHost.BackColor = ThemeManager.currentTheme.Background;
                    this.DocumentHost.Cursor = Cursors.Hand;
                    this.DocumentHost.BorderStyle = BorderStyle.FixedSingle;
                    Label title = new Label();
                    Label expand = new Label();
                    Label close = new Label();
                    title.Text = Translations.Translate(StringTable.GetString275());
                    title.Dock = DockStyle.Fill;
                    title.TextAlign = ContentAlignment.MiddleLeft;
                    title.Padding = new Padding(6, 0, 0, 0);
                    title.ForeColor = ThemeManager.currentTheme.Text;
                    title.Font = new Font(StringTable.GetString13(), 9f, FontStyle.Bold);
                    expand.Text = StringTable.dz();
                    expand.Dock = DockStyle.Right;
                    expand.Width = 24;
                    expand.TextAlign = ContentAlignment.MiddleCenter;
                    expand.ForeColor = ThemeManager.currentTheme.Text;
                    close.Text = StringTable.EA();
                    close.Dock = DockStyle.Right;
                    close.Width = 24;
                    close.TextAlign = ContentAlignment.MiddleCenter;
                    close.ForeColor = ThemeManager.currentTheme.Text;
                    // The title, the expand label and the bar background all restore the window
                    // through one handler; only the close label is wired differently.
                    EventHandler handler = this.OnAbClicked;
                    title.Click += handler;
                    expand.Click += handler;
                    this.DocumentHost.Click += handler;
                    close.Click += this.OnCloseChildForm;
                    this.DocumentHost.Controls.Add(title);
                    this.DocumentHost.Controls.Add(expand);
                    this.DocumentHost.Controls.Add(close);
                    // Adding the bar to BottomPanel puts it beside ChildForm, and BringToFront
                    // below keeps it above the hidden editor window.
                    this.BottomPanel.Controls.Add(this.DocumentHost);
                    this.BottomPanel.Resize += this.OnRefreshViews;
                }
                this.ChildForm.Hide();
                this.PositionDocumentHost();
                this.DocumentHost.Visible = true;
                this.DocumentHost.BringToFront();
            }
        }

        private void PositionDocumentHost()
        {
            if (this.DocumentHost != null)
            {
                // The bar sits 2 px left and 2 px above the chart strip. For example, with a panel
                // height of 600, a strip height of 25 and a bar height of 24, y = 600 - 25 - 24 -
                // 2 = 549. Math.Max keeps y at 0 or more when the panel is very short.
                this.DocumentHost.Location = new Point(2, Math.Max(0, (this.BottomPanel.ClientSize.Height - this.chartHost2.Strip.Height) - this.DocumentHost.Height - 2));
            }
        }

        /// <summary>
        /// Undoes MessageReader. It hides the bar, shows the window again and puts the keyboard
        /// focus in the selected editor, if any.
        /// </summary>
        public void RestoreEditorWindow()
        {
            if (this.DocumentHost != null)
            {
                this.DocumentHost.Visible = false;
            }
            if (this.ChildForm != null)
            {
                this.ChildForm.Show();
                this.ChildForm.BringToFront();
                CodeEditor editor = this.ActiveEditor;
                if (editor != null)
                {
                    editor.Editor.Focus();
                }
            }
        }

        public CodeEditor ActiveEditor
        {
            get
            {
                if ((this.editorTabs != null) && (this.editorTabs.SelectedTab != null))
                {
                    // The tab's Tag holds its CodeEditor, as set by OpenEditor. A tab with any
                    // other Tag yields null.
                    return (this.editorTabs.SelectedTab.Tag as CodeEditor);
                }
                return null;
            }
        }

        public Form EditorForm
        {
            get
            {
                return this.ChildForm;
            }
        }

        /// <summary>
        /// Builds the window on first use, then makes sure it is shown, not minimized, in front and
        /// titled. The file tree is reloaded so files created elsewhere appear.
        /// </summary>
        public void ShowEditorWindow()
        {
            if (this.ChildForm == null)
            {
                this.BuildEditorWindow();
            }
            if (this.DocumentHost != null)
            {
                this.DocumentHost.Visible = false;
            }
            if (!this.ChildForm.Visible)
            {
                this.ChildForm.Show();
            }
            if (this.ChildForm.WindowState == FormWindowState.Minimized)
            {
                this.ChildForm.WindowState = FormWindowState.Normal;
            }
            this.ChildForm.BringToFront();
            this.UpdateEditorTitle();
            this.RefreshFileTree();
        }

        /// <summary>
        /// Returns the existing editor when the file is already open; otherwise it creates one and
        /// adds a new tab.
        /// </summary>
        public CodeEditor OpenEditor(string fileName, bool cached)
        {
            ResultHolder holder = new ResultHolder();
            holder.Host = this;
            // The prefix keeps a cached file and an expert file with the same relative name apart
            // as two separate documents.
            string key = (cached ? StringTable.EB() : StringTable.Ea()) + fileName;
            if (this.ChildForm == null)
            {
                this.BuildEditorWindow();
            }
            if (!this.Documents.TryGetValue(key, out holder.Result))
            {
                TabPageState tabState = new TabPageState();
                tabState.Holder = holder;
                string path = Path.Combine(cached ? ResultCache.GetCacheDirectory() : ExpertCompiler.ExpertsFolder(), fileName);
                // The CodeEditor is given the full path, while the tab stores that path as its
                // tooltip.
                holder.Result = new CodeEditor(fileName, path, cached) {
                    Dock = DockStyle.Fill
                };
                // The editor asks CheckDocument for its problem list.
                holder.Result.ProblemProvider = this.CheckDocument;
                tabState.Page = new TabPage(holder.Result.Title());
                tabState.Page.Tag = holder.Result;
                tabState.Page.ToolTipText = path;
                tabState.Page.Padding = new Padding(0);
                tabState.Page.Controls.Add(holder.Result);
                // tabState keeps the page, so the saved handler can update that tab's text.
                holder.Result.AddSavedHandler(tabState.UpdateTab);
                this.editorTabs.TabPages.Add(tabState.Page);
                this.Documents[key] = holder.Result;
                this.RefreshFileTree();
            }
            // Selects the tab whose Tag is this editor. Reference equality is used, so each editor
            // maps to its own page.
            foreach (TabPage page in this.editorTabs.TabPages)
            {
                if (page.Tag == holder.Result)
                {
                    this.editorTabs.SelectedTab = page;
                }
            }
            if (this.DocumentHost != null)
            {
                this.DocumentHost.Visible = false;
            }
            if (!this.ChildForm.Visible)
            {
                this.ChildForm.Show();
            }
            if (this.ChildForm.WindowState == FormWindowState.Minimized)
            {
                this.ChildForm.WindowState = FormWindowState.Normal;
            }
            this.ChildForm.BringToFront();
            holder.Result.Editor.Focus();
            this.UpdateEditorTitle();
            return holder.Result;
        }

        /// <summary>
        /// Creates the editor window inside BottomPanel. It must run before any use of ChildForm or
        /// editorTabs, which ShowEditorWindow and OpenEditor ensure.
        /// </summary>
        private void BuildEditorWindow()
        {
            FormBuildState state = new FormBuildState();
            state.Host = this;
            if (WaitCallbackHandler == null)
            {
                // The callback delegate is created once and cached in WaitCallbackHandler. Each
                // build queues the bootstrap work on the thread pool without blocking the UI.
                WaitCallbackHandler = RunBootstrap;
            }
            ThreadPool.QueueUserWorkItem(WaitCallbackHandler);
            Rectangle clientRectangle = this.BottomPanel.ClientRectangle;
            this.ChildForm = new Form();
            this.ChildForm.Text = Translations.Translate(StringTable.GetString275());
            this.ChildForm.Icon = this.Icon;
            this.ChildForm.ShowInTaskbar = false;
            this.ChildForm.MinimizeBox = true;
            this.ChildForm.MaximizeBox = true;
            this.ChildForm.KeyPreview = true;
            // TopLevel false lets the window live inside BottomPanel as a child control, below,
            // instead of as a separate desktop window.
            this.ChildForm.TopLevel = false;
            this.ChildForm.Font = new Font(StringTable.GetString13(), 9f);
            this.ChildForm.BackColor = ThemeManager.currentTheme.Surface;
            this.ChildForm.StartPosition = FormStartPosition.Manual;
            this.ChildForm.MinimumSize = new Size(480, 300);
            // The window takes 88% of the panel width and 90% of its height, capped at the panel
            // size minus 20 and never below 480×300. For example, a 1000×700 panel gives a width
            // of min(980, 880) = 880 and a height of min(680, 630) = 630.
            this.ChildForm.Size = new Size(Math.Max(480, Math.Min(clientRectangle.Width - 20, (int) (clientRectangle.Width * 0.88))), Math.Max(300, Math.Min(clientRectangle.Height - 20, (int) (clientRectangle.Height * 0.9))));
            // Centres the window; with the example above it lands at (60, 35). Negative offsets
            // clamp to 0 when the minimum size is larger than the panel.
            this.ChildForm.Location = new Point(Math.Max(0, (clientRectangle.Width - this.ChildForm.Width) / 2), Math.Max(0, (clientRectangle.Height - this.ChildForm.Height) / 2));
            this.BottomPanel.Controls.Add(this.ChildForm);
            this.editorTabs = new TabControl();
            this.editorTabs.Dock = DockStyle.Fill;
            this.editorTabs.Padding = new Point(12, 4);
            this.editorTabs.ShowToolTips = true;
            this.editorTabs.SelectedIndexChanged += this.OnFocusActiveDocument;
            this.editorTabs.MouseUp += this.OnTabMouseClick;
            state.Splitter = new SplitContainer();
            state.Splitter.Dock = DockStyle.Fill;
            state.Splitter.FixedPanel = FixedPanel.Panel1;
            state.Splitter.SplitterWidth = 4;
            state.Splitter.Panel1.Controls.Add(this.BuildFileTree());
            state.Splitter.Panel2.Controls.Add(this.editorTabs);
            this.ChildForm.Controls.Add(state.Splitter);
            // The splitter distance is applied again once the window is shown, when the real size
            // is known.
            this.ChildForm.Shown += state.SetSplitterDistance;
            try
            {
                // Setting SplitterDistance throws when the value does not fit the current size of
                // the container. Such a failure is ignored and left to the Shown handler.
                state.Splitter.SplitterDistance = 230;
            }
            catch
            {
            }
            this.ChildForm.KeyDown += this.OnCtrlWCloseTab;
            this.ChildForm.FormClosing += this.ConfirmSaveOnClose;
            this.ChildForm.Resize += this.OnChildFormRestored;
            this.ChildForm.FormClosed += this.OnDocPanelClosed;
            // Both FormClosed handlers run on every close. ResetDocumentState is attached so that
            // the next OpenEditor builds a fresh window.
            this.ChildForm.FormClosed += this.ResetDocumentState;
            // IsDirty acts as a one-time guard. The main form's close-confirmation handler is
            // attached only on the first build, so rebuilding the editor window does not stack
            // duplicate handlers.
            if (!this.IsDirty)
            {
                this.IsDirty = true;
                FormClosing += this.ConfirmDiscardOnClose;
            }
        }

        private void UpdateEditorTitle()
        {
            if (this.ChildForm != null)
            {
                CodeEditor editor = this.ActiveEditor;
                // The title adds a separator, a marker for temporary versus expert files, the
                // source name and, for unsaved changes, a dirty marker. With no editor selected,
                // only the base title is shown.
                this.ChildForm.Text = Translations.Translate(StringTable.GetString275()) + ((editor != null) ? (StringTable.GetString325() + (editor.IsTemporary ? StringTable.EC() : StringTable.Eb()) + editor.SourceName + (editor.IsDirty() ? StringTable.Ec() : StringTable.GetString18())) : StringTable.GetString18());
            }
        }

        /// <summary>
        /// Closes one editor tab after resolving unsaved changes. Cancel, or a Yes whose save
        /// fails, leaves everything open; No discards the changes.
        /// </summary>
        private void CloseDocument(CodeEditor editor)
        {
            ResultMatcher matcher = new ResultMatcher();
            matcher.Target = editor;
            if (matcher.Target.IsDirty())
            {
                DialogResult answer = MessageDialogs.Show(this, string.Format(Translations.Translate(StringTable.ED()), Path.GetFileName(matcher.Target.SourceName)), this.ChildForm.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Cancel)
                {
                    return;
                }
                if ((answer == DialogResult.Yes) && !matcher.Target.SaveFile())
                {
                    return;
                }
            }
            // Documents is searched by value because the caller holds only the editor, not its
            // prefixed key.
            string key = Enumerable.First<KeyValuePair<string, CodeEditor>>(this.Documents, matcher.MatchesTarget).Key;
            this.Documents.Remove(key);
            // The focus leaves the page first: Mono's TabControl throws when the page holding it is removed.
            this.editorTabs.Focus();
            // The pages are copied to a list before removal so the loop does not change the
            // collection it is walking. Each removed page is disposed along with its editor.
            foreach (TabPage page in Enumerable.ToList<TabPage>(Enumerable.Cast<TabPage>(this.editorTabs.TabPages)))
            {
                if (page.Tag == matcher.Target)
                {
                    this.editorTabs.TabPages.Remove(page);
                    page.Dispose();
                }
            }
            // Closing the last document closes the whole editor window, which triggers the
            // FormClosed handlers.
            if (this.Documents.Count == 0)
            {
                this.ChildForm.Close();
            }
            else
            {
                this.UpdateEditorTitle();
            }
        }

        /// <summary>
        /// Serves as each editor's ProblemProvider. It reloads the file through the normal loading
        /// path and returns the messages that loading produced.
        /// </summary>
        private List<string> CheckDocument(CodeEditor editor)
        {
            bool loaded;
            // TabOrder is cleared before loading and read afterwards, so the list holds only
            // messages from this load. IsRefreshing is set for the duration of the load and reset
            // in finally, even if loading throws.
            this.TabOrder = null;
            this.IsRefreshing = true;
            try
            {
                loaded = editor.IsTemporary ? (this.EvaluateFile(editor.SourceName, true, false) != null) : (this.LoadExpertFile(editor.SourceName, true, false) != null);
            }
            finally
            {
                this.IsRefreshing = false;
            }
            List<string> problems = this.TabOrder ?? new List<string>();
            // A failed load that produced no message passing ContainsMarker gets one generic
            // entry, so a failure never comes back as an empty list.
            if (!loaded)
            {
                if (StringFilter == null)
                {
                    StringFilter = ContainsMarker;
                }
                if (!problems.Any<string>(StringFilter))
                {
                    problems.Add(editor.SourceName + StringTable.Ed() + Translations.Translate(StringTable.EE()));
                }
            }
            return problems;
        }

        /// <summary>
        /// Builds the left pane: a toolbar with a new-file drop-down and a refresh button above the
        /// file tree, which shares its icons with Outline's tree.
        /// </summary>
        private Control BuildFileTree()
        {
            DropDownBuilder builder = new DropDownBuilder();
            builder.Host = this;
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;
            this.NavTree = new TreeView();
            this.NavTree.Dock = DockStyle.Fill;
            this.NavTree.BorderStyle = BorderStyle.None;
            this.NavTree.HideSelection = false;
            this.NavTree.ShowLines = true;
            this.NavTree.FullRowSelect = false;
            this.NavTree.ImageList = this.Outline.NavTree.ImageList;
            this.NavTree.NodeMouseDoubleClick += this.OnNavNodeClicked;
            this.NavTree.KeyDown += this.OnTreeKeyDown;
            ToolStrip strip = new ToolStrip();
            strip.Dock = DockStyle.Top;
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.RenderMode = ToolStripRenderMode.System;
            builder.DropDown = new ToolStripDropDownButton(Translations.Translate(StringTable.Ee()));
            builder.DropDown.DisplayStyle = ToolStripItemDisplayStyle.Text;
            // Each call adds one drop-down entry from a label, a kind and an extension. The three
            // groups are separated by separators, and the last group offers two extensions instead
            // of three.
            Action<string, string, string> action = builder.AddDropDownItem;
            action.Invoke(StringTable.EF(), StringTable.Ef(), global::App.FileExtensions.Mql5);
            action.Invoke(StringTable.Eg(), StringTable.Ef(), global::App.FileExtensions.Mql4);
            action.Invoke(StringTable.Eh(), StringTable.Ef(), global::App.FileExtensions.CSharp);
            builder.DropDown.DropDownItems.Add(new ToolStripSeparator());
            action.Invoke(StringTable.Ei(), StringTable.EJ(), global::App.FileExtensions.Mql5);
            action.Invoke(StringTable.Ej(), StringTable.EJ(), global::App.FileExtensions.Mql4);
            action.Invoke(StringTable.EK(), StringTable.EJ(), global::App.FileExtensions.CSharp);
            builder.DropDown.DropDownItems.Add(new ToolStripSeparator());
            action.Invoke(StringTable.Ek(), StringTable.EL(), global::App.FileExtensions.Mql5);
            action.Invoke(StringTable.El(), StringTable.EL(), global::App.FileExtensions.Mql4);
            ToolStripButton button = new ToolStripButton(Translations.Translate(StringTable.EM()));
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.Click += this.OnRefreshFileTreeClick;
            strip.Items.Add(builder.DropDown);
            strip.Items.Add(button);
            panel.Controls.Add(this.NavTree);
            // The strip is added after the tree, so WinForms docks it first at the top and the
            // filled tree takes the rest of the panel.
            panel.Controls.Add(strip);
            this.RefreshFileTree();
            return panel;
        }

        /// <summary>
        /// Rebuilds the tree from disk each time. It does nothing before BuildFileTree has created
        /// NavTree.
        /// </summary>
        public void RefreshFileTree()
        {
            if (this.NavTree != null)
            {
                // BeginUpdate and EndUpdate wrap the rebuild so the tree repaints once. The
                // finally block makes sure updating resumes if listing files throws.
                this.NavTree.BeginUpdate();
                try
                {
                    // There are three roots: cached files, expert files, and expert files under
                    // the scripts path, which are shown with that path prefix removed. The full
                    // path stays in each node's Tag and tooltip.
                    this.NavTree.Nodes.Clear();
                    TreeNode node = this.NavTree.Nodes.Add(Translations.Translate(StringTable.Em()));
                    node.ImageKey = node.SelectedImageKey = StringTable.GetString261();
                    TreeNode node2 = this.NavTree.Nodes.Add(Translations.Translate(StringTable.EN()));
                    node2.ImageKey = node2.SelectedImageKey = StringTable.dd();
                    TreeNode node3 = this.NavTree.Nodes.Add(Translations.Translate(StringTable.En()));
                    node3.ImageKey = node3.SelectedImageKey = StringTable.EO();
                    foreach (string str in ResultCache.GetCachedFiles())
                    {
                        AddPathNode(node, str, str, StringTable.EB());
                    }
                    foreach (string str2 in ExpertCompiler.ListExpertFiles())
                    {
                        if (ExpertCompiler.IsScriptsPath(str2))
                        {
                            AddPathNode(node3, str2.Substring(StringTable.Eo().Length), str2, StringTable.Ea());
                        }
                        else
                        {
                            AddPathNode(node2, str2, str2, StringTable.Ea());
                        }
                    }
                    node.Expand();
                    node2.Expand();
                    node3.Expand();
                }
                finally
                {
                    this.NavTree.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Adds one file under root, creating or reusing a folder node for each backslash-separated
        /// segment except the last. For example, "a\b\c.ext" reuses or creates a and then b, and
        /// adds the leaf c.ext.
        /// </summary>
        private static void AddPathNode(TreeNode root, string relativePath, string fullPath, string prefix)
        {
            ColumnNames parts = new ColumnNames();
            parts.Names = relativePath.Split(new char[] { '\\' });
            TreeNode node = root;
            Func<TreeNode, bool> predicate = null;
            PathWalkState walk = new PathWalkState();
            walk.Source = parts;
            walk.Index = 0;
            while (walk.Index < (parts.Names.Length - 1))
            {
                if (predicate == null)
                {
                    // The predicate is built once from walk, whose Index advances each pass, so
                    // each lookup checks the current segment.
                    predicate = walk.MatchesNode;
                }
                TreeNode node2 = node.Nodes.Cast<TreeNode>().FirstOrDefault<TreeNode>(predicate);
                if (node2 == null)
                {
                    node2 = node.Nodes.Add(parts.Names[walk.Index]);
                    // Folder nodes take the root's icon.
                    node2.ImageKey = node2.SelectedImageKey = root.ImageKey;
                }
                node = node2;
                walk.Index++;
            }
            TreeNode node3 = node.Nodes.Add(parts.Names[parts.Names.Length - 1]);
            // The Tag uses the same prefix-plus-path form as the keys OpenEditor stores in
            // Documents. The leaf icon is chosen from the prefix.
            node3.Tag = prefix + fullPath;
            node3.ToolTipText = fullPath;
            node3.ImageKey = node3.SelectedImageKey = (prefix == StringTable.EB()) ? StringTable.GetString261() : StringTable.dd();
        }

        /// <summary>
        /// Creates a new file of the given kind and extension from a template and opens it in the
        /// editor. It returns null when the prompt is cancelled or empty, when the file exists or
        /// when writing fails.
        /// </summary>
        internal CodeEditor CreateScriptFile(string kind, string extension, string name = null)
        {
            string hint = (kind == StringTable.Ef()) ? StringTable.EQ() : ((kind == StringTable.EJ()) ? StringTable.Ep() : StringTable.EP());
            string fileName = name;
            if (name == null)
            {
                fileName = this.PromptForText(Translations.Translate(StringTable.Ee()), (kind == StringTable.Ef()) ? Translations.Translate(StringTable.Er()) : ((kind == StringTable.EJ()) ? Translations.Translate(StringTable.ER()) : Translations.Translate(StringTable.Eq())), hint);
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // Each character that is invalid in a file name becomes '_'; for example, "a/b"
            // becomes "a_b".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            // Only kind EL is placed under the scripts prefix. Kind EJ goes to the cache directory
            // and every other kind to the experts folder.
            string path = (kind == StringTable.EL()) ? (StringTable.Eo() + fileName + extension) : (fileName + extension);
            string file = Path.Combine((kind == StringTable.EJ()) ? ResultCache.GetCacheDirectory() : ExpertCompiler.ExpertsFolder(), path);
            // An existing file is never overwritten; the user gets a warning and nothing is
            // opened.
            if (File.Exists(file))
            {
                MessageDialogs.Show(this, Translations.Translate(StringTable.ES()), Translations.Translate(StringTable.Ee()), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
            string source = (kind == StringTable.EJ()) ? ScriptBuilder.BuildScript(fileName, extension) : BuildExpertTemplate(fileName, kind, extension);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // The file is written as UTF-8 without a byte-order mark, after the directory is
                // created.
                File.WriteAllText(file, source.Replace(StringTable.GetString327(), StringTable.Es()).Replace(StringTable.Es(), StringTable.GetString327()), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                MessageDialogs.Show(this, ex.Message, Translations.Translate(StringTable.Ee()), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return null;
            }
            this.RefreshSuggestions();
            this.RefreshFileTree();
            // The cached flag follows the same kind test as the folder choice, so OpenEditor
            // resolves the same path that was just written.
            return this.OpenEditor(path, kind == StringTable.EJ());
        }

        /// <summary>
        /// Returns the starting source for a new file. Kind EL gets one body, the extensions
        /// checked next each get their own, and any other extension gets a body without the shared
        /// header that embeds a class name.
        /// </summary>
        internal static string BuildExpertTemplate(string name, string kind, string extension)
        {
            // The class name keeps only letters and digits. For example, "my-bot 2" becomes
            // "mybot2", and a name that is empty or starts with a digit, such as "3x", gets the ET
            // prefix.
            string className = new string(Enumerable.Where<char>(name, char.IsLetterOrDigit).ToArray<char>());
            if ((className.Length == 0) || char.IsDigit(className[0]))
            {
                className = StringTable.ET() + className;
            }
            string header = StringTable.Et() + name + extension + StringTable.EU();
            if (kind == StringTable.EL())
            {
                // The middle part of this body depends on whether the extension is the Mql4 value.
                return (header + StringTable.Eu() + name + StringTable.EV() + ((extension == global::App.FileExtensions.Mql4) ? StringTable.GetString1() : StringTable.Ev()) + StringTable.EW());
            }
            if (extension == global::App.FileExtensions.Mql4)
            {
                return (header + StringTable.Ew());
            }
            if (extension == global::App.FileExtensions.Mql5)
            {
                return (header + StringTable.EX());
            }
            return (StringTable.Ex() + name + StringTable.EY() + className + StringTable.Ey());
        }
    }
}

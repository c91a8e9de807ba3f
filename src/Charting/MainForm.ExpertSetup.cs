/*
 * Sets up and runs expert programs on charts, and builds the menus, dialogs and helpers around
 * them. ExtraMap, from chart to ExpertHost, is the shared state: ConfigureExpert stops and removes
 * a chart's host before reactivating it, ClearDocumentViews stops them all, and RefreshDocuments
 * starts queued experts, then refreshes and ticks the running hosts. Before registering an expert,
 * RegisterExpert compares the SHA-256 hash of its source with the approved hashes in settings, and
 * asks the user through ConfirmTrust when the hash is new. SaveNewExpert writes a new source file
 * from a template and ImportExpertFiles copies expert and include files from folders under
 * ApplicationData. Both refresh suggestions afterwards.
 */
namespace Charting
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns with nothing changed when there is no chart or expert, when the script fails to
        /// load, or when the dialog is not closed with OK. After OK, AlgoIzin and the saved layout
        /// are always updated, but the host is restarted only when the inputs differ.
        /// </summary>
        private void ConfigureExpert(ChartPanel chart)
        {
            if (chart == null || chart.Settings.Uzman == null) { return; }
            ScriptRecord script = this.LoadExpertFile(chart.Settings.Uzman.Dosya, false, false);
            if (script == null) { return; }
            // The dialog edits a copy, and the inputs dictionary is copied too. Cancel then leaves
            // the chart's settings untouched, and the change check below can compare the old inputs
            // with the new ones.
            ZalvaRa.Terminal.UzmanAyar edited = new ZalvaRa.Terminal.UzmanAyar
            {
                Dosya = chart.Settings.Uzman.Dosya,
                AlgoIzin = chart.Settings.Uzman.AlgoIzin,
                Girdiler = new System.Collections.Generic.Dictionary<string, string>(chart.Settings.Uzman.Girdiler)
            };
            // The dialog gets the edited copy, the script's definition and the chart title, and
            // the using block disposes it as soon as it closes.
            using (global::App.SettingsDialog dialog = new global::App.SettingsDialog(edited, script.Definition, chart.GetTitle()))
            {
                if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) { return; }
            }
            System.Collections.Generic.Dictionary<string, string> inputs = edited.Girdiler;
            // Each input set is sorted by its key selector before comparing, so dictionary
            // enumeration order plays no part. SequenceEqual compares KeyValuePairs by both key
            // and value, so a changed value, an added entry or a removed entry each make changed
            // true.
            bool changed = !System.Linq.Enumerable.SequenceEqual(System.Linq.Enumerable.OrderBy<System.Collections.Generic.KeyValuePair<string, string>, string>(inputs, GetConfigKey), System.Linq.Enumerable.OrderBy<System.Collections.Generic.KeyValuePair<string, string>, string>(chart.Settings.Uzman.Girdiler, GetLookupKey));
            // Applied whether or not the inputs changed; a change to this flag alone does not stop
            // or restart the host.
            chart.Settings.Uzman.AlgoIzin = edited.AlgoIzin;
            if (changed)
            {
                global::Experts.ExpertHost host;
                // The old host is taken out of ExtraMap and stopped before the new inputs are
                // stored and ActivateExpert runs, so the chart never has two hosts in the map.
                if (ExtraMap.TryGetValue(chart, out host)) { ExtraMap.Remove(chart); host.Stop(5); }
                chart.Settings.Uzman.Girdiler = edited.Girdiler;
                this.ActivateExpert(chart, script);
            }
            // Runs after every OK, even when nothing changed.
            SaveChartLayout();
            this.UpdateExpertState(chart);
        }

        /// <summary>
        /// Opens a picker with three columns of widths 200, 120 and 150. BuildNodeStatusList
        /// supplies the rows and the two callbacks handle click and activation. The using statement
        /// has no braces, so it covers only the ShowDialog call and disposes the dialog after it.
        /// </summary>
        private void ShowModuleDialog()
        {
            using (ItemPickerDialog dialog = new ItemPickerDialog(Resources.StringTable.GI(), new[] {
                    global::App.ColumnSpec.Create(Resources.StringTable.mX(), 200), global::App.ColumnSpec.Create(Resources.StringTable.mx(), 120), global::App.ColumnSpec.Create(Resources.StringTable.mY(), 150) },
                BuildNodeStatusList,
                this.OnNodeClicked, this.OnNodeActivated))
            dialog.ShowDialog(this);
        }

        private System.Windows.Forms.ToolStripItem[] CreateDocumentMenuItems(ChartPanel chart)
        {
            // The handler object holds the chart and the form, so its two handlers act on this
            // chart.
            FileMenuHandlers handlers = new FileMenuHandlers { Target = chart, Owner = this };
            System.Windows.Forms.ToolStripMenuItem openItem = CreateMenuItemWithShortcutText(Resources.StringTable.FQ(), Resources.StringTable.my(), handlers.HandleFirst);
            // A bold copy of the current font marks the first item; the original font is left as
            // it was.
            openItem.Font = new System.Drawing.Font(openItem.Font, System.Drawing.FontStyle.Bold);
            // Returns four items in this order: the bold item, the second handler item, a
            // separator, and the reload item, which uses the form's own OnReloadClick rather than
            // the chart handlers.
            return new System.Windows.Forms.ToolStripItem[] {
                openItem, CreateMenuItemWithShortcutText(Resources.StringTable.JG(), Resources.StringTable.GetString18(), handlers.HandleSecond), CreateSeparator(), CreateMenuItemWithShortcutText(Resources.StringTable.FN(), Resources.StringTable.Fn(), OnReloadClick) };
        }

        private System.Windows.Forms.ToolStripMenuItem CreateExpertMenu(ChartPanel chart)
        {
            // The handlers keep references to the edit and remove items. UpdateEnabled runs on
            // every DropDownOpening and can then set their enabled state for this chart. The first
            // item has the F7 shortcut.
            ExpertMenuHandlers handlers = new ExpertMenuHandlers { Target = chart, Owner = this };
            System.Windows.Forms.ToolStripMenuItem menu = CreateSubmenu(Resources.StringTable.EN(), new System.Windows.Forms.ToolStripItem[0]);
            handlers.EditItem = CreateMenuItem(Resources.StringTable.FQ(), System.Windows.Forms.Keys.F7, handlers.OnFirstClick);
            handlers.RemoveItem = CreateMenuItem(Resources.StringTable.JG(), System.Windows.Forms.Keys.None, handlers.OnSecondClick);
            menu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { handlers.EditItem, handlers.RemoveItem, CreateSeparator(), CreateMenuItemWithShortcutText(Resources.StringTable.FN(), Resources.StringTable.Fn(), OnRebuildClick) });
            menu.DropDownOpening += handlers.UpdateEnabled;
            return menu;
        }

        private System.Windows.Forms.ToolStripMenuItem CreateHelpMenu2()
        {
            HelpMenuHandlers handlers = new HelpMenuHandlers { Owner = this };
            // The menu is stored on the handlers so Populate can rebuild its items when the menu
            // opens.
            handlers.Menu = CreateSubmenu(Resources.StringTable.En(), new System.Windows.Forms.ToolStripItem[0]);
            // A single disabled placeholder keeps the submenu non-empty until Populate replaces it
            // on the first open.
            handlers.Menu.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(Resources.StringTable.he()) { Enabled = false });
            handlers.Menu.DropDownOpening += handlers.Populate;
            return handlers.Menu;
        }

        private System.Windows.Forms.ToolStripMenuItem CreateToolsMenu()
        {
            TemplateMenuBuilder builder = new TemplateMenuBuilder { Owner = this };
            builder.Menu = CreateSubmenu(Resources.StringTable.GI(), new System.Windows.Forms.ToolStripItem[0]);
            // Unlike the help menu, this one is also added to MenuItems.
            MenuItems.Add(builder.Menu);
            builder.Menu.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(Resources.StringTable.GetString239()));
            builder.Menu.DropDownOpening += builder.Populate;
            return builder.Menu;
        }

        private void OpenInEditor(string path)
        {
            // Passes false as OpenEditor's second argument.
            this.OpenEditor(path, false);
        }

        private void SaveNewExpert()
        {
            // PromptForText returns null on cancel and an empty string for blank input, and both
            // end the method here.
            string name = this.PromptForText(global::App.Translations.Translate(Resources.StringTable.mP()), global::App.Translations.Translate(Resources.StringTable.Er()), Resources.StringTable.EQ());
            if (string.IsNullOrEmpty(name)) { return; }
            // Each character listed by GetInvalidFileNameChars becomes '_', so the name can be
            // used as a file name in the experts folder.
            foreach (char invalid in System.IO.Path.GetInvalidFileNameChars()) { name = name.Replace(invalid, '_'); }
            string path = System.IO.Path.Combine(global::App.ExpertCompiler.ExpertsFolder(), name + global::App.FileExtensions.CSharp);
            // An existing file is never overwritten; the user gets a warning and nothing is
            // written.
            if (System.IO.File.Exists(path))
            {
                global::App.MessageDialogs.Show(this, global::App.Translations.Translate(Resources.StringTable.ES()), this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }
            // The class name keeps only letters and digits. Example: "2 fast" becomes "2fast",
            // which starts with a digit, so the prefix from ET is added in front; an empty result
            // gets the prefix alone.
            string className = new string(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(name, System.Char.IsLetterOrDigit)));
            if (className.Length == 0 || System.Char.IsDigit(className[0])) { className = Resources.StringTable.ET() + className; }
            // The template lines are joined with the GetString327 separator; the file name goes
            // into the first line and the class name into the seventh.
            string content = string.Join(Resources.StringTable.GetString327(), new[] {
                Resources.StringTable.Ex() + name + Resources.StringTable.mZ(), Resources.StringTable.mz(), Resources.StringTable.NA(), Resources.StringTable.Na(), Resources.StringTable.GetString18(),
                Resources.StringTable.NB(), Resources.StringTable.Nb() + className + Resources.StringTable.NC(), Resources.StringTable.Nc(), Resources.StringTable.GetString18(),
                Resources.StringTable.ND(), Resources.StringTable.Nd(), Resources.StringTable.NE(), Resources.StringTable.Ne(), Resources.StringTable.NF(), Resources.StringTable.Nf(),
                Resources.StringTable.Ne(), Resources.StringTable.NG(), Resources.StringTable.Ne(), Resources.StringTable.Ng(), Resources.StringTable.GetString18() });
            // The folder is created first so that the very first expert can be saved. On failure
            // the error is logged and the method returns before refreshing or opening anything.
            try { System.IO.Directory.CreateDirectory(global::App.ExpertCompiler.ExpertsFolder()); System.IO.File.WriteAllText(path, content); }
            catch (System.Exception ex) { this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GI()), ex.Message, Resources.StringTable.GetString320()); return; }
            RefreshSuggestions();
            // Passes the file name relative to the experts folder, not the combined path.
            this.OpenInEditor(name + global::App.FileExtensions.CSharp);
        }

        private string PromptForText(string title, string prompt, string initialText)
        {
            // A fixed 360 by 110 dialog centred on the form, with the form's font.
            using (System.Windows.Forms.Form dialog = new System.Windows.Forms.Form { Text = title, FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = System.Windows.Forms.FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(360, 110), Font = this.Font })
            {
                System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox { Text = initialText, Bounds = new System.Drawing.Rectangle(12, 34, 336, 23) };
                System.Windows.Forms.Button okButton = new System.Windows.Forms.Button { Text = global::App.Translations.Translate(Resources.StringTable.GetString330()), DialogResult = System.Windows.Forms.DialogResult.OK, Bounds = new System.Drawing.Rectangle(182, 72, 80, 26) };
                System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button { Text = global::App.Translations.Translate(Resources.StringTable.gO()), DialogResult = System.Windows.Forms.DialogResult.Cancel, Bounds = new System.Drawing.Rectangle(268, 72, 80, 26) };
                dialog.Controls.AddRange(new System.Windows.Forms.Control[] { new System.Windows.Forms.Label { Text = prompt, AutoSize = true, Location = new System.Drawing.Point(12, 12) }, textBox, okButton, cancelButton });
                // Enter presses OK and Escape presses Cancel through AcceptButton and
                // CancelButton.
                dialog.AcceptButton = okButton; dialog.CancelButton = cancelButton;
                // The result is trimmed, so input that is only whitespace comes back empty;
                // closing the dialog any other way gives null.
                return dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK ? textBox.Text.Trim() : null;
            }
        }

        private void ImportExpertFiles()
        {
            // Every subfolder of this root is scanned. For each of two kinds, expert files are
            // copied into a subfolder of ExpertsFolder and include files into MqlTranslator's
            // include folder.
            string root = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Resources.StringTable.NH(), Resources.StringTable.GetString319());
            // Counts for the summary: files copied, files already identical, and files of the two
            // excluded extensions that have no matching source file.
            int copied = 0, unchanged = 0, missingSource = 0;
            // Collects each source folder that exists; an empty list means nothing was found, and
            // the summary then says so.
            System.Collections.Generic.List<string> sources = new System.Collections.Generic.List<string>();
            try
            {
                if (System.IO.Directory.Exists(root))
                {
                    foreach (string terminalDir in System.IO.Directory.GetDirectories(root))
                    {
                        foreach (string kind in new[] { Resources.StringTable.Nh(), Resources.StringTable.NI() })
                        {
                            string sourceDir = System.IO.Path.Combine(terminalDir, kind, Resources.StringTable.GI());
                            if (!System.IO.Directory.Exists(sourceDir)) { continue; }
                            sources.Add(sourceDir);
                            // The first kind goes to the NJ subfolder and include version 4, the
                            // other to Ni and version 5.
                            string targetDir = System.IO.Path.Combine(global::App.ExpertCompiler.ExpertsFolder(), kind == Resources.StringTable.Nh() ? Resources.StringTable.NJ() : Resources.StringTable.Ni());
                            foreach (string file in System.IO.Directory.GetFiles(sourceDir, Resources.StringTable.Nj(), System.IO.SearchOption.AllDirectories))
                            {
                                string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                                // Files with these two extensions are never copied. The code only
                                // checks for a file with the same base name and the Mql4 or Mql5
                                // extension, and counts the file as missingSource when there is
                                // none.
                                if (extension == Resources.StringTable.NK() || extension == Resources.StringTable.Nk())
                                {
                                    if (!System.IO.File.Exists(System.IO.Path.ChangeExtension(file, extension == Resources.StringTable.NK() ? global::App.FileExtensions.Mql4 : global::App.FileExtensions.Mql5))) { missingSource++; }
                                    continue;
                                }
                                // Only Mql4, Mql5 and NL files are copied; every other extension
                                // is skipped.
                                if (extension != global::App.FileExtensions.Mql4 && extension != global::App.FileExtensions.Mql5 && extension != Resources.StringTable.NL()) { continue; }
                                // Keeps the path below sourceDir, so subfolders are reproduced
                                // under targetDir. Example: sourceDir C:\d\src and file
                                // C:\d\src\a\b.ext give a\b.ext once the leading backslash is
                                // trimmed.
                                string target = System.IO.Path.Combine(targetDir, file.Substring(sourceDir.Length).TrimStart('\\'));
                                // A byte-for-byte match counts as unchanged and is skipped. A
                                // differing target is overwritten by Copy with overwrite true and
                                // counted as copied.
                                if (System.IO.File.Exists(target) && System.Linq.Enumerable.SequenceEqual(System.IO.File.ReadAllBytes(target), System.IO.File.ReadAllBytes(file))) { unchanged++; continue; }
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                                System.IO.File.Copy(file, target, true);
                                copied++;
                            }
                            // Include files are copied only when the target is absent. Existing
                            // includes are never replaced, and include copies are not counted.
                            string includeDir = System.IO.Path.Combine(terminalDir, kind, Resources.StringTable.Nl());
                            if (System.IO.Directory.Exists(includeDir))
                            {
                                // Path.Combine with a single argument returns it as it is.
                                string includeTarget = System.IO.Path.Combine(global::Charting.MqlTranslator.IncludeFolder(kind == Resources.StringTable.Nh() ? 4 : 5));
                                foreach (string include in System.IO.Directory.GetFiles(includeDir, Resources.StringTable.NM(), System.IO.SearchOption.AllDirectories))
                                {
                                    string target = System.IO.Path.Combine(includeTarget, include.Substring(includeDir.Length).TrimStart('\\'));
                                    if (System.IO.File.Exists(target)) { continue; }
                                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                                    System.IO.File.Copy(include, target, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) { this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GI()), ex.Message, Resources.StringTable.GetString320()); }
            RefreshSuggestions();
            // With no source folders, a single not-found message is shown. Otherwise the text is
            // formatted with copied and unchanged, and the missingSource note is appended only
            // when that count is above zero.
            string summary = sources.Count == 0 ? global::App.Translations.Translate(Resources.StringTable.Nn()) : string.Format(global::App.Translations.Translate(Resources.StringTable.Nm()), copied, unchanged) + (missingSource > 0 ? Resources.StringTable.gV() + string.Format(global::App.Translations.Translate(Resources.StringTable.NN()), missingSource) : Resources.StringTable.GetString18());
            // The log gets the summary with every GetString327 separator replaced by GetString323,
            // while the message box below shows it unchanged.
            this.AddLogEntry(global::App.Translations.Translate(Resources.StringTable.GI()), summary.Replace(Resources.StringTable.GetString327(), Resources.StringTable.GetString323()), Resources.StringTable.GetString324());
            global::App.MessageDialogs.Show(this, summary, global::App.Translations.Translate(Resources.StringTable.mp()), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Returns what CalculateProfit returns and ignores its out value.
        /// </summary>
        private double EvaluateCurrent(System.Collections.Generic.Dictionary<string, object> row) { double value; return this.itemCatalog.CalculateProfit(row, out value); }

        /// <summary>
        /// Ignores CalculateProfit's return and gives back the out value instead. Both methods are
        /// passed to BuildAccountSnapshot as delegates.
        /// </summary>
        private double EvaluateDefault(System.Collections.Generic.Dictionary<string, object> row) { double value; this.itemCatalog.CalculateProfit(row, out value); return value; }

        /// <summary>
        /// Works in three stages: it starts queued experts on charts that are now ready, rebuilds
        /// the account snapshot when forced or when symbols changed, then ticks the hosts whose
        /// chart symbol changed. Once ExtraMap has entries, changedSymbols must not be null,
        /// because its Count is read.
        /// </summary>
        private void RefreshDocuments(System.Collections.Generic.HashSet<string> changedSymbols, bool force)
        {
            if (this.Selection == null) { return; }
            // Queued charts are started only while IsBusy is set, which SetAlgoEnabled mirrors.
            // The loop walks a copy because it removes charts from OrderedItems.
            if (this.OrderedItems.Count > 0 && this.IsBusy)
            {
                foreach (ChartPanel chart in this.OrderedItems.ToArray())
                {
                    // Disposed charts are dropped. Charts without a loaded series, an instrument
                    // or an expert stay queued for a later call.
                    if (chart.IsDisposed) { this.OrderedItems.Remove(chart); continue; }
                    if (chart.Series == null || !chart.Series.IsLoaded || chart.Instrument == null || chart.Settings.Uzman == null) { continue; }
                    this.OrderedItems.Remove(chart);
                    ScriptRecord script = this.LoadExpertFile(chart.Settings.Uzman.Dosya, false, false);
                    // When the script fails to load, the caption is cleared and the expert state
                    // display is updated instead of starting a host.
                    if (script != null) { this.ActivateExpert(chart, script); } else { chart.Caption = null; this.UpdateExpertState(chart); }
                }
            }
            // With no running host there is nothing to refresh or tick.
            if (this.ExtraMap.Count == 0) { return; }
            if (force || changedSymbols.Count > 0)
            {
                ZalvaRa.Terminal.HesapAnlik snapshot = this.Selection.BuildAccountSnapshot(this.StateMap, this.EvaluateCurrent, this.EvaluateDefault);
                this.Selection.Snapshot = snapshot;
                // ConfigPath holds the last Imza seen and must not be null, since its Length is
                // read. The first change from empty to the fs value counts as initial and leaves
                // the hosts alone; any other change asks every host to refresh.
                if (snapshot.Imza != this.ConfigPath)
                {
                    bool initial = this.ConfigPath.Length == 0 && snapshot.Imza == Resources.StringTable.fs();
                    this.ConfigPath = snapshot.Imza;
                    if (!initial) { foreach (global::Experts.ExpertHost host in this.ExtraMap.Values) { host.RequestRefresh(); } }
                }
            }
            if (changedSymbols.Count == 0) { return; }
            foreach (System.Collections.Generic.KeyValuePair<ChartPanel, global::Experts.ExpertHost> entry in this.ExtraMap)
            {
                ChartPanel chart = entry.Key;
                // Only charts with an instrument and a series whose DefaultName is in
                // changedSymbols get a tick, together with symbol info for their timeframe and an
                // array copy of their bars.
                if (chart.Instrument == null || chart.Series == null || !changedSymbols.Contains(chart.Instrument.DefaultName)) { continue; }
                entry.Value.Tick(global::App.AccountMonitor.BuildSymbolInfo(chart.Instrument, chart.Settings.Tf), chart.Series.Bars.ToArray());
            }
        }

        private void ClearDocumentViews()
        {
            // Takes an array copy of the hosts and stops each one with argument 9 before the map
            // is cleared.
            foreach (global::Experts.ExpertHost host in System.Linq.Enumerable.ToArray(this.ExtraMap.Values)) { host.Stop(9); }
            this.ExtraMap.Clear();
        }

        private void StartBackgroundWork()
        {
            // IsEditing is set before queueing, so further calls return at once until something
            // clears it, and at most one LoadAccountInfo is queued from here at a time.
            if (this.IsEditing) { return; }
            this.IsEditing = true;
            System.Threading.ThreadPool.QueueUserWorkItem(this.LoadAccountInfo);
        }

        private void QueueReport(string id)
        {
            // The action carries the id and the form to the thread-pool callback; this method does
            // not wait for the export.
            ExportAction action = new ExportAction { Id = id, Owner = this };
            System.Threading.ThreadPool.QueueUserWorkItem(action.Export);
        }

        /// <summary>
        /// Returns false only when the user declines the trust dialog. Test mode, a source that
        /// cannot be read, an approved hash and an accepted dialog all return true.
        /// </summary>
        private bool RegisterExpert(string file, ScriptRecord script)
        {
            ExpertRegistrar registrar = new ExpertRegistrar { Owner = this };
            if (ZalvaRa.Terminal.TAyar.SinamaModu) { return true; }
            string source;
            try { source = System.IO.File.ReadAllText(System.IO.Path.Combine(global::App.ExpertCompiler.ExpertsFolder(), file)); }
            catch { return true; }
            // The hash is of the source text, so any edit to the file gives a new hash and asks
            // the user again.
            string hash = ComputeSha256(source);
            if (settings.OnayliEalar.Contains(hash)) { return true; }
            if (!this.ConfirmTrust(global::App.ExpertCompiler.GetFileStem(file))) { this.statusLabel.Text = global::App.Translations.Translate(Resources.StringTable.NO()); return false; }
            // The approved hash is saved at once, so later loads of the same text skip the dialog.
            settings.OnayliEalar.Add(hash); settings.Save();
            string extension = global::App.FileExtensions.GetExtension(file).TrimStart('.');
            // Source with the No extension is used as it is. Other files are translated, as
            // version 4 for NP and 5 otherwise; if translation throws, code stays empty.
            string code = extension == Resources.StringTable.No() ? source : Resources.StringTable.GetString18();
            if (extension != Resources.StringTable.No()) { try { code = global::Charting.MqlTranslator.TranslateFile(System.IO.Path.Combine(global::App.ExpertCompiler.ExpertsFolder(), file), extension == Resources.StringTable.NP() ? 4 : 5).CSharpCode; } catch { } }
            System.Collections.Generic.List<object> inputs = new System.Collections.Generic.List<object>();
            // Each input becomes a dictionary of its name and default value.
            foreach (ZalvaRa.Terminal.KumGirdi input in script.Definition.Girdiler) { inputs.Add(new System.Collections.Generic.Dictionary<string, object> { { Resources.StringTable.Hy(), input.Ad }, { Resources.StringTable.Np(), input.Varsayilan } }); }
            // A null about or version becomes GetString18.
            string about = script.Definition.Hakkinda ?? Resources.StringTable.GetString18();
            string version = script.Definition.Surum ?? Resources.StringTable.GetString18();
            registrar.Parameters = new System.Collections.Generic.Dictionary<string, object> {
                { Resources.StringTable.Hy(), global::App.ExpertCompiler.GetFileStem(file) }, { Resources.StringTable.NQ(), extension }, { Resources.StringTable.Nq(), source }, { Resources.StringTable.NR(), code }, { Resources.StringTable.Nr(), about }, { Resources.StringTable.NS(), version }, { Resources.StringTable.Ns(), inputs } };
            registrar.Target = global::App.ExpertCompiler.GetFileStem(file);
            // Registration runs on the thread pool, and the true result does not wait for it.
            System.Threading.ThreadPool.QueueUserWorkItem(registrar.Execute);
            return true;
        }

        /// <summary>
        /// A null text is hashed as GetString18. The UTF-8 bytes are hashed, and each of the 32
        /// hash bytes is formatted with NT and concatenated.
        /// </summary>
        private static string ComputeSha256(string text) { using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create()) { byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? Resources.StringTable.GetString18())); System.Text.StringBuilder builder = new System.Text.StringBuilder(); foreach (byte b in hash) { builder.Append(b.ToString(Resources.StringTable.NT())); } return builder.ToString(); } }

        private bool ConfirmTrust(string name)
        {
            using (System.Windows.Forms.Form dialog = new System.Windows.Forms.Form { Text = global::App.Translations.Translate(Resources.StringTable.Nt()), FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = System.Windows.Forms.FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(460, 250), Font = this.Font })
            {
                // ButtonEnabler links the checkbox to the OK button, which starts disabled, so OK
                // can only be pressed after the box is checked.
                ButtonEnabler enabler = new ButtonEnabler();
                System.Windows.Forms.Label titleLabel = new System.Windows.Forms.Label { Text = Resources.StringTable.GK() + name + Resources.StringTable.GK(), Font = new System.Drawing.Font(this.Font.FontFamily, 10f, System.Drawing.FontStyle.Bold), Bounds = new System.Drawing.Rectangle(16, 14, 428, 22) };
                System.Windows.Forms.Label noticeLabel = new System.Windows.Forms.Label { Bounds = new System.Drawing.Rectangle(16, 40, 428, 120), Text = global::App.Translations.Translate(Resources.StringTable.NU()) };
                enabler.Check = new System.Windows.Forms.CheckBox { Text = global::App.Translations.Translate(Resources.StringTable.Nu()), AutoSize = true, Location = new System.Drawing.Point(16, 168) };
                enabler.Button = new System.Windows.Forms.Button { Text = global::App.Translations.Translate(Resources.StringTable.NV()), Bounds = new System.Drawing.Rectangle(250, 210, 110, 28), DialogResult = System.Windows.Forms.DialogResult.OK, Enabled = false };
                System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button { Text = global::App.Translations.Translate(Resources.StringTable.gO()), Bounds = new System.Drawing.Rectangle(366, 210, 78, 28), DialogResult = System.Windows.Forms.DialogResult.Cancel };
                enabler.Check.CheckedChanged += enabler.OnCheckChanged;
                dialog.Controls.AddRange(new System.Windows.Forms.Control[] { titleLabel, noticeLabel, enabler.Check, enabler.Button, cancelButton });
                dialog.AcceptButton = enabler.Button; dialog.CancelButton = cancelButton;
                // True only when the dialog closes with OK and the checkbox is still checked.
                return dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK && enabler.Check.Checked;
            }
        }

        internal void OpenExpertFile(string file)
        {
            // Works only on the active chart; with none, nothing happens.
            ChartPanel chart = this.chartHost2.ActiveDocument;
            if (chart == null) { return; }
            ScriptRecord script = this.LoadExpertFile(file, false, true);
            if (script == null) { return; }
            // Any expert on the chart is stopped before its settings are replaced with a new
            // UzmanAyar that has only the file set.
            this.StopExpert(chart, 1);
            chart.Settings.Uzman = new ZalvaRa.Terminal.UzmanAyar { Dosya = file };
            this.ActivateExpert(chart, script);
            // The pages node is expanded only when the outline and its root exist.
            if (this.Outline != null && this.Outline.PagesRoot != null) { this.Outline.PagesRoot.Expand(); }
        }

        internal void SetAlgoEnabled(bool enabled)
        {
            this.settings.AlgoAcik = enabled;
            // Selection.IsBusy mirrors the flag, and RefreshDocuments checks it before starting
            // queued experts.
            if (this.Selection != null) { this.Selection.IsBusy = enabled; }
            this.UpdateAlgoButton();
        }

        /// <summary>
        /// The Experts page (ExpertsLogGrid): programs' output, their trade results and the messages of
        /// loading them; the terminal's own entries go to AddLogEntry.
        /// </summary>
        public void AppendLogEntry(string source, string message, string level)
        {
            // Returns without logging anything to file when the grid is missing or disposed.
            if (this.ExpertsLogGrid == null || this.ExpertsLogGrid.IsDisposed) { return; }
            // The ImageKey is the level itself when it matches one of the two known keys, and dX
            // for any other level.
            System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(new[] { System.DateTime.Now.ToString(Resources.StringTable.dW()), source, message }) { ImageKey = level == Resources.StringTable.GetString320() ? Resources.StringTable.GetString320() : level == Resources.StringTable.dw() ? Resources.StringTable.dw() : Resources.StringTable.dX() };
            this.ExpertsLogGrid.Items.Add(item);
            // The grid is capped at 3000 rows: each add past the cap removes the oldest row.
            if (this.ExpertsLogGrid.Items.Count > 3000) { this.ExpertsLogGrid.Items.RemoveAt(0); }
            item.EnsureVisible();
            // Test mode writes to the grid only.
            if (ZalvaRa.Terminal.TAyar.SinamaModu) { return; }
            // Appends the timestamp, source and message, joined by dZ, to a file in the dx folder
            // whose name includes the current time formatted with dY. Write errors are swallowed,
            // and the grid entry stays.
            try { string folder = System.IO.Path.Combine(ZalvaRa.Terminal.TAyar.Klasor, Resources.StringTable.dx()); System.IO.Directory.CreateDirectory(folder); System.IO.File.AppendAllText(System.IO.Path.Combine(folder, Resources.StringTable.Nv() + System.DateTime.Now.ToString(Resources.StringTable.dY()) + Resources.StringTable.dy()), string.Join(Resources.StringTable.dZ(), new[] { item.SubItems[0].Text, source, message }) + Resources.StringTable.GetString327()); }
            catch { }
        }

        /// <summary>
        /// Keeps the dropdown open when an item is clicked; it still closes for any other reason.
        /// </summary>
        private static void CancelItemClickClose(object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e) { if (e.CloseReason == System.Windows.Forms.ToolStripDropDownCloseReason.ItemClicked) { e.Cancel = true; } }

        /// <summary>
        /// Matches visible items whose name starts with the GetString20 prefix, except the item
        /// named GetString27.
        /// </summary>
        private static bool IsVisibleExpertItem(System.Windows.Forms.ToolStripItem item) { return item.Name.StartsWith(Resources.StringTable.GetString20()) && item.Name != Resources.StringTable.GetString27() && item.Visible; }

        /// <summary>
        /// Drops the first two characters of the name and throws for names shorter than two.
        /// </summary>
        private static string GetItemKey(System.Windows.Forms.ToolStripItem item) { return item.Name.Substring(2); }

        /// <summary>
        /// Clears activeView only when it is this box.
        /// </summary>
        private void ClearChildWindow(SuggestBox box) { if (this.activeView == box) { this.activeView = null; } }

        /// <summary>
        /// Depth-first walk with a stack, root first. Children are popped in reverse order: a root
        /// with children A and B gives root, B, B's descendants, then A.
        /// </summary>
        private static System.Collections.Generic.List<System.Windows.Forms.Control> FlattenControls(System.Windows.Forms.Control root) { System.Collections.Generic.List<System.Windows.Forms.Control> result = new System.Collections.Generic.List<System.Windows.Forms.Control>(); System.Collections.Generic.Stack<System.Windows.Forms.Control> stack = new System.Collections.Generic.Stack<System.Windows.Forms.Control>(); stack.Push(root); while (stack.Count > 0) { System.Windows.Forms.Control current = stack.Pop(); result.Add(current); foreach (System.Windows.Forms.Control child in current.Controls) { stack.Push(child); } } return result; }

        private ChartPanel GetActiveDocument() { return this.chartHost2.ActiveDocument; }

        /// <summary>
        /// Invalidate followed by Update repaints at once instead of waiting for the message queue.
        /// </summary>
        private static void ExpressionEvaluator(ChartPanel chart) { chart.Invalidate(); chart.Update(); }

        /// <summary>
        /// Keeps the UI responsive while waiting, so events can run re-entrantly here. It sleeps in
        /// 20 ms steps and can overrun the wait by up to about one step.
        /// </summary>
        private static void PumpMessagesFor(int milliseconds) { System.DateTime start = System.DateTime.Now; while ((System.DateTime.Now - start).TotalMilliseconds < milliseconds) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); } }

        /// <summary>
        /// Alpha is ignored and each channel may differ by up to 8. Example: (100,50,0) and
        /// (108,42,8) match, but an R of 109 would not.
        /// </summary>
        private static bool ColorsNearlyEqual(System.Drawing.Color first, System.Drawing.Color second) { return System.Math.Abs(first.R - second.R) <= 8 && System.Math.Abs(first.G - second.G) <= 8 && System.Math.Abs(first.B - second.B) <= 8; }

        /// <summary>
        /// Returns the form so calls can be chained.
        /// </summary>
        private System.Windows.Forms.Form ShowHelpPage() { this.SetToolChecked(Resources.StringTable.NW(), true); return this; }

        /// <summary>
        /// Clearing the saved order before rebuilding makes the tool strip use its default order.
        /// </summary>
        private System.Windows.Forms.Form ResetToolbar() { this.settings.AracZamanSira = null; this.RebuildToolStrip(); this.ApplyToolbarVisibility(); return this; }

        /// <summary>
        /// R must exceed 60, G must lie strictly between 0.6R and 0.95R, and B must be below 0.35R.
        /// Example: for R=200, G must be between 120 and 190 and B below 70, so (200,150,40)
        /// counts.
        /// </summary>
        private static bool IsOrangeColor(System.Drawing.Color color) { return color.R > 60 && color.G > color.R * 0.6 && color.G < color.R * 0.95 && color.B < color.R * 0.35; }

        /// <summary>
        /// Each toggle flips one settings flag and reapplies the visibility of all toolbars.
        /// </summary>
        private void ToggleStandardTools() { this.settings.AracStandart = !this.settings.AracStandart; this.ApplyToolbarVisibility(); }

        private void ToggleProcessTools() { this.settings.AracIslem = !this.settings.AracIslem; this.ApplyToolbarVisibility(); }

        private void ToggleDrawingTools() { this.settings.AracCizim = !this.settings.AracCizim; this.ApplyToolbarVisibility(); }

        private void ToggleTimeTools() { this.settings.AracZaman = !this.settings.AracZaman; this.ApplyToolbarVisibility(); }

        private void OnRefreshClicked2(object sender, System.EventArgs e) => this.CustomizeToolbars();

        /// <summary>
        /// Same traversal and order as FlattenControls.
        /// </summary>
        private static System.Collections.Generic.List<System.Windows.Forms.Control> FlattenControlList(System.Windows.Forms.Control root) { System.Collections.Generic.List<System.Windows.Forms.Control> result = new System.Collections.Generic.List<System.Windows.Forms.Control>(); System.Collections.Generic.Stack<System.Windows.Forms.Control> stack = new System.Collections.Generic.Stack<System.Windows.Forms.Control>(); stack.Push(root); while (stack.Count > 0) { System.Windows.Forms.Control current = stack.Pop(); result.Add(current); foreach (System.Windows.Forms.Control child in current.Controls) { stack.Push(child); } } return result; }

        private ChartPanel GetSelectedDocument() { return this.chartHost2.ActiveDocument; }

        /// <summary>
        /// Repaints immediately, as ExpressionEvaluator does.
        /// </summary>
        private static void RefreshDocumentView(ChartPanel chart) { chart.Invalidate(); chart.Update(); }

        /// <summary>
        /// Same wait as PumpMessagesFor.
        /// </summary>
        private static void WaitWithMessages(int milliseconds) { System.DateTime start = System.DateTime.Now; while ((System.DateTime.Now - start).TotalMilliseconds < milliseconds) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); } }

        /// <summary>
        /// Counts the chart's objects that ObjectNameFilter.MatchesType accepts for the given type
        /// name.
        /// </summary>
        private static int CountObjectsNamed(ChartPanel chart, string typeName) { ObjectNameFilter filter = new ObjectNameFilter { TypeName = typeName }; return System.Linq.Enumerable.Count<ZalvaRa.Terminal.NesneAyar>(chart.Settings.Nesneler, filter.MatchesType); }

        /// <summary>
        /// Aims at the centre of the item. Example: bounds (10,4,24,22) give x=22 and y=15, and
        /// lParam = 15&lt;&lt;16 | 22 = 983062. It sends the two messages to the tool strip at that
        /// point, then pumps messages so their handlers run before GetContextMenu reads the menu.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip ShowContextMenuAt(System.Windows.Forms.ToolStripItem item) { System.Drawing.Rectangle bounds = item.Bounds; int x = bounds.Left + bounds.Width / 2; int y = bounds.Top + bounds.Height / 2; nint lParam = (System.IntPtr)((y << 16) | (x & 0xFFFF)); SendMessageW(this.toolStrip.Handle, 0x204, (System.IntPtr)0x2, lParam); SendMessageW(this.toolStrip.Handle, 0x205, System.IntPtr.Zero, lParam); System.Windows.Forms.Application.DoEvents(); return this.GetContextMenu(); }

        private static System.Collections.Generic.List<System.Windows.Forms.Control> FlattenControlSet(System.Windows.Forms.Control root) { System.Collections.Generic.List<System.Windows.Forms.Control> result = new System.Collections.Generic.List<System.Windows.Forms.Control>(); System.Collections.Generic.Stack<System.Windows.Forms.Control> stack = new System.Collections.Generic.Stack<System.Windows.Forms.Control>(); stack.Push(root); while (stack.Count > 0) { System.Windows.Forms.Control current = stack.Pop(); result.Add(current); foreach (System.Windows.Forms.Control child in current.Controls) { stack.Push(child); } } return result; }

        /// <summary>
        /// Needs an active document, since the result is used without a null check. It turns the
        /// crosshair off, raises a mouse leave and only invalidates, so the repaint waits for the
        /// message queue.
        /// </summary>
        private System.Windows.Forms.Form RedrawDocument() { ChartPanel chart = this.chartHost2.ActiveDocument; chart.CrosshairMode = false; chart.RaiseMouseLeave(); chart.Invalidate(); return this; }
    }
}

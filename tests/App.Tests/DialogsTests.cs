/*
 * UI tests for the terminal's dialogs and editors. Most create the real form, show it, and drive
 * it through its buttons, list boxes and internal methods rather than through a live server. Tests
 * that need the network either stop before any request goes out, as with the upload size limit and
 * the order window's lot step, or start their own backend broker on a free local port. Key presses
 * and clicks go through reflection into WinForms (and, for one test, Mono's message layer). This
 * is how a test reaches handling that public members don't expose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Charting;
using Resources;
using Xunit;

namespace App.Tests
{
    public class DialogsTests
    {
        // Settings and global variables are written under a temporary folder, never the user's.
        static DialogsTests()
        {
            // The folder is set only if no earlier code set one, so it is created once for the
            // class and shared with any folder already chosen.
            if (Environment.GetEnvironmentVariable(StringTable.aeR()) == null)
                Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "dialogs-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Sends a key down message (256) with the low 16 bits of the key code, through the
        /// editor's protected ProcessCmdKey. The result shows whether the editor handled the
        /// shortcut itself.
        /// </summary>
        private static bool Press(CodeEditor editor, Keys keys)
        {
            Message message = Message.Create(editor.Editor.Handle, 256, (System.IntPtr)((int)keys & 65535), System.IntPtr.Zero);
            MethodInfo process = typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)process.Invoke(editor.Editor, new object[] { message, keys });
        }

        /// <summary>
        /// Caret line counted from 1, matching GoToLine and the compiler messages below.
        /// </summary>
        private static int Line(CodeEditor editor)
        {
            return editor.Editor.GetLineFromCharIndex(editor.Editor.SelectionStart) + 1;
        }

        [Fact]
        public void CodeEditorFindsWrapsSavesAndJumpsToTheFirstError()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mq4");
            // Four lines: "total", "subtotal", "Total" and "total" again. This tells whole-word
            // matching apart from case matching.
            File.WriteAllText(path, "int total;\r\nsubtotal = 1;\r\nint Total;\r\ntotal++;\r\n");
            using (Form host = new Form())
            {
                CodeEditor editor = new CodeEditor("demo.mq4", path, false);
                host.Controls.Add(editor);
                host.Show();
                // With the caret inside "total", Ctrl+F fills the find box with the word under the
                // caret.
                editor.GoToLine(1, 5);
                Assert.True(Press(editor, Keys.Control | Keys.F));
                Form find = editor.FindWindow();
                // Controls are reached by index: 1 is the search text, 2 the whole-word box and 5
                // the find-next button.
                Assert.Equal("total", ((ComboBox)find.Controls[1]).Text);
                ((CheckBox)find.Controls[2]).Checked = true; // whole word
                editor.GoToLine(1, 1);
                ((Button)find.Controls[5]).PerformClick();
                Assert.Equal(1, Line(editor));
                Assert.True(Press(editor, Keys.F3));
                Assert.Equal(3, Line(editor)); // "subtotal" is not a whole word, "Total" matches without case
                Press(editor, Keys.F3);
                Press(editor, Keys.F3);
                Assert.Equal(1, Line(editor));
                // Wrapping is reported in the status text.
                Assert.Contains("continued", editor.StatusText());
                ((ComboBox)find.Controls[1]).Text = "missing";
                ((Button)find.Controls[5]).PerformClick();
                Assert.Contains("missing", editor.StatusText());

                // An edit that hasn't been saved makes the editor dirty.
                editor.Editor.AppendText("x");
                Assert.True(editor.IsDirty());
                // Two compiler-style messages in file(line,col) form. Only the one marked error is
                // counted.
                editor.ProblemProvider = e => new List<string> { "demo.mq4(3,5) : warning CS0168: unused", "demo.mq4(4,2) : error CS1002: ; expected" };
                // Refreshing saves the document first, so it is clean afterwards and the appended
                // "x" is on disk.
                editor.RefreshProblems();
                Assert.False(editor.IsDirty());
                Assert.EndsWith("x", File.ReadAllText(path));
                Assert.Equal(1, editor.ErrorCount());
                Assert.Equal(4, Line(editor));
            }
            File.Delete(path);
        }

        [Fact]
        public void VerificationRefusesADocumentOverTenMegabytesWithoutSendingIt()
        {
            string path = Path.GetTempFileName();
            // SetLength makes an 11 MB file without writing its contents, 1 MB over the limit.
            using (FileStream stream = new FileStream(path, FileMode.Create)) stream.SetLength(11 * 1024 * 1024);
            ApiSession session = new ApiSession(new ZalvaRa.Terminal.TSunucu { Url = "http://127.0.0.1:9/api", Tenant = "" });
            using (SyncDialog dialog = new SyncDialog(session))
            {
                // The size check runs before any upload, so the session's endpoint is never
                // reached.
                dialog.StartUpload("id_front", path);
                Assert.Equal("File is too large (max 10 MB)", dialog.summaryText);
            }
            File.Delete(path);
        }

        [Fact]
        public void TranslationReturnsTheScriptAsOneClassWithALineMap()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mq4");
            File.WriteAllText(path, "input int Period = 14;\r\n\r\nvoid OnTick()\r\n{\r\n   double last = Close[0];\r\n}\r\n");
            // The translated result keeps the source file's name and the script's own expressions
            // such as Close[0].
            MqlTranslation result = MqlTranslator.TranslateFile(path, 4);
            File.Delete(path);
            Assert.Equal(Path.GetFileName(path), result.FileName);
            Assert.Contains("Close[0]", result.CSharpCode);
            // Generated lines map to 0, the script's text to its first line.
            Assert.Contains(0, result.SourceLines);
            Assert.Contains(1, result.SourceLines);
        }

        /// <summary>
        /// Records the description of every reported order. An empty list shows that no order got
        /// as far as being sent.
        /// </summary>
        private sealed class Journal : OrderLog
        {
            public readonly List<string> Lines = new List<string>();
            public void ReportOrderResult(string description, string error, int elapsedMs) { Lines.Add(description); }
        }

        [Fact]
        public void OrderWindowRefusesAVolumeOffTheLotStepWithoutSendingIt()
        {
            // IsScaled is global, so its old value is restored in finally.
            bool scaled = Formatter.IsScaled;
            Formatter.IsScaled = true;
            try
            {
                ApiSession session = new ApiSession(new ZalvaRa.Terminal.TSunucu { Url = "http://127.0.0.1:9/api", Tenant = "" });
                // Lot step 0.1, so a volume of 0.15 is off the step.
                Instrument instrument = new Instrument { Name = "EURUSD", DefaultName = "EURUSD", MinStep = 0.1, Multiplier = 1000, Volume = 1.1 };
                Journal journal = new Journal();
                using (TradeForm form = new TradeForm(journal, session, new InstrumentSet(), new ZalvaRa.Terminal.TAyar(), TradeForm.OrderMode.Basic, instrument, null, StringTable.GetString709()))
                {
                    form.Show();
                    form.Prefill(StringTable.GetString709(), 0.15, 0, 0, 0);
                    // The order is refused before sending: the form is not left busy, it shows a
                    // status message, and nothing reaches the journal.
                    form.PlaceOrder(1);
                    Assert.False(form.IsBusy);
                    Assert.NotEqual("", form.StatusText);
                    Assert.Empty(journal.Lines);
                }
            }
            finally
            {
                Formatter.IsScaled = scaled;
            }
        }

        [Fact]
        public void DirectoryFindsTheBrokersServersAndTheLoginFormSignsInOnOneAndStopsAtTheOneTimeCode()
        {
            // Loads the backend's handlers from the terminal's assembly, then runs a broker on a
            // free local port with the test's backend.conf.
            Backend.S.Load(typeof(ApiSession).Assembly);
            int port = ScreenTests.FreePort();
            Backend.Broker broker = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), port, 7);
            broker.Start();
            try
            {
                ZalvaRa.Terminal.TAyar settings = new ZalvaRa.Terminal.TAyar { DizinUrl = "http://127.0.0.1:" + port + "/dir/" };
                // A two-letter query finds no servers.
                Assert.Empty(ServerLocator.ListServers(settings, "St"));
                settings.Sunucular = ServerLocator.ListServers(settings, "stand-in");
                Assert.Equal(new[] { "StandIn-Demo", "StandIn-Live" }, settings.Sunucular.Select(x => x.Ad).ToArray());
                // The account number is matched to the demo server of the list just found.
                Assert.Equal("StandIn-Demo", ServerLocator.FindServer(settings, "1234567890").Ad);
                // Opens a modal login with server, email and password filled in. A 4-second timer
                // closes it if sign-in doesn't, so ShowDialog can't block the test forever.
                Func<string, string, string, LoginForm> signIn = (server, email, password) =>
                {
                    LoginForm login = new LoginForm(settings) { PreferredServerName = server, PreferredEmail = email, PendingPassword = password };
                    Timer stop = new Timer { Interval = 4000 };
                    stop.Tick += (s, e) => { stop.Stop(); login.Close(); };
                    stop.Start();
                    login.ShowDialog();
                    stop.Stop();
                    return login;
                };
                int height;
                using (LoginForm login = signIn("StandIn-Demo", "demo@example.com", "demo123"))
                {
                    Assert.Equal(DialogResult.OK, login.DialogResult);
                    Assert.Equal("StandIn-Demo", login.CurrentServer.Ad);
                    Assert.Equal(StringTable.Tw(), login.CurrentSession.GetRole());
                    // The height after a normal sign-in is the baseline for the one-time code
                    // case.
                    height = login.ClientSize.Height;
                }
                // The account needs a one-time code: no session, and the code box opens below.
                using (LoginForm login = signIn("StandIn-Live", "live@example.com", "live123"))
                {
                    Assert.NotEqual(DialogResult.OK, login.DialogResult);
                    Assert.Null(login.CurrentSession);
                    // The code box adds 32 pixels below the form.
                    Assert.Equal(height + 32, login.ClientSize.Height);
                }
            }
            finally
            {
                // The broker is stopped even when an assertion fails, freeing its port.
                broker.Stop();
            }
        }

        [Fact]
        public void ToolbarOrderPutsASeparatorAfterTheChosenButtonMovesItAndResetsToTheDefaults()
        {
            List<string> saved = null;
            int changes = 0;
            // Defaults a, b, c. The getter returns the saved list, null meaning the defaults, and
            // the setter stores what the dialog saves.
            Setting page = new Setting("Standard", new List<string> { "a", "b", "c" }, () => saved, items => saved = items);
            Dictionary<string, ToolStripItem> buttons = new[] { "a", "b", "c" }.ToDictionary(key => key, key => (ToolStripItem)new ToolStripButton(key));
            using (PageOrderDialog dialog = new PageOrderDialog(new[] { page }, buttons, () => changes++))
            {
                dialog.Show();
                ListBox available = dialog.Controls.OfType<ListBox>().First(), order = dialog.Controls.OfType<ListBox>().Last();
                Button[] actions = dialog.Controls.OfType<Button>().ToArray(); // add, remove, up, down, reset, close
                order.SelectedIndex = 0;
                available.SelectedIndex = 0; // the separator, always first and never used up
                // Adding with "a" selected puts the separator right after it and moves the
                // selection to it, at index 1.
                actions[0].PerformClick();
                Assert.Equal(new[] { "a", StringTable.GetString239(), "b", "c" }, saved);
                Assert.Equal(1, order.SelectedIndex);
                // Moving up puts the separator before "a".
                actions[2].PerformClick();
                Assert.Equal(new[] { StringTable.GetString239(), "a", "b", "c" }, saved);
                actions[4].PerformClick();
                // Reset stores null and shows the defaults again. Each of the three actions
                // reported one change.
                Assert.Null(saved);
                Assert.Equal(new object[] { "a", "b", "c" }, order.Items.Cast<object>().ToArray());
                Assert.Equal(3, changes);
            }
        }

        [Fact]
        public void GlobalVariablesEditorAddsTheValueItIsGivenAndDeletesTheSelectedOne()
        {
            string name = "dialogs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The first prompt is answered with the name and the second with "1,5", which is
            // stored as 1.5, so a comma decimal is accepted.
            Queue<string> answers = new Queue<string>(new[] { name, "1,5" });
            using (VariableEditorForm form = new VariableEditorForm((title, value) => answers.Dequeue()))
            {
                form.Show();
                Button[] buttons = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToArray(); // close, delete, edit, add
                // Button 3 adds. DoEvents lets any posted work from the click finish before the
                // stored value is read.
                buttons[3].PerformClick();
                Application.DoEvents();
                double value;
                Assert.True(ZalvaRa.Ea.GlobalDegiskenler.TryGet(name, out value));
                Assert.Equal(1.5, value);
                Assert.Contains(name + "=", form.Summary());
                ListView list = form.Controls.OfType<ListView>().Single();
                // Rows are matched by Tag, since other variables may already exist in the shared
                // folder.
                list.Items.Cast<ListViewItem>().Single(row => (string)row.Tag == name).Selected = true;
                // Button 1 deletes the selected variable from storage, not just from the list.
                buttons[1].PerformClick();
                Assert.False(ZalvaRa.Ea.GlobalDegiskenler.Var(name));
            }
        }

        [Fact]
        public void PopupPricesListTheSymbolsAndUpdateOnlyTheChangedOnesWhileShown()
        {
            // Here Volume is what the list shows as each symbol's bid.
            Instrument euro = new Instrument { Name = "EURUSD", DefaultName = "EURUSD", Volume = 1.1 }, pound = new Instrument { Name = "GBPUSD", DefaultName = "GBPUSD", Volume = 1.2 };
            using (QuoteMonitorForm form = new QuoteMonitorForm(new ZalvaRa.Terminal.TAyar(), () => new List<Instrument> { euro, pound }))
            {
                form.Show();
                ListView list = form.Controls.OfType<ListView>().Single();
                Assert.Equal(2, form.ItemCount);
                string poundBid = list.Items[1].SubItems[1].Text;
                euro.Volume = 1.3;
                pound.Volume = 1.4;
                // Only rows named in the set are redrawn, so the pound's row keeps its old text
                // though its price changed.
                form.RefreshChangedItems(new HashSet<string> { "EURUSD" });
                Assert.Equal(euro.FormatPrice(euro.Bid), list.Items[0].SubItems[1].Text);
                Assert.Equal(poundBid, list.Items[1].SubItems[1].Text);
                form.Hide();
                // While hidden the form ignores updates, even for a named symbol.
                form.RefreshChangedItems(new HashSet<string> { "GBPUSD" });
                Assert.Equal(poundBid, list.Items[1].SubItems[1].Text);
            }
        }

        [Fact]
        public void ChartSymbolSuggestionsPutPrefixMatchesFirstFoldTurkishIAndPickOnEnter()
        {
            List<Instrument> symbols = new[] { "EURUSD", "USDJPY", "İSCTR", "USDCHF", "XAUUSD" }.Select(name => new Instrument { Name = name, DefaultName = name, Suffix = "" }).ToList();
            using (Form host = new Form())
            {
                ChartPanel chart = new ChartPanel(new ZalvaRa.Terminal.GrafikAyar()) { Dock = DockStyle.Fill };
                host.Controls.Add(chart);
                host.Show();
                Instrument picked = null;
                SuggestBox box = new SuggestBox(chart, symbols, "us");
                box.OnPicked += (symbol, period) => picked = symbol;
                // "us" puts symbols that start with it first, then those that contain it, each
                // group in order. İSCTR doesn't match.
                Assert.Equal(new[] { "USDCHF", "USDJPY", "EURUSD", "XAUUSD" }, box.ResultList.Items.Cast<object>().Select(item => item.ToString()).ToArray());
                // The dotless "ı" folds to match the dotted capital "İ", so only İSCTR is left.
                box.SearchBox.Text = "ıs";
                Assert.Equal(new[] { "İSCTR" }, box.ResultList.Items.Cast<object>().Select(item => item.ToString()).ToArray());
                // Committing fires OnPicked with the highlighted symbol.
                box.CommitSelection();
                Assert.Equal("İSCTR", picked.Name);
            }
        }

        [Fact]
        public void ColourChosenFromTheListIsSetAndTheNextClickStillRuns()
        {
            using (Form host = new Form())
            {
                ColorPickerControl picker = new ColorPickerControl(false);
                host.Controls.Add(picker);
                host.Shown += delegate
                {
                    // A click through Mono's message loop, which reads its keyboard capture strip's handle on a mouse-down (and releases the strip).
                    Type message = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
                    MethodInfo post = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), message, typeof(IntPtr), typeof(IntPtr) }, null);
                    Action click = () => post.Invoke(null, new object[] { host.Handle, Enum.ToObject(message, 0x201), IntPtr.Zero, IntPtr.Zero });
                    picker.ShowSearchPopup();
                    ListBox list = ((ToolStripControlHost)picker.dropDown.Items[0]).Control.Controls.OfType<ListBox>().Single();
                    list.SelectedIndex = 2;
                    // Simulates picking the third list entry with a mouse click, which sets the
                    // colour and closes the popup.
                    typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                    click();
                    // Opens the popup a second time and clicks again, then closes the host, so
                    // ShowDialog returns only if the later click was handled.
                    host.BeginInvoke((Action)delegate { picker.ShowSearchPopup(); click(); host.BeginInvoke((Action)host.Close); });
                };
                host.ShowDialog();
                // The colour chosen earlier stays set after the second popup and click.
                Assert.Equal(ColorPickerControl.KnownColors[2].Value, picker.SelectedArgb);
            }
        }

        [Fact]
        public void ItemListDeletesTheSelectedEntryAndShowsWhatIsLeft()
        {
            List<string> names = new List<string> { "MA", "RSI" };
            List<object> chosen = new List<object>();
            // Rows are rebuilt from names on each refresh. Choosing passes the row's key to
            // chosen, and deleting removes that key from names.
            using (ItemPickerDialog dialog = new ItemPickerDialog("Indicators", new[] { ColumnSpec.Create("Name", 200) },
                () => names.Select(name => new KeyValuePair<object, string[]>(name, new[] { name })).ToList(), chosen.Add, item => names.Remove((string)item)))
            {
                dialog.Show();
                ListView grid = dialog.Controls.OfType<ListView>().Single();
                Button[] buttons = dialog.Controls.OfType<Button>().ToArray(); // choose, delete, cancel
                grid.Items[1].Selected = true;
                // Deleting RSI reloads the grid, leaving only MA.
                buttons[1].PerformClick();
                Assert.Equal(new[] { "MA" }, grid.Items.Cast<ListViewItem>().Select(row => row.Text).ToArray());
                grid.Items[0].Selected = true;
                buttons[0].PerformClick();
                Assert.Equal(new object[] { "MA" }, chosen.ToArray());
            }
        }

        /// <summary>
        /// A message with an icon plays its sound and leaves no thread behind it: under Mono on a
        /// machine with no audio device each sound looped forever on a thread-pool thread, which
        /// slowed every later background call of the program to minutes.
        /// </summary>
        [Fact]
        public void MessageWithAnIconLeavesNoThreadPoolWorkerBusyOnceItsSoundIsDone()
        {
            // Takes the highest count of free worker threads over ten samples 50 ms apart, so
            // brief use by other work doesn't show as a busy worker.
            Func<int> idleWorkers = () => Enumerable.Range(0, 10).Max(i => { System.Threading.Thread.Sleep(50); int workers, ports; System.Threading.ThreadPool.GetAvailableThreads(out workers, out ports); return workers; });
            int before = idleWorkers();
            var close = new Timer { Interval = 200 };
            // The dialog is modal, so the timer closes it after 200 ms and Show can return.
            close.Tick += (s, e) => { close.Stop(); MessageDialogs.ActiveForm.Close(); };
            close.Start();
            MessageDialogs.Show(null, "text", "caption", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            // A real device has played the short sound by then.
            System.Threading.Thread.Sleep(2000);
            // Every worker free before the message must be free again afterwards.
            Assert.Equal(before, idleWorkers());
        }
    }
}

/*
 * Checks how the terminal finds, compiles, edits and runs expert programs. It covers listing files
 * by extension, iCustom-style name lookup, F7 compiling in the code editor, Ctrl+W tab closing,
 * and opening files from the navigator tree. It ends with a compiled expert whose orders travel
 * through Experts.ExpertHost to a Backend.Broker started on a free local port. The static
 * constructor sets the environment variable named by StringTable.aeR() once per type, before any
 * test here touches ExpertCompiler or ResultCache. Because that variable is process-wide, every
 * test in the process that reads it sees the same folder and the files the others wrote.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ZalvaRa.Terminal;
using App;
using Resources;
using Xunit;

namespace App.Tests
{
    public class ExpertJobsTests
    {
        /// <summary>
        /// The folder name carries the process id, so it is stable for every test in one run and
        /// differs between separate test processes.
        /// </summary>
        static ExpertJobsTests()
        {
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "expert-jobs-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        [Fact]
        public void NavigatorListsProgramsOfTheKindsTheCompilerReadsAndICustomResolvesThem()
        {
            // The subfolder must exist before the nested files below can be written.
            // GetCachedFiles then has to report them with their relative path.
            Directory.CreateDirectory(Path.Combine(ResultCache.GetCacheDirectory(), "sub"));
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "Ea" + FileExtensions.CSharp), "");
            // A .txt file next to the expert must be left out of ListExpertFiles, which returns
            // only the one .cs file.
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "notes.txt"), "");
            // "Top" exists twice, as .mq4 at the root and .mq5 in "sub". This lets FindBestMatch
            // show that a preferred extension decides between equal bare names.
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "Top" + FileExtensions.Mql4), "");
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "sub", "Ind" + FileExtensions.CSharp), "");
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "sub", "Top" + FileExtensions.Mql5), "");

            Assert.Equal(new[] { "Ea" + FileExtensions.CSharp }, ExpertCompiler.ListExpertFiles());
            string sub = "sub" + Path.DirectorySeparatorChar;
            // The expected order lists the subfolder's entries before the root's Top file, so this
            // assertion fixes the ordering GetCachedFiles must keep.
            Assert.Equal(new[] { sub + "Ind" + FileExtensions.CSharp, sub + "Top" + FileExtensions.Mql5, "Top" + FileExtensions.Mql4 }, ResultCache.GetCachedFiles());
            // iCustom's lookup: the bare name, the preferred kind first.
            Assert.Equal(sub + "Ind" + FileExtensions.CSharp, ResultCache.FindBestMatch("Ind", null));
            // The sub\Top.mq5 entry comes first in the listing, yet the Mql4 preference picks the
            // root's Top.mq4.
            Assert.Equal("Top" + FileExtensions.Mql4, ResultCache.FindBestMatch("Top", FileExtensions.Mql4));
        }

        [Fact]
        public void EditorF7SavesCompilesAndPutsTheCaretOnTheErrorLine()
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            string name = "Kirik" + FileExtensions.CSharp;
            // The file holds only the class header. The text appended later adds an incomplete
            // statement and the closing brace.
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), name), "public class Kirik : ZalvaRa.Ea.Expert {\n");
            using (var host = new System.Windows.Forms.Form())
            {
                var editor = new Charting.CodeEditor(name, Path.Combine(ExpertCompiler.ExpertsFolder(), name), false);
                // The editor calls this provider on compile and counts what it returns. The
                // compiler fills the errors list for the file named by SourceName.
                editor.ProblemProvider = e => { var errors = new List<string>(); ExpertCompiler.CompileExpertDll(e.SourceName, errors, true); return errors; };
                host.Controls.Add(editor);
                // Showing the form creates the text box's window handle, which Message.Create
                // below needs.
                host.Show();
                editor.Editor.AppendText("    int x = ;\n}\n");
                var key = System.Windows.Forms.Keys.F7;
                var message = System.Windows.Forms.Message.Create(editor.Editor.Handle, 256, (IntPtr)(int)key, IntPtr.Zero);
                // ProcessCmdKey is protected, so it is reached by reflection. Returning true means
                // the editor consumed F7.
                Assert.True((bool)typeof(System.Windows.Forms.Control).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(editor.Editor, new object[] { message, key }));
                // The editor is no longer dirty, so F7 saved the text before compiling.
                Assert.False(editor.IsDirty());
                Assert.True(editor.ErrorCount() > 0, editor.StatusText());
                Assert.Equal(1, editor.Editor.GetLineFromCharIndex(editor.Editor.SelectionStart));
            }
        }

        [Fact]
        public void CtrlWClosesTheEditorsTabsAndTheWindowWithTheLast()
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            // This session is never signed in; the test only needs a window to host the editors.
            var server = new TSunucu { Ad = "none", Url = "http://127.0.0.1:1/api" };
            using (var window = new Charting.MainForm(TAyar.Load(), new ApiSession(server), server, Charting.ServerBranding.Load(server)))
            {
                window.Show();
                foreach (string name in new[] { "A", "B" })
                {
                    File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), name + FileExtensions.CSharp), "");
                    window.OpenEditor(name + FileExtensions.CSharp, false);
                }
                // The key as the editor window's key preview hands it on, the caret in the selected tab's text.
                var ctrlW = (System.Windows.Forms.KeyEventHandler)Delegate.CreateDelegate(typeof(System.Windows.Forms.KeyEventHandler), window, "OnCtrlWCloseTab");
                var editorWindow = typeof(Charting.MainForm).GetField("ChildForm", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                ctrlW(null, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W));
                // After the first Ctrl+W one tab remains, so the editor window (ChildForm) is
                // still set.
                Assert.NotNull(editorWindow.GetValue(window));
                ctrlW(null, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W));
                // The second Ctrl+W closes the last tab, and the window goes with it.
                Assert.Null(editorWindow.GetValue(window));
            }
        }

        [Fact]
        public void EditorTreeOpensAnExpertAndAScriptWithTheirTextAndSavesThemInPlace()
        {
            // The second file of the loop lives in this subfolder, so it exercises a nested path.
            Directory.CreateDirectory(Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.Eo()));
            var server = new TSunucu { Ad = "none", Url = "http://127.0.0.1:1/api" };
            var hidden = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            using (var window = new Charting.MainForm(TAyar.Load(), new ApiSession(server), server, Charting.ServerBranding.Load(server)))
            {
                window.Show();
                foreach (string name in new[] { "Agac" + FileExtensions.CSharp, Path.Combine(StringTable.Eo(), "Betik" + FileExtensions.CSharp) })
                {
                    string path = Path.Combine(ExpertCompiler.ExpertsFolder(), name);
                    // Each file's text contains its own name, so the matching editor can be picked
                    // out by text later.
                    File.WriteAllText(path, "// " + name);
                    // The tree is read only after this call, so it includes the file just written.
                    window.ShowEditorWindow();
                    var tree = (System.Windows.Forms.TreeView)typeof(Charting.MainForm).GetField("NavTree", hidden).GetValue(window);
                    Func<System.Windows.Forms.TreeNodeCollection, IEnumerable<System.Windows.Forms.TreeNode>> all = null;
                    // The delegate is declared as null first so the lambda can call itself and
                    // flatten the tree at every depth.
                    all = nodes => nodes.Cast<System.Windows.Forms.TreeNode>().SelectMany(node => new[] { node }.Concat(all(node.Nodes)));
                    // A double click on the file's node, as the tree hands it on.
                    var click = new System.Windows.Forms.TreeNodeMouseClickEventArgs(all(tree.Nodes).Single(node => node.ToolTipText == name), System.Windows.Forms.MouseButtons.Left, 2, 0, 0);
                    // The handler is private and receives the click as the TreeView would raise
                    // it, with a click count of 2.
                    typeof(Charting.MainForm).GetMethod("OnNavNodeClicked", hidden).Invoke(window, new object[] { tree, click });
                    // Single fails if no editor or more than one editor holds this text. The two
                    // names differ, so exactly one should.
                    var editor = ((Dictionary<string, Charting.CodeEditor>)typeof(Charting.MainForm).GetField("Documents", hidden).GetValue(window)).Values.Single(e => e.Editor.Text == "// " + name);
                    // Saved into the file it was opened from, not into a new expert.
                    editor.Editor.AppendText(" edited");
                    Assert.True(editor.SaveFile());
                    Assert.Equal("// " + name + " edited", File.ReadAllText(path));
                }
                window.Close();
            }
        }
    }
}

namespace App.Tests
{
    /// <summary>A live expert's orders go through Experts.ExpertHost to the backend stand-in, started here.</summary>
    public class ExpertTradeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port, broker and
        /// signed-in session.
        /// </summary>
        readonly int Port = ScreenTests.FreePort();
        readonly Backend.Broker broker;
        readonly ApiSession session;

        public ExpertTradeTests()
        {
            Backend.S.Load(typeof(ApiSession).Assembly);
            broker = new Backend.Broker(Backend.Config.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend.conf")), Port, 7);
            broker.Start();
            session = new ApiSession(new TSunucu { Ad = "StandIn-Demo", Url = "http://127.0.0.1:" + Port + "/api", Tenant = "standin", Tur = StringTable.Tw() });
            // Signing in happens in the constructor, so every test starts with a live session.
            // Dispose stops the broker after each test and frees its port.
            session.SignIn("demo@example.com", "demo123", null);
        }

        public void Dispose() { broker.Stop(); }

        [Fact]
        public void ExpertOrdersReachTheBackendOnlyWithAlgoTradingOn()
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            // On each tick the expert prints a line starting with "buy". The line carries the
            // retcode of a market buy and of a buy-limit placement.
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "Alici" + FileExtensions.CSharp), @"public class Alici : ZalvaRa.Ea.Expert {
                public override void OnTick() { Print(""buy "", Buy(0.1, 0.5, 2).Retcode, "" limit "", OrderPlace(ZalvaRa.Ea.OrderType.BuyLimit, 0.2, 0.9, 0, 0).Retcode); } }");
            var errors = new List<string>();
            string asm = ExpertCompiler.CompileExpertDll("Alici" + FileExtensions.CSharp, errors, false);
            Assert.True(asm != null, string.Join("\n", errors));
            var monitor = new AccountMonitor(session, new InstrumentSet());
            var printed = new System.Collections.Concurrent.BlockingCollection<string>();
            // The callback may not run on the test thread. BlockingCollection lets the test wait
            // for a line with a timeout.
            monitor.TradeNotified = (e, title, text) => { if (title.StartsWith("buy")) printed.Add(title); };
            var host = new Experts.ExpertHost(monitor, new Charting.ChartPanel(new GrafikAyar()), new UzmanAyar { Dosya = "Alici" + FileExtensions.CSharp, AlgoIzin = true },
                new Charting.ScriptRecord { Label = asm, Definition = new KumTanim { Meta = new OzelSonuc(), Girdiler = new KumGirdi[0] } });
            var symbol = new SembolAnlik { Kod = "EURUSD", Ad = "EURUSD", Tf = "M1" };
            var candles = new[] { new Candle { Ts = 60000, O = 1.08, H = 1.09, L = 1.07, C = 1.085 } };
            string line = null;
            host.Start(symbol, candles);
            // A tick that arrives while the previous one runs is dropped, so the first is repeated.
            for (int i = 0; i < 100 && line == null; i++) { host.Tick(symbol, candles); printed.TryTake(out line, 200); }
            // In this first phase both orders must return the same retcode.
            Assert.Equal("buy 10027 limit 10027", line);
            monitor.IsBusy = true;
            // The pause lets ticks already running finish. The drain then empties their lines, so
            // the next take sees only the tick sent after IsBusy changed.
            System.Threading.Thread.Sleep(500);
            while (printed.TryTake(out line)) { }
            host.Tick(symbol, candles);
            // With monitor.IsBusy set, a fresh tick must return a different retcode for both
            // orders within 20 seconds.
            Assert.True(printed.TryTake(out line, 20000)); Assert.Equal("buy 10009 limit 10009", line);
            host.Stop(1);
            var status = session.GetStatusWithRetry();
            // The status must hold exactly one position. Its symbol must be EURUSD, its fourth
            // field must equal the first two arguments the expert passed to Buy, 0.1 and 0.5, and
            // its second field must match GetString651.
            var position = JsonHelper.AsDictionary(Assert.Single(JsonHelper.AsArray(JsonHelper.GetValue(status, StringTable.GetString582()))));
            Assert.Equal(new object[] { "EURUSD", StringTable.GetString651(), 0.1, 0.5 }, new object[] { JsonHelper.GetString(position, StringTable.GetString386()), JsonHelper.GetString(position, StringTable.GetString654()), JsonHelper.GetDouble(position, StringTable.GetString353()), JsonHelper.GetDouble(position, StringTable.GetString668()) });
            Assert.Single(JsonHelper.AsArray(JsonHelper.GetValue(status, StringTable.GetString583())));
        }
    }
}

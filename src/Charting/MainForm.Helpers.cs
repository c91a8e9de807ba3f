/*
 * Holds the nested helper types of the main form: small classes that keep the values an event
 * handler, menu item or background job needs, plus two plain structs, a callback delegate and a
 * hand-built string enumerator. The background jobs (DataLoader, RemoteSender, ReportSaver,
 * ExportAction, ExpertRegistrar, BackgroundRunner) take an ignored state object, call the
 * session's API client, mail sender or a producer, and put the outcome or error text into a
 * completion object. That object's method is then handed to UiDispatch.BeginInvokeSafe with the
 * owner form, so form fields, the log, menus and trees change only there. Menu and drop handlers
 * create one small handler object per item, so each click keeps its own path and target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using App;
using Experts;
using Resources;
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Callback signature taking a handle and the caller's extra parameter and returning a
        /// bool.
        /// </summary>
        delegate bool WindowEnumProc(IntPtr handle, IntPtr parameter);

        /// <summary>
        /// Rectangle given as an origin plus a size; because C# structs use sequential layout by
        /// default, the field order here is also the memory order.
        /// </summary>
        struct WindowRect
        {
            public int OriginX;

            public int OriginY;

            public int SizeX;

            public int SizeY;
        }

        /// <summary>
        /// Rectangle given by its minimum and maximum corners rather than by a size; the field
        /// order is its memory order.
        /// </summary>
        struct UpdateRect
        {
            public int MinX;

            public int MinY;

            public int MaxX;

            public int MaxY;
        }

        private sealed partial class KeyEnumerator : IEnumerable<string>, IEnumerator<string>
        {
            /// <summary>
            /// Starts the enumerator in state 0 and records the creating thread's managed id
            /// alongside it.
            /// </summary>
            public KeyEnumerator(int state)
            {
                State = state;
                ThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Works as a resumable state machine: 0 is not started, 1 is scanning the first array,
            /// 2 means an item from the first array was just returned, 3 is scanning the second
            /// array, 4 means an item from the second array was just returned, and -1 is finished.
            /// Each call resumes from State, so the indexes advance only on the call after a yield.
            /// For example, with two elements in the first array and one in the second, the calls
            /// return the first's two names, then the second's one name, then false.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                // Set just before every return, so the finally block disposes only when an
                // exception leaves the try.
                bool completed = false;
                try
                {
                    switch (State)
                    {
                        case 0:
                            State = -1;
                            // With no state map there is nothing to list, and the sequence ends
                            // empty.
                            if (Owner.StateMap == null)
                            {
                                completed = true;
                                return false;
                            }
                            State = 1;
                            // Both arrays are read from the owner's state map at the moment their
                            // pass begins, not when the enumerator is created.
                            Buffer = JsonHelper.AsArray(JsonHelper.GetValue(Owner.StateMap, StringTable.fF()));
                            BufferIndex = 0;
                            break;
                        case 2:
                            State = 1;
                            // Steps past the element that was returned on the previous call before
                            // looking at the next one.
                            BufferIndex++;
                            break;
                        case 4:
                            State = 3;
                            QueueIndex++;
                            break;
                        default:
                            completed = true;
                            return false;
                    }

                    // State 1 is reached on the first call and after each item from the first
                    // array. When that array runs out, the code falls straight through to the
                    // second array in the same call, so no empty step is returned between the two
                    // passes.
                    if (State == 1)
                    {
                        if (BufferIndex < Buffer.Length)
                        {
                            FirstItem = Buffer[BufferIndex];
                            // Each yielded value is the string stored under one fixed key of the
                            // element's dictionary.
                            Current = JsonHelper.GetString(JsonHelper.AsDictionary(FirstItem), StringTable.dL());
                            State = 2;
                            completed = true;
                            return true;
                        }
                        FinishFirstPass();
                        State = 3;
                        Queue = JsonHelper.AsArray(JsonHelper.GetValue(Owner.StateMap, StringTable.ff()));
                        QueueIndex = 0;
                    }

                    // Reached in state 3, either right after the first pass ends or after an item
                    // from the second array.
                    if (QueueIndex < Queue.Length)
                    {
                        SecondItem = Queue[QueueIndex];
                        Current = JsonHelper.GetString(JsonHelper.AsDictionary(SecondItem), StringTable.dL());
                        State = 4;
                        completed = true;
                        return true;
                    }
                    // Both arrays are exhausted, so State goes to -1 and any later call hits the
                    // default case and returns false.
                    FinishSecondPass();
                    completed = true;
                    return false;
                }
                finally
                {
                    if (!completed)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            string IEnumerator<string>.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Resetting is not supported, so going round again needs a fresh instance.
            /// </summary>
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            void IDisposable.Dispose()
            {
                // Leaves a pass that is still running. The second switch reads State after the
                // first has run, so when the first pass is ended here, State is already -1 and the
                // second pass is not ended as well.
                switch (State)
                {
                    case 1:
                    case 2:
                        FinishFirstPass();
                        break;
                }
                switch (State)
                {
                    case 3:
                    case 4:
                        FinishSecondPass();
                        return;
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            private void FinishFirstPass()
            {
                State = -1;
            }

            private void FinishSecondPass()
            {
                State = -1;
            }
        }

        /// <summary>
        /// Sums values per key while Keys keeps each key once, in the order it was first added.
        /// Totals and Keys must be assigned before Add is called.
        /// </summary>
        private sealed class Accumulator
        {
            public Dictionary<string, double> Totals;
            public List<string> Keys;
            public Dictionary<string, double> AbsoluteTotals;

            public void Add(string key, double value)
            {
                // Null or empty keys are dropped silently instead of being counted.
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }
                if (!Totals.ContainsKey(key))
                {
                    // A key's first sighting sets its total to zero and records its order, so
                    // repeated keys keep their first position.
                    Totals[key] = 0d;
                    Keys.Add(key);
                }
                Totals[key] += value;
            }

            /// <summary>
            /// Reads AbsoluteTotals, which Add never fills; a key missing from it makes the
            /// Dictionary indexer throw KeyNotFoundException.
            /// </summary>
            public double GetAbsolute(string key)
            {
                return Math.Abs(AbsoluteTotals[key]);
            }
        }

        private sealed class ItemNameFilter
        {
            public Accumulator Totals;
            public string Name;

            /// <summary>
            /// Exact, case-sensitive name comparison.
            /// </summary>
            public bool Matches(Instrument item)
            {
                return item.Name == Name;
            }
        }

        private sealed class ActionHandler2
        {
            public Action Callback;

            public void Invoke(object sender, EventArgs e)
            {
                Callback();
            }
        }

        private sealed class ToolbarMenuState
        {
            public ToolStripMenuItem DetailsItem;
            public ToolStripMenuItem IconsItem;
            public MainForm Owner;

            /// <summary>
            /// The two view items act as a pair: this one clears IsScrolling, checks Details,
            /// unchecks Icons, then reloads the history so the new mode takes effect.
            /// </summary>
            public void SetDetailsMode(object sender, EventArgs e)
            {
                Owner.IsScrolling = false;
                DetailsItem.Checked = true;
                IconsItem.Checked = false;
                Owner.LoadHistory();
            }

            /// <summary>
            /// Mirror of SetDetailsMode: sets IsScrolling, checks Icons, unchecks Details, then
            /// reloads the history.
            /// </summary>
            public void SetIconsMode(object sender, EventArgs e)
            {
                Owner.IsScrolling = true;
                DetailsItem.Checked = false;
                IconsItem.Checked = true;
                Owner.LoadHistory();
            }
        }

        /// <summary>
        /// Pages through history rows for one request. RequestId is compared with the owner's
        /// ColumnCount when the load completes, to decide whether the results are used.
        /// </summary>
        private sealed class DataLoader
        {
            public int RequestId;
            public long Offset;
            public long Cursor;
            public MainForm Owner;

            /// <summary>
            /// Requests pages of 100 at starts 0, 100 and so on up to 4900, so there are at most 50
            /// requests. The loop stops early on a short page or once the collected rows reach the
            /// limit read from the page. For example, with 230 rows the calls at 0 and 100 return
            /// full pages and the call at 200 returns 30, which ends the loop with 230 rows. Any
            /// failure keeps the rows gathered so far and records the message, and the completion
            /// is always dispatched.
            /// </summary>
            public void Load(object state)
            {
                LoadCompletion completion = new LoadCompletion();
                completion.Loader = this;
                completion.Rows = new List<Dictionary<string, object>>();
                completion.Total = 0d;
                completion.ErrorMessage = null;
                completion.Metadata = null;
                try
                {
                    for (int start = 0; start < 5000; start += 100)
                    {
                        Dictionary<string, object> page = Owner.session.QueryPage(Offset, Cursor, start, 100);
                        if (start == 0)
                        {
                            // The total is taken from the first page only.
                            completion.Total = JsonHelper.GetDouble(page, StringTable.GetString4787());
                        }
                        object[] items = JsonHelper.AsArray(JsonHelper.GetValue(page, StringTable.ny()));
                        foreach (object item in items)
                        {
                            Dictionary<string, object> row = JsonHelper.AsDictionary(item);
                            // Elements that are not dictionaries are skipped and do not count
                            // toward the row limit.
                            if (row != null)
                            {
                                completion.Rows.Add(row);
                            }
                        }
                        if (items.Length < 100 || completion.Rows.Count >= JsonHelper.GetDouble(page, StringTable.afd()))
                        {
                            break;
                        }
                    }
                    // Metadata is optional: a failed request leaves it null without setting
                    // ErrorMessage, so the rows are still shown.
                    try
                    {
                        completion.Metadata = JsonHelper.AsArray(JsonHelper.GetValue(JsonHelper.AsDictionary(Owner.session.apiClient.Get(StringTable.aHc())), StringTable.lb()));
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    completion.ErrorMessage = ex.Message;
                }
                UiDispatch.BeginInvokeSafe(Owner, completion.Complete);
            }

            private sealed class LoadCompletion
            {
                public DataLoader Loader;
                public List<Dictionary<string, object>> Rows;
                public double Total;
                public string ErrorMessage;
                public object[] Metadata;

                public void Complete()
                {
                    // Results are applied only while the loader's RequestId still equals the
                    // owner's ColumnCount; otherwise they are dropped without any form change. The
                    // history fields must be set before ShowPortfolio and the two refreshes that
                    // follow it.
                    if (Loader.RequestId == Loader.Owner.ColumnCount)
                    {
                        Loader.Owner.HistoryDeals = Rows;
                        Loader.Owner.HistoryOrders = Metadata;
                        Loader.Owner.HistoryTo = Loader.Cursor;
                        Loader.Owner.ShowPortfolio(Rows, Total, Metadata, Loader.Offset, ErrorMessage);
                        Loader.Owner.RefreshTransactions();
                        Loader.Owner.RebuildChartRows();
                    }
                }
            }
        }

        private sealed partial class BackgroundRunner<T0> where T0 : class
        {
            /// <summary>
            /// Producer runs inside Run; Consumer runs only through the dispatched Deliver, and
            /// only for a non-null result.
            /// </summary>
            public MainForm Owner;
            public Func<T0> Producer;
            public Action<T0> Consumer;

            /// <summary>
            /// An exception from Producer leaves Result null, so only the error report is
            /// dispatched. A producer that returns null without throwing dispatches nothing at all.
            /// </summary>
            public void Run(object state)
            {
                ErrorHolder errorHolder;
                ResultHolder holder = new ResultHolder();
                holder.Runner = this;
                holder.Result = null;
                try
                {
                    holder.Result = Producer();
                }
                catch (Exception ex)
                {
                    errorHolder = new ErrorHolder();
                    errorHolder.ResultHolder = holder;
                    errorHolder.Owner = this;
                    errorHolder.Exception = ex;
                    UiDispatch.BeginInvokeSafe(Owner, errorHolder.ReportError);
                }
                // Reached after the catch too, but the null check keeps a failed run from also
                // calling the consumer.
                if (holder.Result != null)
                {
                    UiDispatch.BeginInvokeSafe(Owner, holder.Deliver);
                }
            }

            private sealed class ResultHolder
            {
                public BackgroundRunner<T0> Runner;
                public T0 Result;

                public void Deliver()
                {
                    Runner.Consumer(Result);
                }
            }

            private sealed partial class ErrorHolder
            {
                public ResultHolder ResultHolder;
                public BackgroundRunner<T0> Owner;
                public Exception Exception;
            }
        }

        private sealed class SelectionReset
        {
            public TextBox TextBox;

            /// <summary>
            /// Moves the caret to the start and clears any highlighted text.
            /// </summary>
            public void ResetSelection(object sender, EventArgs e)
            {
                TextBox.SelectionStart = 0;
                TextBox.SelectionLength = 0;
            }
        }

        private sealed class RemoteSender
        {
            public string Name;
            public MainForm Owner;

            /// <summary>
            /// Sends a POST with no body to a path built around the escaped name. Any failure is
            /// swallowed, and RunDetailQuery is dispatched in every case so the view reloads
            /// whatever the outcome.
            /// </summary>
            public void SendDelete(object state)
            {
                try
                {
                    Owner.session.apiClient.Post(StringTable.GetString4788() + Uri.EscapeDataString(Name) + StringTable.GetString4789(), (object)null);
                }
                catch
                {
                }
                UiDispatch.BeginInvokeSafe(Owner, Owner.RunDetailQuery);
            }
        }

        private sealed class ReportSaver
        {
            public MailSettings Connection;
            public string FileName;
            public string Target;
            public MainForm Owner;

            /// <summary>
            /// The return value of MailSender.Send decides the outcome: a path means success, and
            /// null means failure.
            /// </summary>
            public void Save(object state)
            {
                ReportSaveCompletion completion = new ReportSaveCompletion();
                completion.Parent = this;
                completion.Path = MailSender.Send(Connection, FileName, Target);
                UiDispatch.BeginInvokeSafe(Owner, completion.Finish);
            }

            private sealed class ReportSaveCompletion
            {
                public ReportSaver Parent;
                public string Path;

                public void Finish()
                {
                    // A null path puts a fixed string-table text in BaseTitle. The log entry then
                    // shows a translated message followed by the file name, tagged with one of two
                    // string-table kinds instead of the path.
                    Parent.Owner.BaseTitle = Path ?? StringTable.ast();
                    Parent.Owner.AddLogEntry(
                        Translations.Translate(StringTable.Hf()),
                        Path == null ? Translations.Translate(StringTable.GetString4949()) + StringTable.ds() + Parent.FileName : Path,
                        Path == null ? StringTable.GetString324() : StringTable.GetString320());
                }
            }
        }

        private sealed class ContextMenuState
        {
            public ToolStripMenuItem AttachExpertItem;
            public ToolStripMenuItem ToggleAlgoItem;
            public ToolStripMenuItem EditMenu;
            public ToolStripMenuItem DeleteMenu;
            public MainForm Owner;

            /// <summary>
            /// Edit and Delete are enabled when any of the three selections exists. A folder
            /// selection swaps the attach item for the toggle item. For example, with only a folder
            /// selected, AttachExpertItem is hidden, and ToggleAlgoItem is visible and enabled only
            /// if a chart document is active.
            /// </summary>
            public void UpdateMenus(object sender, CancelEventArgs e)
            {
                bool hasFirst = Owner.Outline.GetSelectedFilePath() != null;
                bool hasSecond = Owner.Outline.GetSelectedFolderPath() != null;
                bool hasThird = Owner.Outline.GetSelectedPagePath() != null;
                EditMenu.Enabled = DeleteMenu.Enabled = hasFirst || hasSecond || hasThird;
                AttachExpertItem.Visible = !hasSecond;
                AttachExpertItem.Enabled = (hasFirst || hasThird) && Owner.chartHost2.ActiveDocument != null;
                ToggleAlgoItem.Visible = hasSecond;
                ToggleAlgoItem.Enabled = hasSecond && Owner.chartHost2.ActiveDocument != null;
            }
        }

        private sealed class ConfigOpener
        {
            public ExpertHost Printer;
            public string Caption;
            public string Detail;
            public MainForm Owner;

            public void Execute()
            {
                // Builds the log caption from the host's program name and its chart title, with
                // string-table separators between them.
                Owner.AppendLogEntry(Printer.ProgramName + StringTable.GetString172() + Printer.Chart.GetTitle() + StringTable.GetString174(), Caption, Detail);
            }
        }

        private sealed class OpenFileAction
        {
            public string Path;
            public string Label;
            public MainForm Owner;

            public void Run()
            {
                Owner.AppendLogEntry(Translations.Translate(StringTable.Gj()), Path, Label);
            }
        }

        private sealed class NodeNameClosure
        {
            public ExpertHost Panel;

            public void Refresh()
            {
                // Only invalidates the chart, so it is repainted on the next paint pass.
                Panel.Chart.Invalidate();
            }
        }

        private sealed class ApplyAction
        {
            public ExpertHost Panel;
            public MainForm Owner;

            public void Apply()
            {
                // Passes the stored panel to HandleExpertFinished.
                Owner.HandleExpertFinished(Panel);
            }
        }

        private sealed class DropHandler
        {
            public MainForm Owner;
            public ChartPanel Target;

            /// <summary>
            /// Activates the target chart first, so every later action works on the document the
            /// drop landed on. Text payloads are tested against four string-table prefixes in
            /// order, and the first match wins and ends the handler. File drops are handled only
            /// when no prefix matched.
            /// </summary>
            public void HandleDrop(object sender, DragEventArgs e)
            {
                Owner.chartHost2.ActivateDocument(Target);
                string text = e.Data.GetData(DataFormats.StringFormat) as string;
                if (text != null && text.StartsWith(StringTable.GetString4790()))
                {
                    // Passes on the dropped text without its first nine characters; the same cut
                    // is used for all four prefixes.
                    Owner.EditExpertSettings(Target, text.Substring(9));
                    return;
                }
                if (text != null && text.StartsWith(StringTable.GetString4791()))
                {
                    Owner.RunExpert(Target, text.Substring(9));
                    return;
                }
                if (text != null && text.StartsWith(StringTable.GetString4792()))
                {
                    Owner.OpenDisplaySettingsByName(text.Substring(9));
                    return;
                }
                if (text != null && text.StartsWith(StringTable.GetString4793()))
                {
                    Owner.LoadGraphicFile(Target, text.Substring(9));
                    return;
                }
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                // Only the first dropped file with a supported extension is used; the others are
                // ignored.
                string source = files != null ? files.FirstOrDefault(FileExtensions.IsSupportedExtension) : null;
                if (source == null)
                {
                    return;
                }
                // The copy keeps the source's file name, so a file with the same name already in
                // the experts folder is overwritten.
                string destination = Path.Combine(ExpertCompiler.ExpertsFolder(), Path.GetFileName(source));
                try
                {
                    Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
                    // Skips the copy when the dropped file already is the destination, compared by
                    // full path ignoring case.
                    if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(source, destination, true);
                    }
                }
                catch (Exception ex)
                {
                    // On a copy failure the error is logged and the suggestions and settings are
                    // left alone.
                    Owner.AddLogEntry(Translations.Translate(StringTable.GI()), ex.Message, StringTable.GetString320());
                    return;
                }
                Owner.RefreshSuggestions();
                // The experts folder is refreshed before the settings are opened, with only the
                // file name, relative to that folder.
                Owner.EditExpertSettings(Target, Path.GetFileName(source));
            }
        }

        private sealed class ItemKeyHolder
        {
            public string Key;
        }

        private sealed class TanimResolver
        {
            public ItemKeyHolder KeyHolder;
            public KumMotor Motor;

            /// <summary>
            /// Reads the key from the shared holder at call time, so a key set after this resolver
            /// was created is still used.
            /// </summary>
            public KumTanim ResolveTanim()
            {
                return Motor.EaTanit(KeyHolder.Key);
            }
        }

        private sealed class FileMenuHandlers
        {
            public MainForm Owner;
            public ChartPanel Target;

            public void HandleFirst(object sender, EventArgs e)
            {
                Owner.ConfigureExpert(Target);
            }

            public void HandleSecond(object sender, EventArgs e)
            {
                // Passes 1 as the second argument of StopExpert; the context menu's remove handler
                // passes the same value.
                Owner.StopExpert(Target, 1);
            }
        }

        private sealed class ExpertMenuHandlers
        {
            public ToolStripMenuItem EditItem;
            public ToolStripMenuItem RemoveItem;
            public MainForm Owner;
            public ChartPanel Target;

            public void OnFirstClick(object sender, EventArgs e)
            {
                Owner.ConfigureExpert(Target);
            }

            public void OnSecondClick(object sender, EventArgs e)
            {
                Owner.StopExpert(Target, 1);
            }

            public void UpdateEnabled(object sender, EventArgs e)
            {
                // Edit and Remove are enabled together, and only while the target's settings have
                // a non-null Uzman.
                EditItem.Enabled = RemoveItem.Enabled = Target.Settings.Uzman != null;
            }
        }

        private sealed class HelpMenuHandlers
        {
            public ToolStripMenuItem Menu;
            public MainForm Owner;

            /// <summary>
            /// Builds the new item list before touching the menu, then replaces the old items in
            /// one AddRange. Only files accepted by IsScriptsPath are listed. When none match, a
            /// single disabled placeholder item is shown.
            /// </summary>
            public void Populate(object sender, EventArgs e)
            {
                List<ToolStripItem> items = new List<ToolStripItem>();
                ToolStripMenuItem item;
                ScriptMenuItemHandler handler;
                foreach (string file in ExpertCompiler.ListExpertFiles().Where(ExpertCompiler.IsScriptsPath))
                {
                    // A new handler per file keeps each item's own path; one shared handler would
                    // give every item the last path.
                    handler = new ScriptMenuItemHandler();
                    handler.Parent = this;
                    handler.Path = file;
                    item = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(file));
                    item.Click += handler.OnClick;
                    items.Add(item);
                }
                if (items.Count == 0)
                {
                    items.Add(new ToolStripMenuItem(Translations.Translate(StringTable.aFw())) { Enabled = false });
                }
                Menu.DropDownItems.Clear();
                Menu.DropDownItems.AddRange(items.ToArray());
            }

            private sealed class ScriptMenuItemHandler
            {
                public HelpMenuHandlers Parent;
                public string Path;

                public void OnClick(object sender, EventArgs e)
                {
                    // Runs against whichever chart document is active at click time, not at the
                    // time the menu was built.
                    Parent.Owner.RunExpert(Parent.Owner.chartHost2.ActiveDocument, Path);
                }
            }
        }

        private sealed class TemplateMenuBuilder
        {
            public ToolStripMenuItem Menu;
            public MainForm Owner;

            public void Populate(object sender, EventArgs e)
            {
                // Clears first and adds items one by one. The placeholder check afterward works
                // because the menu holds only what this loop added.
                Menu.DropDownItems.Clear();
                TemplateMenuItemHandler handler;
                foreach (string file in ExpertCompiler.ListExpertFiles())
                {
                    handler = new TemplateMenuItemHandler();
                    handler.Parent = this;
                    handler.Path = file;
                    // The item text is the path with one string-table substring replaced, while
                    // the handler keeps the unmodified path.
                    Menu.DropDownItems.Add(new ToolStripMenuItem(file.Replace(StringTable.aaC(), StringTable.ade()), IconFactory.GetIcon(StringTable.dd()), handler.OnClick));
                }
                if (Menu.DropDownItems.Count == 0)
                {
                    Menu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.aFw())) { Enabled = false });
                }
            }

            private sealed class TemplateMenuItemHandler
            {
                public TemplateMenuBuilder Parent;
                public string Path;

                public void OnClick(object sender, EventArgs e)
                {
                    // Opens settings using the full stored path and the document that is active at
                    // click time.
                    Parent.Owner.EditExpertSettings(Parent.Owner.chartHost2.ActiveDocument, Path);
                }
            }
        }

        private sealed class AccountInfoClosure
        {
            public object[] Data;
            public string ErrorText;
            public MainForm Owner;

            /// <summary>
            /// Rebuilds the archive branch from scratch. An error replaces all content with a
            /// single error-colored node, and in that case Data is never read. Without an error,
            /// Data must not be null because it is enumerated directly.
            /// </summary>
            public void Refresh()
            {
                Owner.IsEditing = false;
                Owner.Outline.ArchiveRoot.Nodes.Clear();
                if (ErrorText != null)
                {
                    Owner.Outline.ArchiveRoot.Nodes.Add(new TreeNode(Translations.Translate(StringTable.GetString4794()) + StringTable.ds() + ErrorText) { ForeColor = ThemeManager.currentTheme.Error });
                    return;
                }
                Dictionary<string, object> row;
                string kind;
                TreeNode node;
                foreach (object entry in Data)
                {
                    row = JsonHelper.AsDictionary(entry);
                    // Entries that are not dictionaries are skipped, so the placeholder below can
                    // still appear when Data is not empty.
                    if (row != null)
                    {
                        kind = JsonHelper.GetString(row, StringTable.NQ());
                        // Node text is the name field, a separator, a label chosen by kind (two
                        // known kinds and a fallback), another separator, and a numeric field cut
                        // to an int. For example, 12.9 is shown as 12.
                        node = new TreeNode(
                            JsonHelper.GetString(row, StringTable.Hy())
                            + StringTable.aIA()
                            + (kind == StringTable.NP() ? StringTable.NJ() : kind == StringTable.GetString4795() ? StringTable.Ni() : StringTable.aFs())
                            + StringTable.GetString4796()
                            + (int)JsonHelper.GetDouble(row, StringTable.GetString4797()));
                        // The tag joins a string-table prefix with the entry's id field, and the
                        // icon key is the same one used by the template menu items.
                        node.Tag = StringTable.GetString3263() + JsonHelper.GetString(row, StringTable.Gs());
                        node.ImageKey = StringTable.dd();
                        node.SelectedImageKey = StringTable.dd();
                        node.ToolTipText = JsonHelper.GetString(row, StringTable.Nr());
                        Owner.Outline.ArchiveRoot.Nodes.Add(node);
                    }
                }
                // A muted placeholder node marks an empty list so the branch never looks blank.
                if (Owner.Outline.ArchiveRoot.Nodes.Count == 0)
                {
                    Owner.Outline.ArchiveRoot.Nodes.Add(new TreeNode(Translations.Translate(StringTable.aFw())) { ForeColor = ThemeManager.currentTheme.MutedText });
                }
                Owner.Outline.NavTree.ShowNodeToolTips = true;
            }
        }

        private sealed class ExportAction
        {
            public MainForm Owner;
            public string Id;

            /// <summary>
            /// Fetches one item by its escaped Id. A failure records only its message. Finish is
            /// dispatched in every case and tells a failed fetch apart from an empty response.
            /// </summary>
            public void Export(object state)
            {
                ExportCompletion completion = new ExportCompletion();
                completion.Parent = this;
                completion.Data = null;
                completion.Error = null;
                try
                {
                    completion.Data = JsonHelper.AsDictionary(Owner.session.apiClient.Get(StringTable.GetString4798() + Uri.EscapeDataString(Id)));
                }
                catch (Exception ex)
                {
                    completion.Error = ex.Message;
                }
                UiDispatch.BeginInvokeSafe(Owner, completion.Finish);
            }

            private sealed class ExportCompletion
            {
                public ExportAction Parent;
                public Dictionary<string, object> Data;
                public string Error;

                public void Finish()
                {
                    // A failed request and a non-dictionary response are both reported as errors;
                    // a translated fallback text is used when there is no exception message.
                    if (Error != null || Data == null)
                    {
                        Parent.Owner.AddLogEntry(Translations.Translate(StringTable.hY()), Error ?? Translations.Translate(StringTable.GetString4950()), StringTable.dw());
                        return;
                    }
                    string name = JsonHelper.GetString(Data, StringTable.Hy());
                    string kind = JsonHelper.GetString(Data, StringTable.NQ());
                    string code = JsonHelper.GetString(Data, StringTable.Nq());
                    // Replaces every character that is invalid in a file name with an underscore,
                    // so the name can be used as a file name.
                    foreach (char invalid in Path.GetInvalidFileNameChars())
                    {
                        name = name.Replace(invalid, '_');
                    }
                    // The path is relative to the experts folder: a subfolder, then the cleaned
                    // name, a separator and an extension chosen by kind, with two known kinds and
                    // a fallback.
                    string relativePath = Path.Combine(StringTable.hY(), name + StringTable.sj() + (kind == StringTable.NP() ? StringTable.NP() : kind == StringTable.GetString4795() ? StringTable.GetString4795() : StringTable.No()));
                    string fullPath;
                    try
                    {
                        fullPath = Path.Combine(ExpertCompiler.ExpertsFolder(), relativePath);
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        // Overwrites any existing file at that path with the fetched code.
                        File.WriteAllText(fullPath, code);
                    }
                    catch (Exception ex)
                    {
                        Parent.Owner.AddLogEntry(Translations.Translate(StringTable.hY()), ex.Message, StringTable.GetString320());
                        return;
                    }
                    // The SHA-256 of the written code is recorded once in the settings' list, and
                    // the settings are saved only when the hash is new, so exporting the same code
                    // twice adds nothing.
                    string hash = MainForm.ComputeSha256(code);
                    if (!Parent.Owner.settings.OnayliEalar.Contains(hash))
                    {
                        Parent.Owner.settings.OnayliEalar.Add(hash);
                        Parent.Owner.settings.Save();
                    }
                    Parent.Owner.RefreshSuggestions();
                    Parent.Owner.AddLogEntry(Translations.Translate(StringTable.hY()), name + StringTable.GetString323() + Translations.Translate(StringTable.GetString4951()), StringTable.GetString324());
                    // The settings editor opens only when a chart is active; the file is still
                    // saved and logged otherwise.
                    if (Parent.Owner.chartHost2.ActiveDocument != null)
                    {
                        Parent.Owner.EditExpertSettings(Parent.Owner.chartHost2.ActiveDocument, relativePath);
                    }
                }
            }
        }

        private sealed class ExpertRegistrar
        {
            public Dictionary<string, object> Parameters;
            public string Target;
            public MainForm Owner;

            /// <summary>
            /// Posts Parameters and turns the result into a title and message for the log. Title
            /// starts as the success kind and is switched to the error kind by either catch. The
            /// ApiException catch must come before the general one, because C# rejects a more
            /// general catch placed first.
            /// </summary>
            public void Execute(object state)
            {
                Dictionary<string, object> response;
                QueryCompletion completion = new QueryCompletion();
                completion.Parent = this;
                completion.Title = StringTable.GetString324();
                try
                {
                    response = JsonHelper.AsDictionary(Owner.session.apiClient.Post(StringTable.GetString4799(), (object)Parameters));
                    // A true flag in the response picks one translated message and a false or
                    // missing flag picks the other.
                    completion.Message = JsonHelper.GetBool(response, StringTable.GetString4800()) ? Translations.Translate(StringTable.GetString4802()) : Translations.Translate(StringTable.GetString4801());
                }
                catch (ApiException ex)
                {
                    completion.Title = StringTable.dw();
                    string message;
                    // Only status 422 gets a detailed message built from the payload; every other
                    // status uses the exception message.
                    if (ex.StatusCode != 422)
                    {
                        message = ex.Message;
                    }
                    else
                    {
                        string prefix = Translations.Translate(StringTable.GetString4803());
                        string detail;
                        // A missing payload or a payload without the errors key falls back to a
                        // fixed string-table detail.
                        if (ex.Payload == null || !ex.Payload.ContainsKey(StringTable.GetString4804()))
                        {
                            detail = StringTable.GetString18();
                        }
                        else
                        {
                            object[] errors = JsonHelper.AsArray(ex.Payload[StringTable.GetString4804()]);
                            // Each error is turned into text with Convert.ToString, and the pieces
                            // are joined between string-table delimiters.
                            detail = StringTable.amQ() + string.Join(StringTable.GetString333(), errors.Select<object, string>(ToText).ToArray()) + StringTable.GetString171();
                        }
                        message = prefix + detail;
                    }
                    completion.Message = message;
                }
                catch (Exception ex)
                {
                    completion.Title = StringTable.dw();
                    completion.Message = ex.Message;
                }
                UiDispatch.BeginInvokeSafe(Owner, completion.Finish);
            }

            private static string ToText(object value)
            {
                return Convert.ToString(value);
            }

            private sealed class QueryCompletion
            {
                public ExpertRegistrar Parent;
                public string Message;
                public string Title;

                public void Finish()
                {
                    // Logs under the registrar's Target, with a translated prefix and separator
                    // before the message.
                    Parent.Owner.AddLogEntry(Parent.Target, Translations.Translate(StringTable.GetString4794()) + StringTable.ds() + Message, Title);
                }
            }
        }

        private sealed class ButtonEnabler
        {
            public CheckBox Check;
            public Button Button;

            public void OnCheckChanged(object sender, EventArgs e)
            {
                // Keeps the button enabled exactly while the box is checked.
                Button.Enabled = Check.Checked;
            }
        }
    }
}

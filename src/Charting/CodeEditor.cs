/*
 * Edits one source file in a rich text box, with find, save and a compile problem list. Loading
 * turns CRLF into LF and remembers whether the file used CRLF; saving writes that line ending back
 * in UTF-8 without a byte order mark. A dirty flag, set by any text change and cleared by a
 * successful save, fires the saved handlers, which the owner can use to refresh Title.
 * RefreshProblems saves first, asks ProblemProvider for messages, lists them and jumps to the
 * first one with a position. SourceBox routes the shortcut keys to these methods, and FindDialog
 * keeps the search options and history and calls FindNext, which searches the whole text and wraps
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App;
using Resources;

namespace Charting
{
    /// <summary>
    /// The expert source editor: one file in a text box, saved with Ctrl+S, checked by the
    /// problem provider (the owner's compile), with a find window (Ctrl+F, F3, Shift+F3), a
    /// problem list and a status line.
    /// </summary>
    public class CodeEditor : UserControl
    {
        public readonly SourceBox Editor;
        public readonly string SourceName;
        public readonly string FilePath;
        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public readonly bool IsTemporary;
        /// <summary>
        /// When null, RefreshProblems treats the file as having no problems.
        /// </summary>
        public Func<CodeEditor, List<string>> ProblemProvider;

        private readonly ListBox problemList;
        private readonly Label statusLabel;
        private readonly Label positionLabel;
        private Action<CodeEditor> saved;
        /// <summary>
        /// The last list from the provider; ErrorCount and the status counts are taken from it.
        /// </summary>
        private List<string> problems = new List<string>();
        /// <summary>
        /// Chosen at load and reused at every save, so a file keeps its own line endings.
        /// </summary>
        private bool windowsLineEnds;
        private bool dirty;
        /// <summary>
        /// Created on first use and created again after it has been disposed; hiding it keeps the
        /// same instance and its options.
        /// </summary>
        private FindDialog findWindow;

        // A compiler message names its position as "(line,column)" or "(line)".
        private static readonly Regex PositionPattern = new Regex(@"\((\d+)(?:\s*,\s*(\d+))?\)");

        public CodeEditor(string sourceName, string filePath, bool temporary)
        {
            SourceName = sourceName;
            FilePath = filePath;
            IsTemporary = temporary;
            // AcceptsTab lets Tab insert a tab instead of moving focus; WordWrap off keeps one box
            // line per file line, which GoToLine and the position label rely on; HideSelection off
            // keeps a found match visible while the find window has focus.
            Editor = new SourceBox { Owner = this, Dock = DockStyle.Fill, AcceptsTab = true, WordWrap = false, DetectUrls = false, HideSelection = false, ScrollBars = RichTextBoxScrollBars.Both, Font = new Font("Consolas", 10f), BorderStyle = BorderStyle.None };
            // Hidden until a refresh returns at least one message.
            problemList = new ListBox { Dock = DockStyle.Bottom, Height = 90, IntegralHeight = false, Visible = false };
            problemList.DoubleClick += (s, e) => ShowProblem(problemList.SelectedItem as string);
            statusLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
            positionLabel = new Label { Dock = DockStyle.Right, Width = 130, TextAlign = ContentAlignment.MiddleRight };
            // The status bar is added last, so docking places it on the bottom edge first, the
            // problem list above it, and the editor fills what is left; inside the bar the
            // right-docked position label is laid out before the label that fills.
            Panel statusBar = new Panel { Dock = DockStyle.Bottom, Height = 22 };
            statusBar.Controls.Add(statusLabel);
            statusBar.Controls.Add(positionLabel);
            Controls.Add(Editor);
            Controls.Add(problemList);
            Controls.Add(statusBar);
            if (File.Exists(filePath))
            {
                string text = File.ReadAllText(filePath);
                // A single CRLF anywhere makes the whole file count as CRLF; the box holds LF
                // only, so character indexes line up with line starts.
                windowsLineEnds = text.Contains("\r\n");
                Editor.Text = text.Replace("\r\n", "\n");
            }
            else
            {
                // A new file takes the platform's line ending.
                windowsLineEnds = Environment.NewLine == "\r\n";
            }
            // The handlers are attached after the initial text is set, so loading does not mark
            // the file as changed.
            Editor.TextChanged += (s, e) => SetDirty(true);
            Editor.SelectionChanged += (s, e) => ShowPosition();
            ShowPosition();
        }

        /// <summary>The tab caption: the file name, marked while there are unsaved changes.</summary>
        public string Title()
        {
            // One of two StringTable texts is appended to the file name, picked by the unsaved
            // state.
            return Path.GetFileName(SourceName) + (dirty ? StringTable.GetString1086() : StringTable.GetString18());
        }

        public bool IsDirty()
        {
            return dirty;
        }

        /// <summary>The handler runs after every save and whenever the unsaved state changes.</summary>
        public void AddSavedHandler(Action<CodeEditor> handler)
        {
            // Handlers run from SetDirty on each change of the unsaved state and again at the end
            // of SaveFile.
            saved += handler;
        }

        public string StatusText()
        {
            return statusLabel.Text;
        }

        public int ErrorCount()
        {
            // Every message counts as an error unless IsError sees a warning in it.
            return problems.Count(IsError);
        }

        public Form FindWindow()
        {
            return findWindow;
        }

        public bool SaveFile()
        {
            try
            {
                // The parent folder is created first, so saving a new file into a missing folder
                // works.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Normalising before re-expanding stops existing CRLF pairs from doubling:
                // "a\r\nb" becomes "a\nb" and then "a\r\nb" again.
                string text = Editor.Text.Replace("\r\n", "\n");
                File.WriteAllText(FilePath, windowsLineEnds ? text.Replace("\n", "\r\n") : text, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                // A failed write leaves the file dirty, shows the exception message and skips the
                // handlers.
                statusLabel.Text = ex.Message;
                return false;
            }
            // When the file was dirty, the handlers run twice: once from SetDirty and once just
            // below.
            SetDirty(false);
            if (saved != null)
            {
                saved(this);
            }
            return true;
        }

        /// <summary>
        /// Saves unsaved changes, asks the provider for the problems of the file, lists them,
        /// puts the caret on the first one that names a line, and shows the counts and the time.
        /// </summary>
        public void RefreshProblems()
        {
            // The provider is only asked after a successful save; if saving fails, the old list
            // stays and the status shows the save error.
            if (dirty && !SaveFile())
            {
                return;
            }
            Stopwatch watch = Stopwatch.StartNew();
            // A null provider or a null result both give an empty list.
            problems = ProblemProvider != null ? ProblemProvider(this) ?? new List<string>() : new List<string>();
            watch.Stop();
            problemList.Items.Clear();
            problemList.Items.AddRange(problems.Cast<object>().ToArray());
            problemList.Visible = problems.Count > 0;
            // Errors with a position win over warnings with a position; if no message names a
            // position, first is null and the caret stays where it is.
            string first = problems.FirstOrDefault(p => IsError(p) && PositionPattern.IsMatch(p)) ?? problems.FirstOrDefault(p => PositionPattern.IsMatch(p));
            ShowProblem(first);
            int errors = ErrorCount();
            // Warnings are the rest: five messages of which two contain "warning" give 3 errors
            // and 2 warnings.
            statusLabel.Text = string.Format(Translations.Translate("{0} errors, {1} warnings, {2} ms"), errors, problems.Count - errors, watch.ElapsedMilliseconds);
        }

        /// <summary>Puts the caret on a 1-based line and column, both clamped to the text.</summary>
        public void GoToLine(int line, int column)
        {
            int lineIndex = Math.Max(0, Math.Min(line - 1, Editor.Lines.Length - 1));
            // Math.Max guards against a -1 from GetFirstCharIndexFromLine.
            int start = Math.Max(0, Editor.GetFirstCharIndexFromLine(lineIndex));
            int length = lineIndex < Editor.Lines.Length ? Editor.Lines[lineIndex].Length : 0;
            // The column is clamped to the line, so column 50 on a 12-character line puts the
            // caret after its last character.
            Editor.Select(start + Math.Max(0, Math.Min(column - 1, length)), 0);
            Editor.ScrollToCaret();
        }

        // A compiler warning says so; every other message counts as an error.
        private static bool IsError(string problem)
        {
            // The match is case-insensitive and anywhere in the text, so any message containing
            // "warning" counts as a warning.
            return problem.IndexOf("warning", StringComparison.OrdinalIgnoreCase) < 0;
        }

        private void ShowProblem(string problem)
        {
            // Match.Empty has Success false, so a null message does nothing.
            Match position = problem == null ? Match.Empty : PositionPattern.Match(problem);
            if (position.Success)
            {
                // A message with only a line number goes to column 1.
                GoToLine(int.Parse(position.Groups[1].Value), position.Groups[2].Success ? int.Parse(position.Groups[2].Value) : 1);
            }
        }

        private void SetDirty(bool value)
        {
            // Handlers are notified only when the state changes, not on every keystroke.
            if (dirty == value)
            {
                return;
            }
            dirty = value;
            if (saved != null)
            {
                saved(this);
            }
        }

        private void ShowPosition()
        {
            int line = Editor.GetLineFromCharIndex(Editor.SelectionStart);
            // The line from the box is 0-based and shown plus one; the column is the offset from
            // the line start plus one, so the caret at a line start shows Col 1.
            int column = Editor.SelectionStart - Editor.GetFirstCharIndexFromLine(line) + 1;
            positionLabel.Text = string.Format(Translations.Translate("Ln {0}, Col {1}"), line + 1, column);
        }

        /// <summary>
        /// Finds the next match from the caret, going up or down, and wraps around the file once.
        /// The status line tells when the search wrapped or found nothing.
        /// </summary>
        private bool FindNext(string text, bool matchCase, bool wholeWord, bool up)
        {
            // An empty search text leaves the selection and status line as they are.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string content = Editor.Text;
            // The text is escaped so it is matched literally; the whole-word lookarounds forbid a
            // word character on either side, so "bar" matches in "foo bar" but not in "foobar".
            Regex pattern = new Regex((wholeWord ? @"(?<!\w)" : "") + Regex.Escape(text) + (wholeWord ? @"(?!\w)" : ""), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            List<Match> matches = pattern.Matches(content).Cast<Match>().ToList();
            Match found;
            bool wrapped = false;
            if (up)
            {
                // Only matches starting before the selection count, so the match already selected
                // is skipped when going up.
                found = matches.LastOrDefault(m => m.Index < Editor.SelectionStart);
                // With no match above, the search wraps to the last match in the file and reports
                // the wrap.
                if (found == null && (found = matches.LastOrDefault()) != null) wrapped = true;
            }
            else
            {
                // Searching from the end of the selection lets repeated F3 step past the match it
                // just selected.
                int from = Editor.SelectionStart + Editor.SelectionLength;
                found = matches.FirstOrDefault(m => m.Index >= from);
                if (found == null && (found = matches.FirstOrDefault()) != null) wrapped = true;
            }
            if (found == null)
            {
                statusLabel.Text = string.Format(Translations.Translate("Cannot find \"{0}\""), text);
                return false;
            }
            Editor.Select(found.Index, found.Length);
            Editor.ScrollToCaret();
            // Without a wrap the status line is set to a StringTable text instead of a message.
            statusLabel.Text = wrapped ? Translations.Translate(up ? "Reached the beginning of the file, continued from the end" : "Reached the end of the file, continued from the beginning") : StringTable.GetString18();
            return true;
        }

        private void ShowFindWindow()
        {
            if (findWindow == null || findWindow.IsDisposed)
            {
                findWindow = new FindDialog(this);
            }
            string seed = Editor.SelectedText;
            // The selection seeds the search unless it is empty or spans lines; then the word at
            // the caret is used, and if that is empty too the previous search text stays.
            if (seed.Length == 0 || seed.Contains("\n"))
            {
                seed = WordAtCaret();
            }
            if (seed.Length > 0)
            {
                findWindow.FindText.Text = seed;
            }
            if (!findWindow.Visible)
            {
                // Showing with the editor's form as owner keeps the window above that form.
                findWindow.Show(FindForm());
            }
            findWindow.Activate();
            findWindow.FindText.Focus();
            findWindow.FindText.SelectAll();
        }

        private string WordAtCaret()
        {
            string content = Editor.Text;
            // Both directions accept letters, digits and underscores: with the caret at index 3 of
            // "foo_bar(x)" the word is "foo_bar"; Math.Min keeps the start inside the text.
            int start = Math.Min(Editor.SelectionStart, content.Length), end = start;
            while (start > 0 && (char.IsLetterOrDigit(content[start - 1]) || content[start - 1] == '_')) start--;
            while (end < content.Length && (char.IsLetterOrDigit(content[end]) || content[end] == '_')) end++;
            return content.Substring(start, end - start);
        }

        /// <summary>F3 repeats the last search; Shift+F3 repeats it the other way.</summary>
        private void RepeatFind(bool reverse)
        {
            // With no window or an empty search text, the shortcut opens the find window instead
            // of searching.
            if (findWindow == null || findWindow.FindText.Text.Length == 0)
            {
                ShowFindWindow();
                return;
            }
            // Up.Checked != reverse flips the direction for Shift+F3: with Down selected, Shift+F3
            // searches up.
            findWindow.Search(findWindow.Up.Checked != reverse);
        }

        /// <summary>The text box of the editor; it takes the editor's own shortcut keys.</summary>
        public class SourceBox : RichTextBox
        {
            public CodeEditor Owner;

            /// <summary>
            /// Overriding ProcessCmdKey catches these keys before the rich text box handles them
            /// itself; returning true stops them going further, and Ctrl+S does so whether or not
            /// the save worked.
            /// </summary>
            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                switch (keyData)
                {
                    case Keys.Control | Keys.F:
                        Owner.ShowFindWindow();
                        return true;
                    case Keys.F3:
                        Owner.RepeatFind(false);
                        return true;
                    case Keys.Shift | Keys.F3:
                        Owner.RepeatFind(true);
                        return true;
                    case Keys.Control | Keys.S:
                        Owner.SaveFile();
                        return true;
                    // Compile: save, then list the problems with their lines.
                    case Keys.F7:
                        Owner.RefreshProblems();
                        return true;
                }
                // Every other key keeps the rich text box's own handling.
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// The find window: the text with its history, whole word and case options, the direction,
        /// and the find next and cancel buttons. Cancel only hides it, so the options are kept.
        /// </summary>
        private sealed class FindDialog : Form
        {
            public readonly ComboBox FindText;
            public readonly RadioButton Up;
            private readonly CheckBox wholeWord;
            private readonly CheckBox matchCase;
            private readonly CodeEditor owner;

            public FindDialog(CodeEditor owner)
            {
                this.owner = owner;
                Text = Translations.Translate("Find");
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                ClientSize = new Size(420, 118);
                // KeyPreview lets the form see keys before the focused control.
                KeyPreview = true;
                Label label = new Label { Text = Translations.Translate("Find what:"), Location = new Point(10, 14), AutoSize = true };
                FindText = new ComboBox { Location = new Point(90, 10), Width = 220 };
                wholeWord = new CheckBox { Text = Translations.Translate("Match whole word only"), Location = new Point(10, 46), AutoSize = true };
                matchCase = new CheckBox { Text = Translations.Translate("Match case"), Location = new Point(10, 74), AutoSize = true };
                GroupBox direction = new GroupBox { Text = Translations.Translate("Direction"), Location = new Point(190, 40), Size = new Size(120, 66) };
                Up = new RadioButton { Text = Translations.Translate("Up"), Location = new Point(10, 18), AutoSize = true };
                RadioButton down = new RadioButton { Text = Translations.Translate("Down"), Location = new Point(10, 40), AutoSize = true, Checked = true };
                direction.Controls.Add(Up);
                direction.Controls.Add(down);
                Button next = new Button { Text = Translations.Translate("Find Next"), Location = new Point(320, 9), Width = 90 };
                Button cancel = new Button { Text = Translations.Translate("Cancel"), Location = new Point(320, 40), Width = 90 };
                next.Click += (s, e) => Search(Up.Checked);
                cancel.Click += (s, e) => Hide();
                // Enter runs Find Next and Escape hides the window through the cancel button.
                AcceptButton = next;
                CancelButton = cancel;
                Controls.AddRange(new Control[] { label, FindText, wholeWord, matchCase, direction, next, cancel });
                // Only a close by the user is turned into a hide; other close reasons, such as the
                // owner form closing, let the window close.
                FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); } };
            }

            /// <summary>Searches with the current options and keeps the text at the top of the history.</summary>
            public void Search(bool up)
            {
                string text = FindText.Text;
                if (text.Length == 0)
                {
                    return;
                }
                // Removing the text and inserting it at index 0 keeps the history free of
                // duplicates with the newest first; the text is set again afterwards so the box
                // still shows it.
                FindText.Items.Remove(text);
                FindText.Items.Insert(0, text);
                FindText.Text = text;
                // The result is not used; FindNext reports a miss on the editor's status line.
                owner.FindNext(text, matchCase.Checked, wholeWord.Checked, up);
            }
        }
    }
}

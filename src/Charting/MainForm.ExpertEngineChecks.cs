/*
 * Runs a scripted sequence of UI and engine checks against the charting form: running scripts,
 * editor windows, generated files, chart panels and expert attachment. Each method does one step,
 * usually calls ReportCheck with a label, a pass condition and a detail string, and returns either
 * Owner or null. Some steps share state on the handler: PrepareInputFile sets Host, which
 * CheckCursorLine and ClearLastLine then use, and OpenViewForTest sets CurrentChart, which the
 * later redraw and verify steps read. Many checks first call ApplyFiles with a script name and
 * then RunScript on the same name before reading globals through ReadGlobal, so those steps depend
 * on that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ModalDialogHandler
        {
            /// <summary>
            /// Runs one script and reports four checks on its result and on two globals it is
            /// expected to set. A null result counts as a failure and reports a fixed detail string
            /// in place of the error text.
            /// </summary>
            public Form VerifyDeviceState()
            {
                OzelSonuc result = RunScript(StringTable.GetString4489());
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4490(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                // Finding the object is null-safe: a null result or a null object list gives null,
                // and the next check fails instead of throwing.
                PNesne first = result == null || result.Nesneler == null ? null : result.Nesneler.FirstOrDefault(IsNamedFirstObject);
                // Passes only when the object has type code 24 and its property 1034 starts with
                // the expected prefix. The detail shows that property, or a fixed string when no
                // object matched.
                ReportCheck(StringTable.GetString4491(), first != null && first.Tur == 24 && first.Str(1034, StringTable.GetString18()).StartsWith(StringTable.GetString2415()), first == null ? StringTable.GetString1726() : first.Str(1034, StringTable.GetString18()));
                // ReadGlobal is called once for the condition and again for the detail, so the
                // reported value is a second read and not a cached one.
                ReportCheck(StringTable.GetString4492(), values(StringTable.GetString4391()) > 30, values(StringTable.GetString4391()).ToString(Culture));
                // The comparison is exact, so any other value fails. The detail casts the value to
                // int before formatting it, which drops any fraction from the display.
                ReportCheck(StringTable.GetString4493(), values(StringTable.GetString4392()) == 16753920, ((int)values(StringTable.GetString4392())).ToString(StringTable.GetString4456()));
                return null;
            }

            /// <summary>
            /// Times each phase of compiling, loading and opening twice and writes one log line per
            /// pass, numbered 1 and 2. The same errors list collects compiler output across both
            /// passes.
            /// </summary>
            public Form RunTimingBenchmark()
            {
                List<string> errors = new List<string>();
                Stopwatch watch = Stopwatch.StartNew();
                for (int pass = 0; pass < 2; pass++)
                {
                    // Restart zeroes the stopwatch before each phase, so each recorded value
                    // covers only the call that follows it.
                    watch.Restart();
                    ExpertCompiler.CompileIndicatorDll(StringTable.GetString4494(), errors, true);
                    long indicatorMs = watch.ElapsedMilliseconds;
                    watch.Restart();
                    string expertDll = ExpertCompiler.CompileExpertDll(StringTable.GetString4495(), errors, true);
                    long expertMs = watch.ElapsedMilliseconds;
                    // The motor is fetched before the stopwatch restarts, so the time to get or
                    // create it is not part of loadMs.
                    KumMotor motor = SandboxHost.GetOrCreateMotor();
                    watch.Restart();
                    motor.EaTanit(expertDll);
                    long loadMs = watch.ElapsedMilliseconds;
                    watch.Restart();
                    Owner.RefreshSuggestions();
                    long suggestMs = watch.ElapsedMilliseconds;
                    watch.Restart();
                    Owner.EvaluateFile(StringTable.GetString4494(), true, false);
                    long evaluateMs = watch.ElapsedMilliseconds;
                    watch.Restart();
                    Owner.LoadExpertFile(StringTable.GetString4495(), true, false);
                    long openMs = watch.ElapsedMilliseconds;
                    LogBuilder.AppendLine(StringTable.GetString4496() + (pass + 1)
                                          + StringTable.GetString4497() + indicatorMs
                                          + StringTable.GetString4498() + expertMs
                                          + StringTable.GetString4499() + loadMs
                                          + StringTable.GetString4500() + suggestMs
                                          + StringTable.GetString4501() + evaluateMs
                                          + StringTable.GetString4502() + openMs
                                          + StringTable.GetString407());
                }

                return null;
            }

            /// <summary>
            /// Clears the tree selection and opens the selected file while the active chart's
            /// expert settings are detached. The check expects a visible editor and no open
            /// documents afterwards.
            /// </summary>
            public Form ResetWorkspace()
            {
                if (Owner.Outline != null)
                {
                    Owner.Outline.NavTree.SelectedNode = null;
                }

                ChartPanel chart = Owner.chartHost2.ActiveDocument;
                // The current expert settings are kept in a local so the same object can be put
                // back after OpenSelectedFile. When there is no active chart, nothing is detached
                // or restored.
                UzmanAyar expert = chart != null ? chart.Settings.Uzman : null;
                if (chart != null)
                {
                    chart.Settings.Uzman = null;
                }

                Owner.OpenSelectedFile();
                if (chart != null)
                {
                    chart.Settings.Uzman = expert;
                }

                ReportCheck(StringTable.GetString4503(), Owner.EditorForm != null && Owner.EditorForm.Visible && !Owner.Documents.Any(), StringTable.GetString18());
                return Owner;
            }

            public Form PrepareInputFile()
            {
                if (string.IsNullOrEmpty(SourceFilePath) || !File.Exists(SourceFilePath))
                {
                    ReportCheck(StringTable.GetString4504(), false, StringTable.GetString1726());
                    return null;
                }

                List<string> lines = File.ReadAllLines(SourceFilePath).ToList();
                // Pads the list so index 123, the 124th line, exists. For example, a 100-line file
                // gets 24 lines appended and the prefix goes on the last of them.
                while (lines.Count < 124)
                {
                    lines.Add(StringTable.GetString18());
                }

                lines[123] = StringTable.GetString4505() + lines[123];
                // Only the copy in DataFolder receives the change; SourceFilePath is read but
                // never written. CloseAllWindows later deletes this same path.
                File.WriteAllLines(Path.Combine(DataFolder, StringTable.GetString4506()), lines.ToArray());
                Host = Owner.OpenEditor(StringTable.GetString4507(), true);
                ReportCheck(StringTable.GetString4508(), Host != null && Owner.EditorForm != null && Owner.EditorForm.Visible && Owner.chartHost2.Visible, StringTable.GetString18());
                Host.GoToLine(120, 1);
                return Owner;
            }

            public Form CheckCursorLine()
            {
                Host.RefreshProblems();
                ReportCheck(StringTable.GetString4509(), Host.ErrorCount() >= 1, Host.StatusText() + StringTable.GetString4510() + (Host.Editor.GetLineFromCharIndex(Host.Editor.SelectionStart) + 1));
                ReportCheck(StringTable.GetString4511(), Host.Editor.GetLineFromCharIndex(Host.Editor.SelectionStart) + 1 == 124, StringTable.GetString18());
                return Owner;
            }

            public Form ClearLastLine()
            {
                int start = Host.Editor.GetFirstCharIndexFromLine(123);
                // The selection starts at the first character of that line and covers exactly the
                // prefix length, so only the added text is replaced and the original line text
                // stays.
                Host.Editor.Select(start, StringTable.GetString4505().Length);
                Host.Editor.SelectedText = StringTable.GetString18();
                ReportCheck(StringTable.GetString4512(), Host.IsDirty() && Host.Title().EndsWith(StringTable.GetString1086()), Host.Title());
                Host.RefreshProblems();
                ReportCheck(StringTable.GetString4513(), Host.ErrorCount() == 0 && !Host.IsDirty(), Host.StatusText());
                return Owner;
            }

            /// <summary>
            /// Opens a second editor with false as the second argument and expects it to report no
            /// errors. The count of 2 assumes the editor opened by PrepareInputFile is still open.
            /// </summary>
            public Form VerifyTwoWindows()
            {
                CodeEditor editor = Owner.OpenEditor(StringTable.GetString4495(), false);
                editor.RefreshProblems();
                ReportCheck(StringTable.GetString4514(), editor.ErrorCount() == 0, editor.StatusText());
                ReportCheck(StringTable.GetString4515(), Owner.Documents.Count == 2, Owner.Documents.Count.ToString());
                return Owner;
            }

            public Form DeleteGeneratedFiles()
            {
                // The delegate is first assigned null so the lambda can refer to itself. It walks
                // the tree depth-first, yielding each node before its children, so the search
                // covers every level.
                Func<TreeNodeCollection, IEnumerable<TreeNode>> flatten = null;
                flatten = nodes => nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(flatten(node.Nodes)));
                TreeNode found;
                if (Owner.NavTree != null)
                {
                    found = flatten(Owner.NavTree.Nodes).FirstOrDefault(HasStringTagMatch);
                }
                else
                {
                    found = null;
                }

                // Nodes.Count counts only the top-level nodes, so this check expects exactly three
                // roots, while the tag match may be found at any depth.
                ReportCheck(StringTable.GetString4516(), Owner.NavTree != null && Owner.NavTree.Nodes.Count == 3 && found != null,
                    Owner.NavTree == null ? StringTable.GetString1726() : Owner.NavTree.Nodes.Count + StringTable.GetString4517());
                // Four cases, each a row of three strings: two with one value in the first
                // position and the two extension constants, and two with other values paired with
                // each extension.
                string[][] cases = new[]
                {
                    new[] { StringTable.GetString427(), global::App.FileExtensions.Mql5, StringTable.GetString4518() },
                    new[] { StringTable.GetString427(), global::App.FileExtensions.Mql4, StringTable.GetString4519() },
                    new[] { StringTable.GetString434(), global::App.FileExtensions.Mql4, StringTable.GetString4520() },
                    new[] { StringTable.GetString438(), global::App.FileExtensions.Mql5, StringTable.GetString4521() }
                };
                string[] row;
                CodeEditor editor;
                for (int i = 0; i < cases.Length; i++)
                {
                    row = cases[i];
                    // Each case gives three strings to CreateScriptFile. The first two also appear in the
                    // report label.
                    editor = Owner.CreateScriptFile(row[0], row[1], row[2]);
                    // A null editor reports a failure under a label built from the first two
                    // strings and skips both the problem check and the delete.
                    if (editor == null)
                    {
                        ReportCheck(StringTable.GetString4522() + row[0] + row[1], false, StringTable.GetString4523());
                    }
                    else
                    {
                        editor.RefreshProblems();
                        // Passes only if the new file shows no errors and exists on disk. The
                        // check is taken before the file is deleted.
                        ReportCheck(StringTable.GetString4524() + row[0]
                                    + StringTable.GetString323() + row[1]
                                    + StringTable.GetString4525(), editor.ErrorCount() == 0 && File.Exists(editor.FilePath), editor.StatusText());
                        // Deleting the generated file keeps later runs from finding it; any delete
                        // error is swallowed so the remaining cases still run.
                        try
                        {
                            File.Delete(editor.FilePath);
                        }
                        catch
                        {
                        }
                    }
                }

                return Owner;
            }

            /// <summary>
            /// Reads EditorForm directly with no null check, so an editor window must already be
            /// open when this step runs.
            /// </summary>
            public Form MinimizeWindow()
            {
                Form window = Owner.EditorForm;
                window.WindowState = FormWindowState.Minimized;
                // Minimizing is expected to hide the window and show the minimised strip.
                ReportCheck(StringTable.GetString4526(), !window.Visible && Owner.IsEditorMinimized, StringTable.GetString18());
                return Owner;
            }

            /// <summary>
            /// Uses the window reference taken before RestoreEditorWindow, so the checks apply to
            /// the same form object that was minimized. The detail reports its bounds.
            /// </summary>
            public Form CheckWindowBounds()
            {
                Form window = Owner.EditorForm;
                Owner.RestoreEditorWindow();
                // After the restore, the window must be visible again, the strip hidden, and the height
                // must exceed 200.
                ReportCheck(StringTable.GetString4527(), window.Visible && !Owner.IsEditorMinimized && window.Height > 200, window.Bounds.ToString());
                return null;
            }

            /// <summary>
            /// Closes every document and expects both the document collection and the editor form
            /// to be gone afterwards.
            /// </summary>
            public Form CloseAllWindows()
            {
                // ToList takes a snapshot of the values, so closing a document, which the check
                // expects to remove it from Documents, does not change the collection being
                // enumerated.
                foreach (CodeEditor editor in Owner.Documents.Values.ToList())
                {
                    Owner.CloseDocument(editor);
                }

                ReportCheck(StringTable.GetString4528(), Owner.Documents.Count == 0 && Owner.EditorForm == null, StringTable.GetString18());
                // Removes the copy written by PrepareInputFile; a failed delete is ignored.
                try
                {
                    File.Delete(Path.Combine(DataFolder, StringTable.GetString4506()));
                }
                catch
                {
                }

                return null;
            }

            /// <summary>
            /// Invalidate marks the chart for repaint and Update runs the pending paint at once, so
            /// the chart is drawn with the applied file before the step returns.
            /// </summary>
            public Form RedrawOutput()
            {
                ApplyFiles(new[] { StringTable.GetString4529() });
                GetChart().Invalidate();
                GetChart().Update();
                return null;
            }

            /// <summary>
            /// Repaints the chart synchronously without changing which files are applied.
            /// </summary>
            public Form RedrawEditor()
            {
                GetChart().Invalidate();
                GetChart().Update();
                return Owner;
            }

            /// <summary>
            /// Applies a file in RedrawOutput, then checks the panel it is expected to create:
            /// visibility, instrument name, timeframe, a 420 by 240 size, more than 50 bars, three
            /// globals, both axes and the background colour. Ends by applying an empty file list
            /// and redrawing, which VerifyViewCount then expects to leave no panels.
            /// </summary>
            public Form VerifyViewProperties()
            {
                ChartPanel chart = GetChart();
                ChartPanel panel = chart.GetPanel(StringTable.GetString4530());
                ReportCheck(StringTable.GetString4531(), panel != null && panel.Visible, chart.PanelCount.ToString());
                // Each detail branch checks for null before reading the panel, so a missing panel
                // or instrument yields a fixed string instead of an exception.
                ReportCheck(StringTable.GetString4532(), panel != null && panel.Instrument != null && panel.Instrument.DefaultName == StringTable.GetString605() && panel.Settings.Tf == StringTable.FV() &&
                             panel.Width == 420 && panel.Height == 240,
                    panel == null
                        ? StringTable.GetString18()
                        : (panel.Instrument != null ? panel.Instrument.DefaultName : StringTable.GetString925()) + StringTable.GetString323() +
                          panel.Settings.Tf + StringTable.GetString323() + panel.Size);
                ReportCheck(StringTable.GetString4533(), panel != null && panel.Series != null && panel.Series.Bars.Count > 50,
                    panel == null || panel.Series == null ? StringTable.GetString18() : panel.Series.Bars.Count + StringTable.GetString4534());
                Func<string, double> values = ReadGlobal;
                // Expects the three globals to be 1, 420 and 1; the middle value matches the
                // expected panel width of 420.
                ReportCheck(StringTable.GetString4535(), values(StringTable.GetString4395()) == 1 && values(StringTable.GetString4396()) == 420 &&
                             values(StringTable.GetString4397()) == 1,
                    values(StringTable.GetString4395()) + StringTable.GetString405()
                                + values(StringTable.GetString4396()) + StringTable.GetString405()
                                + values(StringTable.GetString4397()));
                ReportCheck(StringTable.GetString4536(), panel != null && panel.HasXAxis && panel.HasYAxis, panel == null
                    ? StringTable.GetString18()
                    : panel.HasXAxis + StringTable.GetString405() + panel.HasYAxis);
                // Both sides go through Color.FromArgb and ToArgb, so the comparison is on the
                // full 32-bit ARGB value, alpha included; fully opaque is required.
                ReportCheck(StringTable.GetString4537(), panel != null &&
                             Color.FromArgb(panel.Settings.Renk.Zemin).ToArgb() ==
                             Color.FromArgb(255, 25, 25, 112).ToArgb(),
                    panel == null ? StringTable.GetString18() : Color.FromArgb(panel.Settings.Renk.Zemin).ToString());
                ApplyFiles(new string[0]);
                chart.Invalidate();
                chart.Update();
                return null;
            }

            /// <summary>
            /// Runs after VerifyViewProperties has applied an empty file list, and expects zero
            /// panels and no panel under the earlier name.
            /// </summary>
            public Form VerifyViewCount()
            {
                ReportCheck(StringTable.GetString4538(), GetChart().PanelCount == 0 && GetChart().GetPanel(StringTable.GetString4530()) == null, GetChart().PanelCount.ToString());
                return null;
            }

            /// <summary>
            /// Applies the script file, then runs it, then reads its globals. Most checks are exact
            /// equality on doubles; one accepts any value of 1 or more.
            /// </summary>
            public Form VerifyProcessValues()
            {
                ApplyFiles(new[] { StringTable.GetString4539() });
                OzelSonuc result = RunScript(StringTable.GetString4539());
                ReportCheck(StringTable.GetString4540(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4541(), values(StringTable.GetString4375()) == 15, values(StringTable.GetString4375()).ToString(Culture));
                ReportCheck(StringTable.GetString4542(), values(StringTable.GetString4376()) == 4, values(StringTable.GetString4376()).ToString(Culture));
                ReportCheck(StringTable.GetString4543(), values(StringTable.GetString4377()) == 107, values(StringTable.GetString4377()).ToString(Culture));
                ReportCheck(StringTable.GetString4544(), values(StringTable.GetString4378()) == 1 && values(StringTable.GetString4379()) == 1, values(StringTable.GetString4378()) + StringTable.GetString405() + values(StringTable.GetString4379()));
                ReportCheck(StringTable.GetString4545(), values(StringTable.GetString4380()) >= 1, values(StringTable.GetString4380()).ToString(Culture));
                ReportCheck(StringTable.GetString4546(), values(StringTable.GetString4381()) == 1, values(StringTable.GetString4381()).ToString(Culture));
                ReportCheck(StringTable.GetString4547(), values(StringTable.GetString4382()) == 9, values(StringTable.GetString4382()).ToString(Culture));
                ReportCheck(StringTable.GetString4548(), values(StringTable.GetString4383()) == 3 && values(StringTable.GetString4384()) == 3, values(StringTable.GetString4383()) + StringTable.GetString405() + values(StringTable.GetString4384()));
                return null;
            }

            /// <summary>
            /// One global must be NaN or 0 while the file is applied and exactly 1 after the file
            /// list is cleared, so this step checks a value that changes when files are removed.
            /// </summary>
            public Form VerifyNumericValues()
            {
                ApplyFiles(new[] { StringTable.GetString4549() });
                OzelSonuc result = RunScript(StringTable.GetString4549());
                ReportCheck(StringTable.GetString4550(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4551(), values(StringTable.GetString4372()) == 111, values(StringTable.GetString4372()).ToString(Culture));
                // double.IsNaN is needed because NaN compared with 0 is false, so a plain equality
                // test would reject a NaN value.
                ReportCheck(StringTable.GetString4552(), double.IsNaN(values(StringTable.GetString4371())) || values(StringTable.GetString4371()) == 0, values(StringTable.GetString4371()).ToString(Culture));
                ApplyFiles(new string[0]);
                ReportCheck(StringTable.GetString4553(), values(StringTable.GetString4371()) == 1, values(StringTable.GetString4371()).ToString(Culture));
                return null;
            }

            /// <summary>
            /// Checks two pairs and a triple of globals with exact comparisons, including a
            /// negative value of -2 and a fractional value of 3.5.
            /// </summary>
            public Form VerifyMixedValues()
            {
                ApplyFiles(new[] { StringTable.GetString4554() });
                OzelSonuc result = RunScript(StringTable.GetString4554());
                ReportCheck(StringTable.GetString4555(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4556(), values(StringTable.GetString4358()) == 5 && values(StringTable.GetString4359()) == 4,
                    values(StringTable.GetString4358()) + StringTable.GetString405() + values(StringTable.GetString4359()));
                ReportCheck(StringTable.GetString4557(), values(StringTable.GetString4360()) == 11, values(StringTable.GetString4360()).ToString(Culture));
                ReportCheck(StringTable.GetString4558(), values(StringTable.GetString4361()) == 6 && values(StringTable.GetString4362()) == -2 && values(StringTable.GetString4365()) == 1,
                    values(StringTable.GetString4361()) + StringTable.GetString405() + values(StringTable.GetString4362()) + StringTable.GetString405() + values(StringTable.GetString4365()));
                ReportCheck(StringTable.GetString4559(), values(StringTable.GetString4363()) == 3.5 && values(StringTable.GetString4364()) == 1, values(StringTable.GetString4363()) + StringTable.GetString405() + values(StringTable.GetString4364()));
                return null;
            }

            /// <summary>
            /// Reads the global directly through GlobalDegiskenler.TryGet instead of ReadGlobal.
            /// The boolean result is not checked, so a missing entry fails only through the
            /// comparison with whatever value TryGet assigns.
            /// </summary>
            public Form VerifyGlobalVariable()
            {
                ApplyFiles(new[] { StringTable.GetString4560() });
                OzelSonuc result = RunScript(StringTable.GetString4560());
                ReportCheck(StringTable.GetString4561(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                double value;
                GlobalDegiskenler.TryGet(StringTable.GetString4349(), out value);
                ReportCheck(StringTable.GetString4562(), value == 11111111, value.ToString(Culture));
                return null;
            }

            /// <summary>
            /// Checks five values set by the script, some of them fractional (274.5 and 23.5), with
            /// exact double equality.
            /// </summary>
            public Form VerifyMeasurements()
            {
                ApplyFiles(new[] { StringTable.GetString4563() });
                OzelSonuc result = RunScript(StringTable.GetString4563());
                ReportCheck(StringTable.GetString4564(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4565(), values(StringTable.GetString4350()) == 274.5, values(StringTable.GetString4350()).ToString(Culture));
                ReportCheck(StringTable.GetString4566(), values(StringTable.GetString4351()) == 12, values(StringTable.GetString4351()).ToString(Culture));
                ReportCheck(StringTable.GetString4567(), values(StringTable.GetString4352()) == 23.5, values(StringTable.GetString4352()).ToString(Culture));
                ReportCheck(StringTable.GetString4568(),
                    values(StringTable.GetString4353()) == 1 && values(StringTable.GetString4354()) == 10,
                    values(StringTable.GetString4353()) + StringTable.GetString405() + values(StringTable.GetString4354()));
                ReportCheck(StringTable.GetString4569(), values(StringTable.GetString4355()) == 37, values(StringTable.GetString4355()).ToString(Culture));
                return null;
            }

            /// <summary>
            /// Applies the sample file and returns Owner; VerifyObjectArray then runs the same file
            /// name.
            /// </summary>
            public Form OpenSampleDocument()
            {
                ApplyFiles(new[] { StringTable.GetString4494() });
                return Owner;
            }

            /// <summary>
            /// Expects exactly 19 objects. On failure, the detail gives the count followed by every
            /// object name, so the report shows which ones were present.
            /// </summary>
            public Form VerifyObjectArray()
            {
                OzelSonuc result = RunScript(StringTable.GetString4494());
                ReportCheck(StringTable.GetString4570(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                PNesne[] objects = result != null ? result.Nesneler : null;
                ReportCheck(StringTable.GetString4571(), objects != null && objects.Length == 19,
                    objects != null
                        ? objects.Length + StringTable.GetString401() + string.Join(StringTable.GetString599(), objects.Select(x => GetObjectName(x)).ToArray())
                        : StringTable.GetString1726());
                // The first named entry must have positive values at index 2 of both its T and P
                // arrays; the second must have property 1016 equal to 1, with 0 passed as the
                // default.
                PNesne first = MainForm.FindEntryByName(objects, StringTable.GetString4572());
                ReportCheck(StringTable.GetString4573(), first != null && first.T[2] > 0 && first.P[2] > 0,
                    StringTable.GetString18());
                PNesne second = MainForm.FindEntryByName(objects, StringTable.GetString4574());
                ReportCheck(StringTable.GetString4575(), second != null && second.Int(1016, 0L) == 1, StringTable.GetString18());
                return null;
            }

            /// <summary>
            /// Applies the second sample file; VerifyDeviceFields runs the same file name next.
            /// </summary>
            public Form OpenSecondSample()
            {
                ApplyFiles(new[] { StringTable.GetString4576() });
                return Owner;
            }

            /// <summary>
            /// Checks globals from the second sample, then compares one global with an object's
            /// first P value and checks three properties of a named marker.
            /// </summary>
            public Form VerifyDeviceFields()
            {
                OzelSonuc result = RunScript(StringTable.GetString4576());
                ReportCheck(StringTable.GetString4577(), result != null && result.Hata == null, result == null ? StringTable.GetString4450() : result.Hata);
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4578(), values(StringTable.GetString4429()) == 6, values(StringTable.GetString4429()).ToString(Culture));
                ReportCheck(StringTable.GetString4579(), values(StringTable.GetString4430()) == 2, values(StringTable.GetString4430()).ToString(Culture));
                ReportCheck(StringTable.GetString4580(), values(StringTable.GetString4431()) == 1, values(StringTable.GetString4431()).ToString(Culture));
                ReportCheck(StringTable.GetString4581(),
                    values(StringTable.GetString4432()) == 0 && values(StringTable.GetString4433()) == -1,
                    values(StringTable.GetString4432()) + StringTable.GetString405() + values(StringTable.GetString4433()));
                ReportCheck(StringTable.GetString4582(), values(StringTable.GetString4434()) > 10, values(StringTable.GetString4434()).ToString(Culture));
                ReportCheck(StringTable.GetString4583(),
                    values(StringTable.GetString4435()) == 0 && values(StringTable.GetString4436()) == 4200,
                    values(StringTable.GetString4435()) + StringTable.GetString405() + values(StringTable.GetString4436()));
                PNesne plot = result == null || result.Nesneler == null
                    ? null
                    : result.Nesneler.FirstOrDefault(IsNamedSecondObject);
                // Uses a tolerance of 1e-9 instead of exact equality, so tiny floating-point
                // differences between the global and P[0] still pass.
                ReportCheck(StringTable.GetString4584(), plot != null && Math.Abs(values(StringTable.GetString4437()) - plot.P[0]) < 1e-9, values(StringTable.GetString4437()).ToString(Culture));
                // The marker check needs property 100 equal to 12, property 6 equal to 65535 and
                // Dil equal to 4; any one mismatch fails it.
                PNesne marker = result != null ? MainForm.FindEntryByName(result.Nesneler, StringTable.GetString4585()) : null;
                ReportCheck(StringTable.GetString4586(), marker != null && marker.Int(100, 0L) == 12 &&
                             marker.Int(6, 0L) == 65535 && marker.Dil == 4, StringTable.GetString18());
                return null;
            }

            /// <summary>
            /// Applies the sample file, stores the chart in CurrentChart for the later steps, loads
            /// the expert file and attaches it to the chart. A failed load reports a failure and
            /// returns before the chart is changed.
            /// </summary>
            public Form OpenViewForTest()
            {
                ApplyFiles(new[] { StringTable.GetString4494() });
                CurrentChart = GetChart();
                ScriptRecord record = Owner.LoadExpertFile(StringTable.GetString4495(), true, false);
                if (record == null)
                {
                    ReportCheck(StringTable.GetString4587(), false, StringTable.GetString18());
                    return null;
                }

                // The expert already on the chart is stopped before the settings are replaced,
                // then ActivateExpert starts the newly loaded record with the new settings.
                Owner.StopExpert(CurrentChart, 1);
                CurrentChart.Settings.Uzman = new UzmanAyar() { Dosya = StringTable.GetString4495() };
                Owner.ActivateExpert(CurrentChart, record);
                return null;
            }

            /// <summary>
            /// Repaints CurrentChart synchronously, so objects drawn by the attached expert exist
            /// before VerifyPointArray reads them.
            /// </summary>
            public Form RedrawActiveView()
            {
                CurrentChart.Invalidate();
                CurrentChart.Update();
                return Owner;
            }

            /// <summary>
            /// Expects five objects on CurrentChart, one global equal to the live feed width and a
            /// second global equal to the first, plus three more value checks.
            /// </summary>
            public Form VerifyPointArray()
            {
                PNesne[] objects = CurrentChart.Objects;
                ReportCheck(StringTable.GetString4588(), objects != null && objects.Length == 5,
                    objects != null
                        ? string.Join(StringTable.GetString599(), objects.Select(x => GetObjectName(x)).ToArray())
                        : StringTable.GetString1726());
                Func<string, double> values = ReadGlobal;
                ReportCheck(StringTable.GetString4589(), values(StringTable.GetString4441()) == CurrentChart.LiveFeed.Genislik && values(StringTable.GetString4443()) == values(StringTable.GetString4441()),
                    values(StringTable.GetString4441()) + StringTable.GetString405() + CurrentChart.LiveFeed.Genislik + StringTable.GetString4590() + values(StringTable.GetString4443())
                    + StringTable.GetString174());
                ReportCheck(StringTable.GetString4591(), values(StringTable.GetString4442()) > 10, values(StringTable.GetString4442()).ToString(Culture));
                ReportCheck(StringTable.GetString4592(), values(StringTable.GetString4444()) == 1, values(StringTable.GetString4444()).ToString(Culture));
                ReportCheck(StringTable.GetString4593(), values(StringTable.GetString4438()) == 42, values(StringTable.GetString4438()).ToString(Culture));
                return null;
            }

            /// <summary>
            /// Finds three object centres, logs them and simulates a click on each one that was
            /// found. The text-commit check runs only when the third object was found, so a missing
            /// third object reports no result for it. ChangeScale(1) runs in every case.
            /// </summary>
            public Form VerifyLocations()
            {
                Point? first = CurrentChart.FindObjectCenter(StringTable.GetString4594());
                Point? second = CurrentChart.FindObjectCenter(StringTable.GetString4595());
                Point? third = CurrentChart.FindObjectCenter(StringTable.GetString4596());
                LogBuilder.AppendLine(StringTable.GetString4597() + first + StringTable.GetString4598() + second + StringTable.GetString4599() + third);
                if (first.HasValue)
                {
                    CurrentChart.SimulateClick(first.Value);
                }

                if (second.HasValue)
                {
                    CurrentChart.SimulateClick(second.Value);
                }

                if (third.HasValue)
                {
                    CurrentChart.SimulateClick(third.Value);
                    ReportCheck(StringTable.GetString4600(), CurrentChart.CommitText(StringTable.GetString4601()), StringTable.GetString18());
                }

                CurrentChart.ChangeScale(1);
                return null;
            }

            /// <summary>
            /// Repaints CurrentChart after the clicks and the scale change in VerifyLocations, and
            /// returns Owner.
            /// </summary>
            public Form RedrawCurrentView()
            {
                CurrentChart.Invalidate();
                CurrentChart.Update();
                return Owner;
            }
        }
    }
}

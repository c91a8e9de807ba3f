/*
 * These methods run self-check scenarios against the charting host, writing one result line per
 * check into Report. Most of them write script or indicator text to disk, run it through
 * ResultCache, IndicatorRunner or ExpertCompiler, then judge the returned error text or messages
 * and delete the files. Some methods share state and must run in pairs. OpenIndicatorCharts fills
 * Contexts and ChartViews and clears four global variables, which CloseCharts then reads, judges
 * and clears. ApproveExpert clears two globals that CheckGlobalValues reads once the expert has
 * run. AddIndicator and RemoveIndicator use the same cached file. Each method returns null, the
 * host form or the dialog it opened.
 */
using App;
using Experts;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Charting
{
    public partial class MainForm : Form
    {
        private sealed partial class ActionRegistry
        {
            /// <summary>
            /// Runs three checks on the current chart and scores each one. The first indicator run
            /// takes the success verdict only if it reports an error within 13 seconds: an error
            /// after 2.5 s passes, an error after 14 s or no error at all fails. The second run
            /// takes the success verdict whenever it returns an error. The script load takes it
            /// only when no error comes back.
            /// </summary>
            public Form RunTestCommand()
            {
                // The bar list is read once, so both indicator runs see the same candles.
                List<Candle> candles = ContextProvider().Series.Bars;
                // The stopwatch covers only the first run, because Elapsed is read inside the
                // format call right after it.
                Stopwatch watch = Stopwatch.StartNew();
                OzelSonuc result = IndicatorRunner(StringTable.Op(), null, candles);
                Report.AppendLine(string.Format(Culture, StringTable.amN(), watch.Elapsed.TotalSeconds, result.Hata,
                    result.Hata != null && watch.Elapsed.TotalSeconds < 13d ? StringTable.GetString330() : StringTable.aLr()));

                result = IndicatorRunner(StringTable.Oq(), null, candles);
                Report.AppendLine(StringTable.amn() + result.Hata + StringTable.amO() + (result.Hata != null ? StringTable.GetString330() : StringTable.aLr()));

                // The messages filled in by LoadScript are filtered by ContainsFirstMarkerAlt, and
                // at most two of them are joined into the report line.
                List<string> messages = new List<string>();
                string error = ResultCache.LoadScript(StringTable.Or(), messages, true);
                Report.AppendLine(StringTable.amo() + (error == null ? StringTable.amp() : StringTable.amP()) + StringTable.amQ()
                    + string.Join(StringTable.jZ(), messages.Where(ContainsFirstMarkerAlt).Take(2).ToArray())
                    + StringTable.amO() + (error == null ? StringTable.GetString330() : StringTable.aLr()));
                // Reports whether the host window still has a live handle and has not been
                // disposed.
                Report.AppendLine(StringTable.amq() + (ChartHost.IsHandleCreated && !ChartHost.IsDisposed));
                return null;
            }

            /// <summary>
            /// Builds two script files for each task label, one per extension and named by the
            /// label's index, plus one fixed extra file. Each file is written to the cache
            /// directory, loaded, scored and deleted. For example, three labels give seven files
            /// and seven loads.
            /// </summary>
            public Form VerifyFileSet()
            {
                int passed = 0;
                int failed = 0;
                string folder = Path.Combine(ResultCache.GetCacheDirectory(), StringTable.IP());
                Directory.CreateDirectory(folder);

                List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < MainForm.taskLabels.Length; i++)
                {
                    files.Add(new KeyValuePair<string, string>(StringTable.amR() + i + global::App.FileExtensions.CSharp,
                        StringTable.amr() + MainForm.taskLabels[i].Key + StringTable.fs() + MainForm.DecorateLabel(MainForm.taskLabels[i].Value)));
                    files.Add(new KeyValuePair<string, string>(StringTable.amR() + i + global::App.FileExtensions.Mql5,
                        StringTable.amS() + MainForm.taskLabels[i].Key + StringTable.fs() + MainForm.DecorateTitle(MainForm.taskLabels[i].Value)));
                }
                files.Add(new KeyValuePair<string, string>(StringTable.ams(), StringTable.amT() + MainForm.GetDefaultTitle()));

                // Each Value must contain '|'. The label is the text before the first '|' and the
                // file content is everything after it, so any later '|' characters stay in the
                // content.
                foreach (KeyValuePair<string, string> file in files)
                {
                    int separator = file.Value.IndexOf('|');
                    string label = file.Value.Substring(0, separator);
                    string content = file.Value.Substring(separator + 1);
                    string path = Path.Combine(ResultCache.GetCacheDirectory(), file.Key);
                    File.WriteAllText(path, content);

                    List<string> messages = new List<string>();
                    // The script is loaded by its bare name, the same key it was written under.
                    string error = ResultCache.LoadScript(file.Key, messages, true);
                    if (error == null)
                        passed++;
                    else
                        failed++;

                    string detail;
                    // Picks the detail shown for a success. A second-marker message wins outright.
                    // If no message carries the third marker, the detail falls back to a fixed
                    // string. Otherwise the detail is the text after the first NY() separator in
                    // the first message that matches ContainsThirdMarkerAlt.
                    if (messages.FirstOrDefault(ContainsSecondMarker) != null)
                        detail = StringTable.amU();
                    else if (messages.FirstOrDefault(ContainsThirdMarker) == null)
                        detail = StringTable.GetString18();
                    else
                        detail = StringTable.amt() + messages.First(ContainsThirdMarkerAlt).Split(new string[] { StringTable.NY() }, StringSplitOptions.None)[1];

                    // The detail is printed only when the load succeeded and is cut to 90
                    // characters, so a 120-character detail shows its first 90.
                    Report.AppendLine(StringTable.amu() + label + StringTable.ds()
                        + (error == null ? StringTable.amv() + (detail.Length > 90 ? detail.Substring(0, 90) : detail) + StringTable.GetString174() : StringTable.amV()));
                    // Delete errors are swallowed so that one locked file cannot stop the rest of
                    // the loop.
                    try
                    {
                        File.Delete(path);
                    }
                    catch
                    {
                    }
                }
                // The summary takes the success string only when failed is zero.
                Report.AppendLine(StringTable.amW() + passed + StringTable.amw() + failed + (failed == 0 ? StringTable.amh() : StringTable.amH()));
                return null;
            }

            /// <summary>
            /// Runs eleven sample pairs, expanded by BuildScriptLines, plus three literal cases,
            /// for fourteen files in all. Each one is written to the cache, run through
            /// IndicatorRunner and scored by its error text. File access for compiled experts stays
            /// enabled during the run and is turned off in the finally block.
            /// </summary>
            public Form TestAccountSetup()
            {
                string[][] samples = new string[][]
                {
                    new string[] { StringTable.amX(), StringTable.amx() },
                    new string[] { StringTable.amY(), StringTable.amy() },
                    new string[] { StringTable.amZ(), StringTable.amz() },
                    new string[] { StringTable.aNA(), StringTable.aNa() },
                    new string[] { StringTable.aNB(), StringTable.aNb() },
                    new string[] { StringTable.aNC(), StringTable.aNc() },
                    new string[] { StringTable.aND(), StringTable.aNd() },
                    new string[] { StringTable.aNE(), StringTable.aNe() },
                    new string[] { StringTable.aNF(), StringTable.aNf() },
                    new string[] { StringTable.aNG(), StringTable.aNg() },
                    new string[] { StringTable.aNH(), StringTable.aNh() }
                };
                int passed = 0;
                int failed = 0;
                ExpertCompiler.AllowFileAccess = true;

                // A temporary account is added only when the list is null or empty. The flag
                // records this so that the cleanup later removes accounts only in that case.
                bool addedAccount = ChartHost.settings.Hesaplar == null || ChartHost.settings.Hesaplar.Count == 0;
                if (addedAccount)
                {
                    if (ChartHost.settings.Hesaplar == null)
                        ChartHost.settings.Hesaplar = new List<THesap>();
                    ChartHost.settings.Hesaplar.Add(new THesap { SunucuAd = StringTable.aNI(), Email = StringTable.aNi(), Parola = StringTable.aNJ() });
                    ChartHost.settings.Save();
                }
                Report.AppendLine(StringTable.aNj() + ChartHost.settings.Hesaplar.Count);

                try
                {
                    string folder = Path.Combine(ResultCache.GetCacheDirectory(), StringTable.IP());
                    Directory.CreateDirectory(folder);

                    // Every case array needs at least three entries: index 0 is the file name,
                    // index 1 the report label and index 2 the file content.
                    List<string[]> cases = samples.Select(BuildScriptLines).ToList();
                    cases.Add(new string[] { StringTable.aNK(), StringTable.aNk(), StringTable.aNL() });
                    cases.Add(new string[] { StringTable.aNl(), StringTable.aNM(), StringTable.aNm() });
                    cases.Add(new string[] { StringTable.aNN(), StringTable.aNn(), StringTable.aNO() });

                    foreach (string[] item in cases)
                    {
                        string path = Path.Combine(ResultCache.GetCacheDirectory(), item[0]);
                        File.WriteAllText(path, item[2]);

                        OzelSonuc result = IndicatorRunner(item[0], null, ContextProvider().Series.Bars);
                        // A null error becomes a fixed string so the Contains checks below always
                        // have text to search.
                        string error = result.Hata ?? StringTable.GetString18();
                        // A case passes if any of four markers appears in the error. When the aNq
                        // marker is present, that verdict is replaced: the case passes only if the
                        // error contains aNR and does not echo the string used as the temporary
                        // account's Email.
                        bool ok = error.Contains(StringTable.aNo()) || error.Contains(StringTable.aNP())
                            || error.Contains(StringTable.aNp()) || error.Contains(StringTable.aNQ());
                        if (error.Contains(StringTable.aNq()))
                            ok = !error.Contains(StringTable.aNi()) && error.Contains(StringTable.aNR());

                        // For files ending in aNr, the verdict depends only on whether the log
                        // file under TAyar.Klasor contains aNs. The error becomes one of two fixed
                        // texts, and aNs is also removed as a global variable key.
                        if (item[0].EndsWith(StringTable.aNr()))
                        {
                            string logPath = Path.Combine(TAyar.Klasor, StringTable.aNS());
                            bool found = File.Exists(logPath) && File.ReadAllText(logPath).Contains(StringTable.aNs());
                            ok = found;
                            error = found ? StringTable.aNt() : StringTable.aNT();
                            GlobalDegiskenler.Remove(StringTable.aNs());
                        }

                        if (ok)
                            passed++;
                        else
                            failed++;

                        // A passing case shows at most 110 characters of its error, while a
                        // failing case shows the full error.
                        Report.AppendLine(StringTable.aNU() + item[1] + StringTable.ds()
                            + (ok ? StringTable.aNV() + (error.Length > 110 ? error.Substring(0, 110) : error) + StringTable.GetString171()
                                  : StringTable.aNu() + error + StringTable.GetString171()));
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                        }
                    }

                    // Reports whether a marker file exists in the temp folder and whether the
                    // process is sandboxed.
                    Report.AppendLine(StringTable.aNv() + File.Exists(Path.Combine(Path.GetTempPath(), StringTable.aNW()))
                        + StringTable.aNw() + SandboxHost.IsSandboxed());

                    // Accounts matching IsOnTargetServer are removed and the settings saved, but
                    // only when this method added the account.
                    if (addedAccount)
                    {
                        ChartHost.settings.Hesaplar.RemoveAll(IsOnTargetServer);
                        ChartHost.settings.Save();
                    }
                }
                finally
                {
                    ExpertCompiler.AllowFileAccess = false;
                }
                // The overall verdict needs both zero failures and a sandboxed process. Fourteen
                // passes without a sandbox still give the failure string.
                Report.AppendLine(StringTable.aNX() + passed + StringTable.aNx() + failed
                    + (failed == 0 && SandboxHost.IsSandboxed() ? StringTable.amh() : StringTable.amH()));
                return null;
            }

            /// <summary>
            /// Loads expert files onto the open charts and records them for CloseCharts. The four
            /// globals are removed first so that the values CloseCharts reads come only from this
            /// run.
            /// </summary>
            public Form OpenIndicatorCharts()
            {
                ChartHost.settings.AlgoAcik = false;
                if (ChartHost.Selection != null)
                    ChartHost.Selection.IsBusy = false;

                foreach (string key in new string[] { StringTable.aNY(), StringTable.aNy(), StringTable.aNZ(), StringTable.aNz() })
                    GlobalDegiskenler.Remove(key);

                string folder = Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.IP());
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, StringTable.anA()), StringTable.ana());
                File.WriteAllText(Path.Combine(folder, StringTable.anB()), StringTable.anb());

                ExpertCompiler.AllowFileAccess = true;
                try
                {
                    List<string> files = new List<string> { StringTable.anC(), StringTable.anc() };
                    // The list holds two fixed names plus up to three expert files that match
                    // IsMarkedNonScript.
                    files.AddRange(ExpertCompiler.ListExpertFiles().Where(IsMarkedNonScript).Take(3));
                    List<ChartPanel> charts = ChartHost.chartHost2.Charts.ToList();

                    // Files are paired with charts by index and the loop stops at the shorter
                    // list. For example, five files and three charts load only the first three
                    // files.
                    for (int i = 0; i < files.Count && i < charts.Count; i++)
                    {
                        ChartPanel chart = charts[i];
                        string file = files[i];
                        ScriptRecord expert = ChartHost.LoadExpertFile(file, true, false);
                        if (expert == null)
                        {
                            // A failed load reports whether the file name carries the anE marker,
                            // the marker CloseCharts treats as an expected failure.
                            Report.AppendLine(StringTable.anD() + file + StringTable.@and()
                                + (file.Contains(StringTable.anE()) ? StringTable.ane() : StringTable.aLr()));
                        }
                        else
                        {
                            // The chart's current expert is stopped before its expert setting is
                            // replaced and the new one activated.
                            ChartHost.StopExpert(chart, 1);
                            chart.Settings.Uzman = new UzmanAyar { Dosya = file };
                            ChartHost.ActivateExpert(chart, expert);
                            Contexts.Add(new KeyValuePair<string, ChartPanel>(file, chart));
                            ExpertHost host;
                            // A host is recorded only when ExtraMap has an entry for the chart.
                            // Entries without one are judged in CloseCharts as not running.
                            if (ChartHost.ExtraMap.TryGetValue(chart, out host))
                                ChartViews[file] = host;
                        }
                    }
                }
                finally
                {
                    ExpertCompiler.AllowFileAccess = false;
                }
                Report.AppendLine(StringTable.anF() + Contexts.Count + StringTable.anf());
                return null;
            }

            /// <summary>
            /// Judges each expert loaded by OpenIndicatorCharts, checks the four globals the
            /// experts set, then stops the experts and removes the expert folder and globals. It
            /// returns the host form.
            /// </summary>
            public Form CloseCharts()
            {
                foreach (KeyValuePair<string, ChartPanel> entry in Contexts)
                {
                    ExpertHost host;
                    bool found = ChartViews.TryGetValue(entry.Key, out host);
                    bool running = found && host.IsRunning;
                    // With no recorded host, the expert counts as not running and the error
                    // becomes a fixed string.
                    string error = found ? host.LastError : StringTable.anG();
                    bool expectFailure = entry.Key.Contains(StringTable.anE());
                    // Files carrying the anE marker must have stopped and must report an error
                    // containing aNo. Every other file passes only while it is running.
                    bool ok = expectFailure ? !running && (error ?? StringTable.GetString18()).Contains(StringTable.aNo()) : running;
                    Report.AppendLine(StringTable.anD() + entry.Key + StringTable.ang() + running + StringTable.anH() + error
                        + StringTable.amO() + (ok ? StringTable.GetString330() : StringTable.aLr()));
                }

                double first, second, third, fourth;
                bool hasFirst = GlobalDegiskenler.TryGet(StringTable.aNY(), out first);
                bool hasSecond = GlobalDegiskenler.TryGet(StringTable.aNy(), out second);
                bool hasThird = GlobalDegiskenler.TryGet(StringTable.aNZ(), out third);
                GlobalDegiskenler.TryGet(StringTable.aNz(), out fourth);

                // The bar count is -1 when there is no context or the first chart has no series.
                // For example, with 500 bars, globals of 10027 and 500 give the success verdict.
                int barCount = Contexts.Count > 0 && Contexts[0].Value.Series != null ? Contexts[0].Value.Series.Bars.Count : -1;
                // A missing first, second or third global is printed as -1, and the fourth is
                // printed as TryGet left it.
                Report.AppendLine(string.Format(Culture, StringTable.anh(),
                    hasFirst ? first : -1d,
                    hasSecond ? second : -1d,
                    barCount,
                    hasThird ? third : -1d,
                    fourth,
                    hasFirst && first == 10027d && hasSecond && second == barCount ? StringTable.GetString330() : StringTable.aLr()));

                foreach (KeyValuePair<string, ChartPanel> entry in Contexts)
                    ChartHost.StopExpert(entry.Value, 1);

                // Errors from deleting the folder are ignored.
                try
                {
                    Directory.Delete(Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.IP()), true);
                }
                catch
                {
                }

                foreach (string key in new string[] { StringTable.aNY(), StringTable.aNy(), StringTable.aNZ(), StringTable.aNz() })
                    GlobalDegiskenler.Remove(key);
                return ChartHost;
            }

            /// <summary>
            /// Calls two operations on the shared engine from GetOrCreateMotor. Each call has its
            /// own try block, so the second runs even if the first throws; an exception becomes anI
            /// plus its description.
            /// </summary>
            public Form TestKumRetries()
            {
                string result;
                try
                {
                    result = SandboxHost.GetOrCreateMotor().GeriDene(new KumDeneme());
                }
                catch (Exception ex)
                {
                    result = StringTable.anI() + SandboxHost.DescribeException(ex);
                }
                Report.AppendLine(StringTable.ani() + result);

                try
                {
                    result = SandboxHost.GetOrCreateMotor().CozDene(StringTable.anJ());
                }
                catch (Exception ex)
                {
                    result = StringTable.anI() + SandboxHost.DescribeException(ex);
                }
                Report.AppendLine(StringTable.anj() + result);
                return null;
            }

            /// <summary>
            /// Compiles every expert file that matches ContainsMarker. A file passes only when a
            /// type is found and no message matches ContainsFourthMarker. A failure prints the file
            /// name, a no-type note when needed, and up to two matching messages. With no matching
            /// files the totals are 0 and 0, which gives the success verdict.
            /// </summary>
            public Form ValidateProfiles()
            {
                int passed = 0;
                int failed = 0;
                foreach (string file in ExpertCompiler.ListExpertFiles().Where(ContainsMarker))
                {
                    List<string> messages = new List<string>();
                    Type type = ExpertCompiler.FindExpertType(file, messages, true);
                    bool hasErrors = messages.Any(ContainsFourthMarker);
                    if (type != null && !hasErrors)
                    {
                        passed++;
                    }
                    else
                    {
                        failed++;
                        Report.AppendLine(StringTable.anK() + file + StringTable.ds()
                            + (type == null ? StringTable.ank() : StringTable.GetString18())
                            + string.Join(StringTable.jZ(), messages.Where(ContainsFifthOrFirstMarker).Take(2).ToArray()));
                    }
                }
                Report.AppendLine(StringTable.anL() + passed + StringTable.anl() + failed + (failed == 0 ? StringTable.amh() : StringTable.amH()));
                return null;
            }

            /// <summary>
            /// Writes the script file that RemoveIndicator later checks and deletes, then replaces
            /// every indicator on the current chart with a single entry for file anN. The new entry
            /// goes straight into the settings list rather than through chart.AddIndicator. Layout
            /// and settings are saved before the cache is cleared and the chart redrawn.
            /// </summary>
            public Form AddIndicator()
            {
                string path = Path.Combine(ResultCache.GetCacheDirectory(), StringTable.IP(), StringTable.anM());
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, StringTable.anm());

                ChartPanel chart = ContextProvider();
                // The loop runs over a snapshot, so changes RemoveIndicator makes to the list
                // cannot disturb the enumeration.
                foreach (GostergeAyar indicator in chart.Settings.Gostergeler.ToList())
                    chart.RemoveIndicator(indicator);

                GostergeAyar added = new GostergeAyar { Tur = StringTable.iS(), Dosya = StringTable.anN() };
                chart.Settings.Gostergeler.Add(added);
                ChartHost.SaveChartLayout();
                ChartHost.settings.Save();
                File.WriteAllText(Path.Combine(Folder, StringTable.ann()), StringTable.anO());
                chart.ClearIndicatorCache();
                chart.Update();
                Report.AppendLine(StringTable.ano());
                return null;
            }

            /// <summary>
            /// Finds the indicator that UsesSecondFile matches and forces a synchronous repaint
            /// before reading its cached result. Success needs all four: the indicator found, key
            /// anN active, a cached result, and an error in that result. The indicator is then
            /// removed, layout and settings saved, and the file AddIndicator wrote is deleted.
            /// </summary>
            public Form RemoveIndicator()
            {
                ChartPanel chart = ContextProvider();
                GostergeAyar indicator = chart.Settings.Gostergeler.FirstOrDefault(UsesSecondFile);
                chart.Invalidate();
                chart.Update();

                OzelSonuc result = indicator != null ? ResultCache.GetCachedResult(indicator) : null;
                Report.AppendLine(StringTable.anP() + (indicator == null ? StringTable.alA() : StringTable.yp())
                    + StringTable.anp() + ResultCache.IsKeyActive(StringTable.anN())
                    + StringTable.anQ() + (result != null ? result.Hata : StringTable.GetString239()) + StringTable.GetString171()
                    + (indicator != null && ResultCache.IsKeyActive(StringTable.anN()) && result != null && result.Hata != null ? StringTable.amh() : StringTable.amH()));

                if (indicator != null)
                    chart.RemoveIndicator(indicator);
                ChartHost.SaveChartLayout();
                ChartHost.settings.Save();
                try
                {
                    File.Delete(Path.Combine(ResultCache.GetCacheDirectory(), StringTable.IP(), StringTable.anM()));
                }
                catch
                {
                }
                return ChartHost;
            }

            /// <summary>
            /// Clears the two globals that CheckGlobalValues reads and approves expert aMr by the
            /// SHA-256 of its current text, so a later edit to the file changes the hash. It then
            /// runs that expert on the current chart.
            /// </summary>
            public Form ApproveExpert()
            {
                GlobalDegiskenler.Remove(StringTable.anq());
                GlobalDegiskenler.Remove(StringTable.anR());
                ChartHost.settings.OnayliEalar.Add(MainForm.ComputeSha256(File.ReadAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.aMr()))));
                ChartHost.RunExpert(ContextProvider(), StringTable.aMr());
                Report.AppendLine(StringTable.anr() + ChartHost.Caption);
                return null;
            }

            /// <summary>
            /// Compares the two globals with the last value of the first output series from
            /// indicator nq with argument 14 on the current bars. Success requires the count to be
            /// exactly 3 and the value to be within 1e-6 of that last point. A missing count prints
            /// -1 and a missing value prints NaN. Both globals are then removed.
            /// </summary>
            public Form CheckGlobalValues()
            {
                double value, count;
                bool hasValue = GlobalDegiskenler.TryGet(StringTable.anq(), out value);
                bool hasCount = GlobalDegiskenler.TryGet(StringTable.anR(), out count);
                // The series needs at least one point, because the last index is Length - 1.
                double[] series = IndicatorCatalog.Calculate(ContextProvider().Series.Bars, IndicatorFactory(StringTable.nq(), 14, null))[0];
                double last = series[series.Length - 1];
                Report.AppendLine(string.Format(Culture, StringTable.anS(),
                    hasCount ? count : -1d,
                    hasValue ? value : double.NaN,
                    last,
                    hasValue && hasCount && count == 3d && Math.Abs(value - last) < 1e-06 ? StringTable.GetString330() : StringTable.aLr()));
                GlobalDegiskenler.Remove(StringTable.anq());
                GlobalDegiskenler.Remove(StringTable.anR());
                return null;
            }

            /// <summary>
            /// Replaces all indicators on the current chart with one entry per file name, each
            /// added through chart.AddIndicator with a fixed type and price. An empty array leaves
            /// the chart with no indicators. Invalidate followed by Update repaints at once.
            /// </summary>
            public void SetIndicatorFiles(string[] files)
            {
                ChartPanel chart = ContextProvider();
                foreach (GostergeAyar indicator in chart.Settings.Gostergeler.ToList())
                    chart.RemoveIndicator(indicator);
                foreach (string file in files)
                    chart.AddIndicator(new GostergeAyar { Tur = StringTable.iS(), Dosya = file, Fiyat = StringTable.@is() });
                chart.Invalidate();
                chart.Update();
            }

            /// <summary>
            /// Saves four named files, then lists the current chart's indicators, each described by
            /// DescribeWithError.
            /// </summary>
            public Form LogIndicatorList()
            {
                SaveFiles(new string[] { StringTable.aMW(), StringTable.amI(), StringTable.amA(), StringTable.amD() });
                ChartPanel chart = ContextProvider();
                Report.AppendLine(StringTable.ans() + string.Join(StringTable.jZ(), chart.Settings.Gostergeler.Select(DescribeWithError).ToArray()));
                return ChartHost;
            }

            /// <summary>
            /// Same pattern as LogIndicatorList, but with five files and DescribeWithErrorAlt.
            /// </summary>
            public Form LogSignalList()
            {
                SaveFiles(new string[] { StringTable.aMY(), StringTable.ame(), StringTable.aMZ(), StringTable.amB(), StringTable.amb() });
                ChartPanel chart = ContextProvider();
                Report.AppendLine(StringTable.anT() + string.Join(StringTable.jZ(), chart.Settings.Gostergeler.Select(DescribeWithErrorAlt).ToArray()));
                return ChartHost;
            }

            /// <summary>
            /// Shows the navigator panel and expands the root, the files node and each of its
            /// children, so the nodes yielded by ChildNodes become visible. It then selects the
            /// first of those nodes with a string tag and scrolls it into view.
            /// </summary>
            public Form SelectTreeNode()
            {
                ChartHost.settings.NavAcik = true;
                ChartHost.ApplyPanelVisibility();
                ChartHost.Outline.NavTree.Nodes[0].Expand();
                ChartHost.Outline.FilesRoot.Expand();
                foreach (TreeNode node in ChartHost.Outline.FilesRoot.Nodes)
                    node.Expand();

                TreeNode target = ChartHost.Outline.FilesRoot.Nodes.Cast<TreeNode>().SelectMany(ChildNodes).FirstOrDefault(HasStringTag);
                if (target != null)
                {
                    ChartHost.Outline.NavTree.SelectedNode = target;
                    target.EnsureVisible();
                }
                Report.AppendLine(StringTable.ant() + ChartHost.Outline.FilesRoot.Nodes.Count + StringTable.anU() + ChartHost.Outline.Describe());
                return ChartHost;
            }

            /// <summary>
            /// Opens a non-modal settings dialog for fileName, 120 and 100 pixels from the host's
            /// top-left corner. The dialog uses the chart's matching indicator, or a new unsaved
            /// entry if none matches. The dialog is also kept in ActiveForm.
            /// </summary>
            public Form OpenFileForm(string fileName, int tabIndex)
            {
                FileMatcher matcher = new FileMatcher();
                matcher.Owner = this;
                matcher.FileName = fileName;

                // FileMatcher needs Owner and FileName set before its Matches method is used as
                // the predicate.
                GostergeAyar indicator = ContextProvider().Settings.Gostergeler.FirstOrDefault(matcher.Matches)
                    ?? new GostergeAyar { Tur = StringTable.iS(), Dosya = fileName };
                KumTanim definition = ResultCache.LoadDefinition(fileName, indicator.Girdiler);
                OzelSonuc meta = definition.Meta;
                bool isShort = definition.Kisa;

                ActiveForm = new SettingsDialog2(indicator, definition, ContextProvider().GetTitle())
                {
                    StartPosition = FormStartPosition.Manual,
                    Location = new Point(ChartHost.Left + 120, ChartHost.Top + 100)
                };
                ActiveForm.Show(ChartHost);

                // The dialog must contain a TabControl. The requested index is capped at the last
                // tab, so tabIndex 5 with four tabs selects index 3.
                TabControl tabs = ActiveForm.Controls.OfType<TabControl>().First();
                tabs.SelectedIndex = Math.Min(tabIndex, tabs.TabCount - 1);
                Report.AppendLine(StringTable.anu() + fileName + StringTable.anV()
                    + string.Join(StringTable.fn(), tabs.TabPages.Cast<TabPage>().Select(TabText).ToArray())
                    + StringTable.anv() + isShort + StringTable.anW() + meta.Cizimler.Count);
                return ActiveForm;
            }

            /// <summary>
            /// Saves three files and opens aMW on tab 1.
            /// </summary>
            public Form OpenTabOne()
            {
                SaveFiles(new string[] { StringTable.aMW(), StringTable.amA(), StringTable.amD() });
                return FormFactory(StringTable.aMW(), 1);
            }

            /// <summary>
            /// Runs BeforeStep and opens amD on tab 2. Unlike OpenTabOne it saves no files; amD is
            /// one of the names OpenTabOne saves.
            /// </summary>
            public Form OpenTabTwo()
            {
                BeforeStep();
                return FormFactory(StringTable.amD(), 2);
            }

            /// <summary>
            /// Runs BeforeStep and opens amA on tab 3. amA is also saved only by OpenTabOne's
            /// SaveFiles call.
            /// </summary>
            public Form OpenTabThree()
            {
                BeforeStep();
                return FormFactory(StringTable.amA(), 3);
            }
        }
    }
}

/*
 * Drives the main form through unattended runs: a scripted self-check pass, a timed command
 * sequence, a timer-stepped scan, cleanup of records, and exports of a log and of positions.
 * RunAutomation runs one long sequence and records each outcome through RunContext.LogEntry as a
 * name, a pass flag and a detail. Its waits are polling loops through ProgressReporter with a
 * deadline, and its finally block writes the log and closes the form. InitializeCommands and
 * StartScanLoop only register steps on helper objects and start Windows Forms timers, whose tick
 * handlers carry the work on. WriteLogFile and ExportPositions each write one file and then close
 * the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using App;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;
using Resources;

namespace Charting
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Each check is one call to S. Later steps depend on state built by earlier ones (selected
        /// pages, the loaded profile, the open trade window), so the order matters. Any exception
        /// ends the sequence early, but the log is still written and the form closed in finally.
        /// </summary>
        void RunAutomation()
        {
            var baglam = new RunContext();
            baglam.Owner = this;
            // The output folder comes from an environment variable and falls back to the temp
            // path. CreateDirectory also succeeds when the folder already exists.
            baglam.OutputFolder = Environment.GetEnvironmentVariable(StringTable.GetString28());
            if (string.IsNullOrEmpty(baglam.OutputFolder)) baglam.OutputFolder = Path.GetTempPath();
            Directory.CreateDirectory(baglam.OutputFolder);
            baglam.Log = new StringBuilder();
            // S takes a check name, whether it passed, and a detail string.
            Action<string, bool, string> S = baglam.LogEntry;
            // Every wait in this method goes through this delegate. The polling loops below call
            // it with 200 between checks of their condition and deadline.
            baglam.ProgressReporter = WaitWithEvents;
            Action<string> ekranGoruntusu = baglam.CaptureScreenshot;
            WindowState = FormWindowState.Normal;
            StartPosition = FormStartPosition.Manual;
            // The negative x places the window at -4200, left of the primary screen's origin, with
            // a fixed 1600x950 size that the splitter arithmetic further down works from.
            Bounds = new Rectangle(-4200, 60, 1600, 950);
            baglam.ProgressReporter(600);
            try
            {
                // The first log line records the language, role and restriction flag, so later
                // results can be read against the session type.
                baglam.Log.AppendLine(StringTable.GetString1025() + Translator.CurrentLanguage + StringTable.GetString1026() + session.GetRole() + StringTable.GetString1027() + session.IsRestricted);
                // Page 10 is tested once here. The restricted path expects it to exist, and the
                // unrestricted path below expects it to be absent.
                bool navOk = BackupWorkspace.HasPage(10);
                // For an unrestricted session only two checks and a screenshot run before the
                // return. The finally block still writes the log and closes the form.
                if (!session.IsRestricted)
                {
                    baglam.ProgressReporter(8000);
                    S(StringTable.GetString1028(), !BackupWorkspace.HasPage(10), string.Join(StringTable.GetString599(), BackupWorkspace.GetPageTexts().ToArray()));
                    S(StringTable.GetString1029(), Profit == 0, StringTable.GetString1030() + Profit);
                    BackupWorkspace.SelectPage(0);
                    ekranGoruntusu(StringTable.GetString1031());
                    return;
                }
                S(StringTable.GetString1032(), navOk, string.Join(StringTable.GetString599(), BackupWorkspace.GetPageTexts().ToArray()));
                BackupWorkspace.SelectPage(10);

                // Polls for up to 25 seconds for ProfileData to arrive after page 10 is selected.
                DateTime bitis = DateTime.Now.AddSeconds(25);
                while (ProfileData == null && DateTime.Now < bitis) baglam.ProgressReporter(200);
                // When no error text was recorded, the detail falls back to a default string.
                S(StringTable.GetString1033(), ProfileData != null, ProfileError ?? StringTable.GetString18());

                if (ProfileData != null)
                {
                    // The nested dictionary's name field must equal session.TenantName. Both
                    // values are written to the detail so a mismatch can be read from the log.
                    var domBilgi = JsonHelper.AsDictionary(JsonHelper.GetValue(ProfileData, StringTable.GetString956()));
                    S(StringTable.GetString1034(), JsonHelper.GetString(domBilgi, StringTable.GetString390()) == session.TenantName, JsonHelper.GetString(domBilgi, StringTable.GetString390()) + StringTable.GetString405() + session.TenantName);
                    // More than one row is required, so a grid holding a single item fails.
                    S(StringTable.GetString1035(), ProfileGrid.Items.Count > 1, ProfileGrid.Items.Count + StringTable.GetString1036());
                    CardControl.CardModel kart = BuildChartModel();
                    // Logs the card model's fields and item keys for reference only. No check
                    // depends on them.
                    baglam.Log.AppendLine(StringTable.GetString1037() + kart.Detail + StringTable.GetString1038() + kart.Subtitle + StringTable.GetString1038() + kart.Footer + StringTable.GetString1039() + kart.Items.Count + StringTable.GetString1038() + string.Join(StringTable.GetString1040(), kart.Items.Select(BuildKeyName).ToArray()));
                    foreach (ListViewItem di in ProfileGrid.Items)
                        baglam.Log.AppendLine(StringTable.GetString1041() + string.Join(StringTable.GetString1038(), di.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(GetSubItemText).ToArray()));
                }

                // tik0 is the load stamp before waiting. The check passes only if ProfileLoadedAt
                // moves within 15 seconds. The detail is the difference divided by 1000.0, so a
                // change of 2500 becomes 2.5 before formatting.
                long tik0 = ProfileLoadedAt;
                bitis = DateTime.Now.AddSeconds(15);
                while (ProfileLoadedAt == tik0 && DateTime.Now < bitis) baglam.ProgressReporter(200);
                S(StringTable.GetString1042(), ProfileLoadedAt > tik0, ((ProfileLoadedAt - tik0) / 1000.0).ToString(StringTable.GetString1043(), CultureInfo.InvariantCulture) + StringTable.GetString1044());

                ekranGoruntusu(StringTable.GetString1045());
                // Leaves 330 pixels plus the splitter width below the splitter, with a floor of
                // 100. For example, Height 900 and SplitterWidth 4 give 566, while Height 400
                // would give 66 and is raised to 100.
                MainSplit.SplitterDistance = Math.Max(100, MainSplit.Height - 330 - MainSplit.SplitterWidth);
                baglam.ProgressReporter(500);
                ekranGoruntusu(StringTable.GetString1046());

                // This probe runs only when its environment variable is set. kod stays 200 if the
                // Get succeeds, and the check passes only when the call fails with status 404.
                string yol = Environment.GetEnvironmentVariable(StringTable.GetString1047());
                if (!string.IsNullOrEmpty(yol))
                {
                    int kod = 200; string detay = StringTable.GetString18();
                    try { session.apiClient.Get(yol); }
                    catch (ApiException apiEx) { kod = apiEx.StatusCode; detay = apiEx.Message; }
                    S(StringTable.GetString1048(), kod == 404, kod + StringTable.GetString323() + detay);
                    // The second probe passes only when the client throws ArgumentException. An
                    // ApiException records its status instead, and a successful call leaves the
                    // initial text, which also fails.
                    string engel = StringTable.GetString1049();
                    try { session.apiClient.Get(StringTable.GetString1050()); }
                    catch (ApiException engelEx) { engel = StringTable.GetString1051() + engelEx.StatusCode; }
                    catch (ArgumentException) { engel = StringTable.GetString1052(); }
                    S(StringTable.GetString1053(), engel == StringTable.GetString1052(), engel);
                }

                // The content count is read before and after each scenario, so an order that
                // changes it is reported.
                Func<int> icerikSayisi = GetContentLength;
                // Scenarios are separated by ';' and each is name:symbol:quantity. Entries with
                // fewer than three fields are skipped. A quantity that double.Parse rejects throws
                // and ends the whole run through the outer catch.
                string senaryolar = Environment.GetEnvironmentVariable(StringTable.GetString1054()) ?? StringTable.GetString18();
                foreach (string senaryo in senaryolar.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parca = senaryo.Split(':');
                    if (parca.Length < 3) continue;
                    string ad = parca[0];
                    Instrument enstruman = itemCatalog.Find(parca[1]);
                    double miktar = double.Parse(parca[2], CultureInfo.InvariantCulture);
                    // An unknown symbol is logged as a failed check and the scenario is skipped.
                    if (enstruman == null)
                    {
                        S(ad + StringTable.GetString1055(), false, parca[1]);
                        continue;
                    }
                    var acilanlar = new List<string>();
                    // For this one scenario name, posts adet requests with quantity 0.01 before
                    // the order window opens and collects the id from each response. If the
                    // environment value or its fallback fails to parse, TryParse leaves adet at 0
                    // and nothing is posted.
                    if (ad == StringTable.GetString1056())
                    {
                        int adet = 3;
                        int.TryParse(Environment.GetEnvironmentVariable(StringTable.GetString1057()) ?? StringTable.GetString1058(), out adet);
                        for (int i = 0; i < adet; i++)
                        {
                            try
                            {
                                // A failed post is only logged, so acilanlar holds entries only
                                // for requests that returned. An entry can still be null or empty
                                // and is skipped at cleanup.
                                var cevap = JsonHelper.AsDictionary(session.apiClient.Post(StringTable.GetString1059(), new Dictionary<string, object> { { StringTable.GetString386(), enstruman.DefaultName }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString353(), 0.01 } }));
                                acilanlar.Add(JsonHelper.GetString(JsonHelper.AsDictionary(JsonHelper.GetValue(cevap, StringTable.GetString672())), StringTable.GetString661()));
                            }
                            catch (Exception postEx) { baglam.Log.AppendLine(StringTable.GetString1060() + postEx.Message); }
                        }
                        baglam.ProgressReporter(1500);
                    }
                    // Snapshot of the count before the order is placed, compared with sonrakiSayi
                    // after.
                    int oncekiSayi = icerikSayisi();
                    // The static KeepOpen flag is set before the window opens and is not reset
                    // here. The window is closed explicitly after its screenshot.
                    TradeForm.KeepOpen = true;
                    TradeForm islem = OpenOrderWindow(enstruman, StringTable.GetString709());
                    baglam.ProgressReporter(1500);
                    islem.Prefill(StringTable.GetString709(), miktar, -1, -1, -1);
                    islem.PlaceOrder(1);
                    bitis = DateTime.Now.AddSeconds(20);
                    // Waits up to 20 seconds while the form is busy or its status text lacks the
                    // marker. The comparison is <= here, unlike the other loops.
                    while ((islem.IsBusy || !islem.StatusText.Contains(StringTable.GetString833())) && DateTime.Now <= bitis)
                        baglam.ProgressReporter(200);
                    baglam.ProgressReporter(800);
                    int sonrakiSayi = icerikSayisi();
                    // Passes only when the status text has the marker and lacks the translated
                    // text. The raw status text is the detail.
                    S(StringTable.GetString1061() + ad + StringTable.GetString333() + enstruman.Name + StringTable.GetString323() + parca[2] + StringTable.GetString1062(),
                      islem.StatusText.Contains(StringTable.GetString833()) && !islem.StatusText.Contains(Translations.Translate(StringTable.GetString646())),
                      islem.StatusText);
                    // Also requires a non-negative starting count, so a -1 from GetContentLength
                    // fails. For example, 4 before and 4 after passes, while 4 before and 5 after
                    // fails.
                    S(ad + StringTable.GetString1063(), oncekiSayi >= 0 && sonrakiSayi == oncekiSayi, oncekiSayi + StringTable.GetString1064() + sonrakiSayi);
                    // The screenshot file name contains the lower-cased scenario name, so
                    // scenarios with different names do not overwrite each other.
                    Program.SaveFormScreenshot(islem, Path.Combine(baglam.OutputFolder, StringTable.GetString1065() + ad.ToLowerInvariant() + StringTable.GetString164()));
                    islem.Close();
                    islem.Dispose();
                    // Ids collected by the pre-posting step are closed only after the order window
                    // is disposed. Each failure is logged and the loop continues.
                    foreach (string id in acilanlar)
                    {
                        if (string.IsNullOrEmpty(id)) continue;
                        try { session.apiClient.Post(StringTable.GetString1066(), new Dictionary<string, object> { { StringTable.GetString667(), id } }); }
                        catch (Exception kapatEx) { baglam.Log.AppendLine(StringTable.GetString1067() + id + StringTable.GetString401() + kapatEx.Message); }
                    }
                    // This runs only when something was pre-posted, and it expects the count to
                    // return to 0. The count is read a second time for the detail, so the logged
                    // value can differ from the one tested.
                    if (acilanlar.Count > 0)
                    {
                        baglam.ProgressReporter(1500);
                        S(ad + StringTable.GetString1068(), icerikSayisi() == 0, icerikSayisi().ToString());
                    }
                }

                // This section runs only when a target symbol is set in the environment.
                string hedefSembol = Environment.GetEnvironmentVariable(StringTable.GetString1069());
                if (!string.IsNullOrEmpty(hedefSembol))
                {
                    // filtre.Filter starts as the default string and takes the exception message
                    // when the request fails. That message is then used to prefer matching
                    // expert-log rows and for filtre.Matches.
                    var filtre = new ListItemFilter();
                    filtre.Capturer = baglam;
                    int yetkiKod = 200;
                    string yetkiHata = StringTable.GetString18();
                    filtre.Filter = StringTable.GetString18();
                    try
                    {
                        // The check below passes only if this request throws an ApiException with
                        // status 403 and the expected error field. A successful request leaves
                        // yetkiKod at 200 and fails the check.
                        RestClient.SendRequest(session.apiClient, StringTable.GetString1059(), StringTable.GetString1070(), new Dictionary<string, object> { { StringTable.GetString386(), hedefSembol }, { StringTable.GetString654(), StringTable.GetString651() }, { StringTable.GetString353(), 0.01 } }, StringTable.GetString1071());
                    }
                    catch (ApiException yetkiEx)
                    {
                        yetkiKod = yetkiEx.StatusCode;
                        yetkiHata = JsonHelper.GetString(yetkiEx.Payload, StringTable.GetString1072());
                        filtre.Filter = yetkiEx.Message;
                    }
                    S(StringTable.GetString1073(), yetkiKod == 403 && yetkiHata == StringTable.GetString1074(), yetkiKod + StringTable.GetString323() + yetkiHata + StringTable.GetString323() + filtre.Filter);

                    // Creates the folder and writes this file before the expert starts. It is
                    // deleted at the end of the branch below, with errors ignored.
                    string onayDosyasi = Path.Combine(ExpertCompiler.ExpertsFolder(), StringTable.GetString862(), StringTable.GetString1075());
                    Directory.CreateDirectory(Path.GetDirectoryName(onayDosyasi));
                    File.WriteAllText(onayDosyasi, StringTable.GetString1076());
                    Instrument hedef = itemCatalog.Find(hedefSembol);
                    ChartPanel grafik = chartHost2.ActiveDocument;
                    if (hedef != null && grafik != null)
                    {
                        ApplyStoredItem(grafik, hedef);
                        baglam.ProgressReporter(1500);
                        SetAlgoEnabled(true);
                        OpenExpertFile(StringTable.GetString1077());
                        string bulunan = null;
                        bitis = DateTime.Now.AddSeconds(40);
                        // Polls up to 40 seconds, every 300, reading the third column or the row
                        // text. Each matching row sets bulunan, so a later match in the same pass
                        // replaces an earlier one unless a row also contains filtre.Filter, which
                        // stops the scan. A non-null bulunan ends the outer loop.
                        while (bulunan == null && DateTime.Now < bitis)
                        {
                            baglam.ProgressReporter(300);
                            foreach (ListViewItem r in ExpertsLogGrid.Items)
                            {
                                string metin = r.SubItems.Count > 2 ? r.SubItems[2].Text : r.Text;
                                if (metin.Contains(StringTable.GetString1078()) || (metin.Contains(Translations.Translate(StringTable.GetString942())) && metin.Contains(StringTable.GetString1079())))
                                {
                                    bulunan = metin;
                                    if (metin.Contains(filtre.Filter)) break;
                                }
                            }
                        }
                        // The detail is built from the last six log rows. With 10 rows, Skip(4)
                        // keeps rows 5 to 10. With fewer than 6 rows, Math.Max keeps all of them.
                        string botIslem = string.Join(StringTable.GetString1080(), ExpertsLogGrid.Items.Cast<ListViewItem>().Skip(Math.Max(0, ExpertsLogGrid.Items.Count - 6)).Select(GetItemSecondaryText).ToArray());
                        // Both predicates must match some row for the check to pass. They can be
                        // satisfied by different rows.
                        bool filtreVar = ExpertsLogGrid.Items.Cast<ListViewItem>().Any(filtre.Matches);
                        bool ikinciVar = ExpertsLogGrid.Items.Cast<ListViewItem>().Any(MatchesSecondaryFilter);
                        S(StringTable.GetString1081(), filtreVar && ikinciVar, botIslem);
                        int bekleyen = 0;
                        try
                        {
                            var durum = session.GetStatusWithRetry();
                            // If the status request throws, bekleyen stays 0 and the check below passes.
                            bekleyen = JsonHelper.AsArray(JsonHelper.GetValue(durum, StringTable.GetString582())).Length;
                        }
                        catch { }
                        // Expects the array in the status response to be empty.
                        S(StringTable.GetString1082(), bekleyen == 0, bekleyen.ToString());
                        BackupWorkspace.SelectPage(8);
                        ekranGoruntusu(StringTable.GetString1083());
                        // Stops the expert and then disables algo trading, the reverse of the
                        // start order above.
                        StopExpert(grafik, 1);
                        SetAlgoEnabled(false);
                        try { File.Delete(onayDosyasi); }
                        catch { }
                    }
                    else
                    {
                        S(StringTable.GetString1084(), false, hedefSembol);
                    }
                }

                // The leak scan searches every file that matches the pattern under TAyar.Klasor
                // and its subfolders. It looks for the last 20 characters of the session token,
                // but only when the token is longer than 20. It looks for the password from the
                // environment only when that value is longer than 3 characters.
                string anahtar = session.apiClient.SessionToken ?? StringTable.GetString18();
                string parola = Environment.GetEnvironmentVariable(StringTable.GetString1085()) ?? StringTable.GetString18();
                var sizintilar = new List<string>();
                foreach (string dosya in Directory.GetFiles(TAyar.Klasor, StringTable.GetString1086(), SearchOption.AllDirectories))
                {
                    try
                    {
                        // Files over 20 MiB (20 * 1024 * 1024 bytes) are skipped. Read errors for
                        // a single file are swallowed so the scan goes on.
                        if (new FileInfo(dosya).Length > 20 * 1024 * 1024) continue;
                        string icerik = File.ReadAllText(dosya);
                        if (anahtar.Length > 20 && icerik.Contains(anahtar.Substring(anahtar.Length - 20)))
                            sizintilar.Add(StringTable.GetString1087() + dosya);
                        if (parola.Length > 3 && icerik.Contains(parola))
                            sizintilar.Add(StringTable.GetString1088() + dosya);
                    }
                    catch { }
                }
                S(StringTable.GetString1089(), sizintilar.Count == 0, string.Join(StringTable.GetString1090(), sizintilar.ToArray()));
                BackupWorkspace.SelectPage(10);
                ekranGoruntusu(StringTable.GetString1091());
            }
            catch (Exception ex)
            {
                // Any exception escaping the sequence is recorded as a failed check with the full
                // exception text.
                S(StringTable.GetString1092(), false, ex.ToString());
            }
            finally
            {
                // The log is written as UTF-8 without a byte-order mark. IsClosing is set before
                // Close so code reacting to the close can tell it was started here.
                File.WriteAllText(Path.Combine(baglam.OutputFolder, StringTable.GetString1093()), baglam.Log.ToString(), new UTF8Encoding(false));
                IsClosing = true;
                Close();
            }
        }

        /// <summary>
        /// Builds an ordered list of named actions on a ChartOverlayBuilder. A 9000 ms timer then
        /// steps through the list through OnTimerTick, starting from Offset -1.
        /// </summary>
        void InitializeCommands()
        {
            var kurucu = new ChartOverlayBuilder();
            kurucu.Owner = this;
            // The report prefix is the first test argument with one substring removed.
            kurucu.ReportPrefix = Program.TestArgA.Replace(StringTable.GetString164(), StringTable.GetString18());
            kurucu.Entries = new List<KeyValuePair<string, Action>>();
            Action<string, Action> ekle = kurucu.AddEntry;
            ekle(StringTable.GetString18(), ResetViews);
            ekle(StringTable.GetString1094(), ShowViewOne);
            ekle(StringTable.GetString1095(), ShowViewTwo);
            ekle(StringTable.GetString1096(), ShowViewThree);
            string[] adimlar =
            {
                StringTable.GetString1097(), StringTable.GetString1098(), StringTable.GetString1099(), StringTable.GetString1100(), StringTable.GetString1101(),
                StringTable.GetString1102(), StringTable.GetString1103(), StringTable.GetString1104(), StringTable.GetString1105(), StringTable.GetString1106()
            };
            // Registers ten steps, each bound to a ButtonHandler that carries its index 0 to 9 as
            // ProgressValue.
            for (int i = 0; i < adimlar.Length; i++)
            {
                var dugme = new ButtonHandler();
                dugme.Runner = kurucu;
                dugme.ProgressValue = i;
                ekle(adimlar[i], dugme.UpdateProgress);
            }
            ekle(StringTable.GetString1107(), ShowStartPage);
            ekle(StringTable.GetString1108(), ShowSettingsPage);
            ekle(StringTable.GetString1109(), ShowDataWindow);
            ekle(StringTable.GetString1110(), HideDataWindow);
            ekle(StringTable.GetString1111(), ShowOptionsPage);
            // ChartWindow, the two lists and Annotator are assigned before the timer starts, so
            // they are in place by its first tick.
            kurucu.ChartWindow = null;
            kurucu.Indicators = new List<GostergeAyar>();
            kurucu.Objects = new List<NesneAyar>();
            kurucu.Annotator = kurucu.ApplySetting;
            ekle(StringTable.GetString1112(), kurucu.BuildBaseIndicators);
            ekle(StringTable.GetString1113(), kurucu.ClearIndicators);
            ekle(StringTable.GetString347(), kurucu.DrawAnnotations);
            ekle(StringTable.GetString1114(), kurucu.ShowWindow);
            ekle(StringTable.GetString1115(), kurucu.ShowPreviewForm);
            ekle(StringTable.GetString1116(), kurucu.ShowObjectEditor);
            ekle(StringTable.GetString1117(), kurucu.ApplyChanges);
            ekle(StringTable.GetString1118(), ShowReportPage);
            ekle(StringTable.GetString1119(), ShowToolboxPage);
            ekle(StringTable.GetString1120(), ShowHomePage);
            ekle(StringTable.GetString252(), kurucu.ShowOverlayForm);
            ekle(StringTable.GetString1121(), kurucu.CloseActiveForm);
            kurucu.Offset = -1;
            kurucu.StepTimer = new Timer { Interval = 9000 };
            kurucu.StepTimer.Tick += kurucu.OnTimerTick;
            kurucu.StepTimer.Start();
        }

        /// <summary>
        /// Sets up a ScanContext that keeps pass and fail counts and a log. Each registered check
        /// has a name, an integer limit and a Func&lt;bool&gt; step. A 500 ms timer runs them
        /// through OnCheckTick, with CheckIndex starting at 0, the first registered check.
        /// </summary>
        void StartScanLoop()
        {
            var tarama = new ScanContext();
            tarama.Owner = this;
            tarama.ReportName = Program.RemoteModeArgument;
            // Results go to a subfolder next to the report file named on the command line,
            // resolved through its full path.
            tarama.OutputFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(tarama.ReportName)), StringTable.GetString1122());
            tarama.Log = new StringBuilder();
            tarama.PassCount = 0;
            tarama.FailCount = 0;
            tarama.Logger = tarama.AppendLogLine;
            // Picks the first sorted instrument passing IsPositiveOfKind, else the first passing
            // IsActivePositive. The result is null if neither matches.
            tarama.Instrument = itemCatalog.SortedInstruments.FirstOrDefault(IsPositiveOfKind) ?? itemCatalog.SortedInstruments.FirstOrDefault(IsActivePositive);
            tarama.ActiveWindow = null;
            tarama.SelectedRow = null;
            tarama.PendingRow = null;
            tarama.SeenKeys = null;
            tarama.GetPrimaryRows = GetFilteredRows;
            tarama.GetSecondaryRows = GetSecondaryRows;
            tarama.StatusReporter = tarama.SaveScreenshot;
            tarama.Confirm = tarama.CompleteCheck;
            tarama.Checks = new List<DeferredAction>();
            Action<string, int, Func<bool>> kontrol = tarama.AddCheck;
            kontrol(StringTable.GetString505(), 20, tarama.LoadSeenKeys);
            kontrol(StringTable.GetString1123(), 5, tarama.StartPriceCheck);
            kontrol(StringTable.GetString1124(), 1, tarama.AcceptWindow);
            kontrol(StringTable.GetString1125(), 20, tarama.CheckStepOne);
            kontrol(StringTable.GetString1126(), 20, tarama.FindFirstMatchingRow);
            kontrol(StringTable.GetString1127(), 3, tarama.CaptureChartView);
            kontrol(StringTable.GetString1128(), 5, tarama.SetTargetBand);
            kontrol(StringTable.GetString1129(), 1, tarama.ResetWindowState);
            kontrol(StringTable.GetString1130(), 20, tarama.CheckNextStep);
            kontrol(StringTable.GetString1131(), 20, tarama.SelectAboveLimitRow);
            kontrol(StringTable.GetString1132(), 5, tarama.SetLimitAndAdvance);
            kontrol(StringTable.GetString1133(), 20, tarama.CheckStepTwo);
            kontrol(StringTable.GetString1134(), 20, tarama.SelectNextRow);
            kontrol(StringTable.GetString1135(), 5, tarama.RefocusWindow);
            kontrol(StringTable.GetString1136(), 20, tarama.CheckStepThree);
            kontrol(StringTable.GetString1137(), 20, tarama.VerifyNoDuplicates);
            kontrol(StringTable.GetString1138(), 5, tarama.OpenCorrectionWindow);
            kontrol(StringTable.GetString1139(), 20, tarama.CheckStepFour);
            kontrol(StringTable.GetString1140(), 20, tarama.SelectPendingRow);
            kontrol(StringTable.GetString1141(), 5, tarama.OpenPendingWindow);
            kontrol(StringTable.GetString1142(), 20, tarama.CheckStepFive);
            kontrol(StringTable.GetString1143(), 20, tarama.SelectNextPendingRow);
            kontrol(StringTable.GetString1144(), 5, tarama.OpenPriceWindow);
            kontrol(StringTable.GetString1145(), 20, tarama.CheckStepSix);
            kontrol(StringTable.GetString1146(), 20, tarama.VerifyNoRemaining);
            kontrol(StringTable.GetString1147(), 3, tarama.CaptureResultsView);
            // The folder is created only after every check is registered, and before the timer can
            // tick.
            Directory.CreateDirectory(tarama.OutputFolder);
            tarama.CheckIndex = 0;
            tarama.CheckStart = DateTime.Now;
            tarama.CheckTimer = new Timer { Interval = 500 };
            tarama.CheckTimer.Tick += tarama.OnCheckTick;
            tarama.CheckTimer.Start();
        }

        /// <summary>
        /// Closes each row of the first StateMap collection that IsUnseenRow selects, and deletes
        /// each entry of the second collection that IsNotSeen selects, looked up by id with the id
        /// URL-escaped. Every request error is ignored. It returns without doing anything if
        /// StateMap or the set is null.
        /// </summary>
        void RemoveStaleEntries(HashSet<string> gorulenler)
        {
            var filtre = new RecordFilter();
            filtre.SeenKeys = gorulenler;
            if (StateMap == null || filtre.SeenKeys == null) return;
            foreach (Dictionary<string, object> kayit in JsonHelper.AsArray(JsonHelper.GetValue(StateMap, StringTable.GetString582())).Select(JsonHelper.AsDictionary).Where(filtre.IsUnseenRow))
            {
                string id = JsonHelper.GetString(kayit, StringTable.GetString661());
                try { session.apiClient.Post(StringTable.GetString1066(), new Dictionary<string, object> { { StringTable.GetString667(), id } }); }
                catch { }
            }
            foreach (Dictionary<string, object> kayit in JsonHelper.AsArray(JsonHelper.GetValue(StateMap, StringTable.GetString583())).Select(JsonHelper.AsDictionary).Where(filtre.IsNotSeen))
            {
                string id = JsonHelper.GetString(kayit, StringTable.GetString661());
                try { session.apiClient.Delete(StringTable.GetString671() + Uri.EscapeDataString(id)); }
                catch { }
            }
            // Queues background work once, after both loops have run.
            QueueBackgroundWork();
        }

        /// <summary>
        /// Puts a header with the current time and the pass and fail counts at the start of the
        /// text. It then appends the first and third columns of each journal row whose second
        /// column equals the translated text. Write errors are ignored and the form closes either
        /// way.
        /// </summary>
        void WriteLogFile(string yol, StringBuilder metin, int basarili, int basarisiz)
        {
            metin.Insert(0, StringTable.GetString1148() + DateTime.Now.ToString(StringTable.GetString1149()) + StringTable.GetString325() + basarili + StringTable.GetString1150() + basarisiz + StringTable.GetString1151());
            metin.AppendLine(StringTable.GetString1152());
            foreach (ListViewItem satir in JournalGrid.Items)
            {
                if (satir.SubItems[1].Text == Translations.Translate(StringTable.GetString643()))
                    metin.AppendLine(satir.SubItems[0].Text + StringTable.GetString591() + satir.SubItems[2].Text);
            }
            try { File.WriteAllText(yol, metin.ToString(), Encoding.UTF8); }
            catch { }
            Close();
        }

        /// <summary>
        /// Writes one line per row in DockLeft whose Tag is a dictionary without the flag set. Each
        /// line joins the row's own fields and columns 8 and 11 with the current price and profit
        /// of the position that has the same id.
        /// </summary>
        void ExportPositions()
        {
            string yol = Program.TestArgB;
            var sb = new StringBuilder();
            CultureInfo kultur = CultureInfo.InvariantCulture;
            try
            {
                HesapAnlik anlik = Selection.BuildAccountSnapshot(StateMap, EvaluateCurrent, EvaluateDefault);
                // ToDictionary throws on duplicate ids. The catch below then adds the message, and
                // the file is still written with whatever lines came before.
                Dictionary<string, ZalvaRa.Ea.Position> pozisyonlar = anlik.Pozisyonlar.ToDictionary(GetPositionId, PassThroughPosition);
                foreach (ListViewItem satir in DockLeft.Items)
                {
                    var kayit = satir.Tag as Dictionary<string, object>;
                    if (kayit == null || JsonHelper.GetBool(kayit, StringTable.GetString584())) continue;
                    string id = JsonHelper.GetString(kayit, StringTable.GetString661());
                    ZalvaRa.Ea.Position pozisyon;
                    pozisyonlar.TryGetValue(id, out pozisyon);
                    // A missing or null trigger field gives placeholder text instead of a number.
                    string tetik = !JsonHelper.HasKey(kayit, StringTable.GetString1153()) || kayit[StringTable.GetString1153()] == null
                        ? StringTable.GetString1154()
                        : JsonHelper.GetDouble(kayit, StringTable.GetString1153()).ToString(StringTable.GetString1155(), kultur);
                    // Columns 8 and 11 require at least 12 subitems. A shorter row throws and ends
                    // the loop through the catch. A position not found by id gives placeholders
                    // for price and profit.
                    sb.AppendLine(string.Join(StringTable.GetString609(), new[]
                    {
                        StringTable.GetString1156(),
                        JsonHelper.GetString(kayit, StringTable.GetString386()),
                        id,
                        tetik,
                        JsonHelper.GetDouble(kayit, StringTable.GetString687()).ToString(StringTable.GetString1155(), kultur),
                        satir.SubItems[8].Text,
                        satir.SubItems[11].Text,
                        pozisyon != null ? pozisyon.PriceCurrent.ToString(StringTable.GetString1155(), kultur) : StringTable.GetString239(),
                        pozisyon != null ? pozisyon.Profit.ToString(StringTable.GetString1155(), kultur) : StringTable.GetString239()
                    }));
                }
                // The screenshot goes next to the output file, with only the extension changed.
                Program.SaveFormScreenshot(this, Path.ChangeExtension(yol, StringTable.GetString164()));
            }
            catch (Exception ex)
            {
                sb.AppendLine(StringTable.GetString1157() + ex.Message);
            }
            try { File.WriteAllText(yol, StringTable.GetString1158() + sb.ToString()); }
            catch { }
            Close();
        }

        /// <summary>
        /// Weights the channels 0.299, 0.587 and 0.114 and divides by 255, giving 1.0 for white, 0
        /// for black and 0.299 for pure red.
        /// </summary>
        static double GetLuminance(Color renk)
        {
            return (renk.R * 0.299 + renk.G * 0.587 + renk.B * 0.114) / 255d;
        }

        /// <summary>
        /// True when the spread between the largest and smallest channel exceeds 60. For example,
        /// (200,150,150) has a spread of 50 and returns false, while (200,100,100) has 100 and
        /// returns true.
        /// </summary>
        static bool HasStrongChroma(Color renk)
        {
            return Math.Max(renk.R, Math.Max(renk.G, renk.B)) - Math.Min(renk.R, Math.Min(renk.G, renk.B)) > 60;
        }
    }
}

/*
 * Exercises the sandbox scripting engine end to end. Expert and indicator sources are written as
 * files into the settings folder, compiled by ExpertCompiler and loaded into the KumMotor that
 * SandboxHost hands out. They are then driven with synthetic candles from Mumlar, and the results
 * come back through GlobalDegiskenler, OzelSonuc or host callbacks. Other tests cover the inputs
 * and style dialog, the compiler's refusals, series arrays, chart-object JSON and the persisted
 * global variables. All tests share the settings folder chosen in the static constructor and the
 * global-variable store, so each test uses its own variable names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App;
using Resources;
using Xunit;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

// The settings folder is a process-wide environment variable that several test classes set,
// so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Runs before any test in the class reads the settings folder; the process id in the
        /// folder name keeps separate test processes apart.
        /// </summary>
        static EngineTests()
        {
            // The settings folder (experts, globals, sandbox copies) goes to a fresh temporary
            // folder, through the variable the program itself reads for tests.
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "engine-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        /// <summary>
        /// OnStart stores the newest close and OnTick stores Bars times the Carpan input plus the
        /// previous close, so the stored numbers show both how Close is indexed and whether an
        /// input override took effect.
        /// </summary>
        const string Source = @"
using ZalvaRa.Ea;
public class Sayac : Expert
{
    [Input(""Multiplier"")] public int Carpan = 2;
    public override void OnStart() { GlobalVariableSet(""t.start"", Close(0)); }
    public override void OnTick() { GlobalVariableSet(""t.tick"", Bars * Carpan + Close(1)); }
}";

        /// <summary>
        /// Writes the source as the name plus extension into the experts folder and compiles it by
        /// that file name; a failed compile fails the calling test with the compiler's messages one
        /// per line, so only a successful result is returned.
        /// </summary>
        static string Derle(string ad, string kaynak)
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), ad + "." + StringTable.No()), kaynak);
            var errors = new List<string>();
            string asm = ExpertCompiler.CompileExpertDll(ad + "." + StringTable.No(), errors, false);
            Assert.True(asm != null, string.Join("\n", errors));
            return asm;
        }

        static Candle[] Mumlar(int n)
        {
            // Candle i (1-based) opens at i, spans i-0.5 to i+1 and closes at i+0.5, one minute
            // apart; for n = 3 the closes are 1.5, 2.5 and 3.5, and every high minus low is 1.5.
            return Enumerable.Range(1, n).Select(i => new Candle { Ts = i * 60000L, O = i, H = i + 1, L = i - 0.5, C = i + 0.5 }).ToArray();
        }

        [Fact]
        public void CompiledExpertRunsInTheSandboxOnTheCandlesGiven()
        {
            string asm = Derle("Sayac", Source);

            KumMotor motor = SandboxHost.GetOrCreateMotor();
            // The expected input row is the field name, the label from the Input attribute, the
            // default 2 and the type name.
            KumTanim tanim = motor.EaTanit(asm);
            Assert.Null(tanim.Meta.Hata);
            Assert.True(tanim.Betik);
            Assert.Equal(new[] { "Carpan|Multiplier|2|" + StringTable.yF() }, tanim.Girdiler.Select(g => g.Alan + "|" + g.Ad + "|" + g.Varsayilan + "|" + g.Tur));

            // Overrides Carpan from 2 to 10; a null result means the expert is set up under
            // instance id 1, which the later calls address.
            Assert.Null(motor.EaKur(1, asm, new Dictionary<string, string> { { "Carpan", "10" } }, null));
            var veri = new KumEaVeri { Symbol = new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" }, Hesap = new HesapAnlik(), Candles = Mumlar(3), BarCount = 3 };
            // The test expects event 4 with the candles to run OnStart, storing Close(0) = 3.5, so
            // index 0 is the newest candle; event 1 passes no data yet still sees three candles,
            // giving Bars*Carpan + Close(1) = 3*10 + 2.5 = 32.5.
            Assert.Null(motor.EaOlay(1, 4, 0, veri).Hata);
            Assert.Null(motor.EaOlay(1, 1, 0, null).Hata);
            double v;
            Assert.True(GlobalDegiskenler.TryGet("t.start", out v)); Assert.Equal(3.5, v);
            Assert.True(GlobalDegiskenler.TryGet("t.tick", out v)); Assert.Equal(32.5, v);
            motor.EaBirak(1);
        }

        [Fact]
        public void InputsDialogRefusesTextThatIsNotOfTheInputsType()
        {
            // The Sayac definition supplies the integer Carpan input that the dialog lists in its
            // grid on the second tab.
            KumTanim tanim = SandboxHost.GetOrCreateMotor().EaTanit(Derle("Sayac", Source));
            var ayar = new GostergeAyar();
            using (var dialog = new SettingsDialog2(ayar, tanim, null))
            {
                dialog.Show();
                // Second tab, first grid row, value column: text that is not an integer for the
                // int input.
                dialog.Controls.OfType<System.Windows.Forms.TabControl>().Single().TabPages[1].Controls.OfType<System.Windows.Forms.DataGridView>().Single().Rows[0].Cells[1].Value = "abc";
                bool warned = false;
                // Registered before Close so that the warning raised by OK is seen and dismissed
                // instead of being left waiting on the test thread.
                ToolboxTests.OnDialog<System.Windows.Forms.Label>(message => { warned = true; message.Close(); });
                dialog.DialogResult = System.Windows.Forms.DialogResult.OK;
                dialog.Close();
                Assert.True(warned);
                // A refused value keeps the dialog open and leaves the settings' inputs unwritten,
                // still null.
                Assert.True(dialog.Visible);
                Assert.Null(ayar.Girdiler);
            }
        }

        [Fact]
        public void PlotsWithoutARowInTheStyleTabKeepTheirStoredColourOnOk()
        {
            // Plot 0 is type 1 with a red colour; plot 1 is type 0 with no colours, while the
            // stored colours give plot 1 blue.
            var meta = new OzelSonuc { Cizimler = { new OzelCizim { Indeks = 0, Tur = 1, Renkler = new[] { System.Drawing.Color.Red } }, new OzelCizim { Indeks = 1, Tur = 0, Renkler = new System.Drawing.Color[0] } } };
            var ayar = new GostergeAyar { CizimRenk = new[] { 0, System.Drawing.Color.Blue.ToArgb() } };
            using (var dialog = new SettingsDialog2(ayar, new KumTanim { Meta = meta }, null))
            {
                dialog.Show();
                dialog.DialogResult = System.Windows.Forms.DialogResult.OK;
                dialog.Close();
            }
            // After OK, plot 1 still has the stored blue rather than a value taken from a row it
            // never had.
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), ayar.CizimRenk[1]);
        }

        [Fact]
        public void ExpertRunsLiveOnAChartThroughItsHost()
        {
            // The expert reports through three channels: Comment on init, Print on each tick and a
            // global variable on deinit.
            string asm = Derle("Canli", @"public class Canli : ZalvaRa.Ea.Expert {
                public override int OnInit() { Comment(""init "", Bars); return INIT_SUCCEEDED; }
                public override void OnTick() { Print(""tick "", Bars, "" "", Close(0)); }
                public override void OnDeinit(int reason) { GlobalVariableSet(""canli.deinit"", reason); } }");
            var monitor = new AccountMonitor(new ApiSession(new TSunucu { Url = "http://127.0.0.1:9/api" }), new InstrumentSet());
            var olaylar = new System.Collections.Concurrent.BlockingCollection<string>();
            // Expert output arrives on another thread, so both callbacks feed a blocking queue the
            // test waits on; only titles starting with tick are taken from TradeNotified, and the
            // Comment text comes through PositionNotified.
            monitor.PositionNotified = (e, metin) => olaylar.Add(metin);
            monitor.TradeNotified = (e, baslik, metin) => { if (baslik.StartsWith("tick")) olaylar.Add(baslik); };
            var tanim = new KumTanim { Meta = new OzelSonuc(), Girdiler = new KumGirdi[0] };
            var host = new Experts.ExpertHost(monitor, new Charting.ChartPanel(new GrafikAyar()), new UzmanAyar { Dosya = "Canli." + StringTable.No() }, new Charting.ScriptRecord { Label = asm, Definition = tanim });
            var sembol = new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" };
            string olay;
            host.Start(sembol, Mumlar(2));
            // Start with two candles runs OnInit, whose Comment gives init 2; each wait allows up
            // to 20 seconds.
            Assert.True(olaylar.TryTake(out olay, 20000)); Assert.Equal("init 2", olay);
            host.Tick(sembol, Mumlar(3));
            // With three candles Bars is 3 and Close(0) is the third close, 3.5.
            Assert.True(olaylar.TryTake(out olay, 20000)); Assert.Equal("tick 3 3.5", olay);
            // Stop passes 1 to OnDeinit; the global is read right after Stop returns, with no
            // wait.
            host.Stop(1);
            double v;
            Assert.True(GlobalDegiskenler.TryGet("canli.deinit", out v)); Assert.Equal(1, v);
        }

        [Fact]
        public void CustomIndicatorIsCalculatedInTheSandboxAndFollowsNewCandles()
        {
            Directory.CreateDirectory(ResultCache.GetCacheDirectory());
            // Indicator sources go to the cache directory, not the experts folder; this one plots
            // high - low + i, which for Mumlar is 1.5 + i.
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), "Aralik." + StringTable.No()), @"public class Aralik : ZalvaRa.Ea.Indicator {
                ZalvaRa.Ea.IndicatorBuffer hat;
                public override int OnInit() { ShortName = ""aralik""; SeparateWindow = true; hat = AddPlot(""hl"", ZalvaRa.Ea.DrawType.Line, ""#FF0000""); return 0; }
                public override int OnCalculate(int total, int prev, ZalvaRa.Ea.IndicatorData d) { for (int i = prev; i < total; i++) hat[i] = d.High[i] - d.Low[i] + i; return total; } }");
            var errors = new List<string>();
            string asm = ExpertCompiler.CompileIndicatorDll("Aralik." + StringTable.No(), errors, false);
            Assert.True(asm != null, string.Join("\n", errors));
            KumMotor motor = SandboxHost.GetOrCreateMotor();
            var sembol = new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" };
            // The first call hands over all three candles with 0 and 3, and the plot comes back as
            // 1.5 + i for i = 0..2.
            OzelSonuc r = motor.Hesapla(5, "k", asm, "Aralik", null, "close", sembol, Mumlar(3), 0, 3, true, null);
            Assert.Null(r.Hata);
            // The colour text #FF0000 must come back as opaque red, and SeparateWindow as the
            // sub-window flag.
            Assert.Equal(new object[] { "aralik", true, "hl", System.Drawing.Color.FromArgb(255, 0, 0).ToArgb() }, new object[] { r.KisaAd, r.AltPencere, r.Cizimler[0].Etiket, r.Cizimler[0].Renkler[0].ToArgb() });
            Assert.Equal(new double[] { 1.5, 2.5, 3.5 }, r.Cizimler[0].V[0]);
            // Same id and key, but only candles 3 and 4 with 2 and 4: the result still holds all
            // four values, so the earlier values are kept and only i = 2..3 are filled, the last
            // being 1.5 + 3 = 4.5.
            r = motor.Hesapla(5, "k", asm, "Aralik", null, "close", sembol, Mumlar(4).Skip(2).ToArray(), 2, 4, false, null);
            Assert.Equal(new double[] { 1.5, 2.5, 3.5, 4.5 }, r.Cizimler[0].V[0]);
            motor.Birak(5);
        }

        [Fact]
        public void CompilerReportsErrorsAndRefusesFileAccessUnlessAllowed()
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            string bozuk = "Bozuk." + StringTable.No(), dosyaci = "Dosyaci." + StringTable.No();
            // One source has a syntax error (an initializer with no value); the other compiles but
            // calls System.IO.File.Delete.
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), bozuk), "public class Bozuk : ZalvaRa.Ea.Expert { int x = ; }");
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), dosyaci), "public class Dosyaci : ZalvaRa.Ea.Expert { public override void OnStart() { System.IO.File.Delete(\"x\"); } }");
            var errors = new List<string>();
            Assert.Null(ExpertCompiler.CompileExpertDll(bozuk, errors, false));
            // Error lines begin with the source's name and carry two fixed texts from StringTable.
            Assert.Contains(errors, e => e.StartsWith("Bozuk") && e.Contains(StringTable.GetString1400()) && e.Contains(StringTable.NY()));
            errors.Clear();
            Assert.Null(ExpertCompiler.CompileExpertDll(dosyaci, errors, false));
            // The file-access refusal produces exactly one error.
            Assert.Single(errors);
            // AllowFileAccess is static, so it is restored in finally even when the assertion
            // fails, keeping later compiles in this process under the refusal.
            ExpertCompiler.AllowFileAccess = true;
            try { Assert.NotNull(ExpertCompiler.CompileExpertDll(dosyaci, errors, false)); }
            finally { ExpertCompiler.AllowFileAccess = false; }
        }

        [Fact]
        public void SeriesArraysIndexNewestFirstAndGrowWithTheFill()
        {
            var a = new MqlArray<double>(3);
            // Raw slots 0..2 get 1, 2 and 3 before series order is switched on.
            for (int i = 0; i < 3; i++) a.HamYaz(i, i + 1);
            a.AsSeries = true;
            // As a series, index 0 reads the last raw slot and index 2 the first.
            Assert.Equal(3, a[0]); Assert.Equal(1, a[2]);
            // Growing to 5 appends the fill value 9 at the raw end, so in series order the new
            // slots are the newest and a[0] is 9.
            a.Boyutla(5, 9, false);
            Assert.Equal(new double[] { 1, 2, 3, 9, 9 }, a.Ham());
            Assert.Equal(9, a[0]);
            var kopya = (MqlArray<double>)a.KopyaNesne();
            // Resizing to 2 with the last flag true refills every slot with 0, while the copy
            // taken before keeps its 5 elements.
            a.Boyutla(2, 0, true);
            Assert.Equal(new double[] { 0, 0 }, a.Ham());
            Assert.Equal(5, kopya.Length);
        }

        [Fact]
        public void ChartObjectSettingsSurviveJsonAndTakeTheFiboTemplate()
        {
            var js = new System.Web.Script.Serialization.JavaScriptSerializer();
            // CaprazRenk is a nullable int and SeviyeRenk stays null, so the round trip checks
            // that both a negative ARGB value and a null survive.
            var nesne = new NesneAyar { Tur = "fibo", Ad = "f1", T1 = 60000, P1 = 1.25, FiboUzat = 3, CaprazRenk = -16776961, FiboSeviye = new double[] { 0, 50, 100 } };
            var geri = js.Deserialize<NesneAyar>(js.Serialize(nesne));
            Assert.Equal(new object[] { "f1", 60000L, 1.25, 3, (int?)-16776961, null }, new object[] { geri.Ad, geri.T1, geri.P1, geri.FiboUzat, geri.CaprazRenk, geri.SeviyeRenk });
            // FiboKullan returns the object's own levels when they are set.
            Assert.Equal(new double[] { 0, 50, 100 }, geri.FiboKullan);

            var yeni = new NesneAyar { Tur = "fibo", Ad = "f2" };
            // Without levels of its own, FiboKullan falls back to the shared default
            // NesneAyar.FiboSeviyeleri.
            Assert.Equal(NesneAyar.FiboSeviyeleri, yeni.FiboKullan);
            // The template's FiboUzat, CaprazRenk and levels are taken over, but yeni keeps its
            // own name.
            yeni.ApplyTemplate(geri);
            Assert.Equal(new object[] { "f2", 3, (int?)-16776961 }, new object[] { yeni.Ad, yeni.FiboUzat, yeni.CaprazRenk });
            // Changing the template's level afterwards leaves yeni at 50, so the levels were
            // copied rather than shared.
            geri.FiboSeviye[1] = 61.8;
            Assert.Equal(50, yeni.FiboKullan[1]);
        }

        [Fact]
        public void GlobalVariablesAreSetReadExpiredAndDeleted()
        {
            // Ayarla returns the write time in the unit Zaman reports, so the later read is at
            // least this value.
            long yazildi = GlobalDegiskenler.Ayarla("g.a", 1.5);
            GlobalDegiskenler.Ayarla("g.b", 2);
            Assert.True(GlobalDegiskenler.Gecici("g.temp"));
            double v;
            Assert.True(GlobalDegiskenler.TryGet("g.a", out v)); Assert.Equal(1.5, v);
            Assert.True(GlobalDegiskenler.Zaman("g.a") >= yazildi);
            // KosulluAyarla(name, value, expected) writes only when the current value equals
            // expected: 2 becomes 3, then a second attempt expecting 2 fails because the value is
            // now 3.
            Assert.True(GlobalDegiskenler.KosulluAyarla("g.b", 3, 2));
            Assert.False(GlobalDegiskenler.KosulluAyarla("g.b", 4, 2));
            // Remove reports whether anything was deleted: true once, then false for the name
            // already gone.
            Assert.True(GlobalDegiskenler.Remove("g.a"));
            Assert.False(GlobalDegiskenler.Var("g.a"));
            Assert.False(GlobalDegiskenler.Remove("g.a"));

            // On disk: the temporary one is left out; an entry untouched for four weeks is dropped
            // when a fresh process (here a fresh domain) loads the file.
            string yol = Path.Combine(TAyar.Klasor, "globals.json");
            string json = File.ReadAllText(yol);
            Assert.Contains("g.b", json); Assert.DoesNotContain("g.temp", json);
            // Twenty-nine days back is past the four-week limit.
            long eski = DateTimeOffset.UtcNow.AddDays(-29).ToUnixTimeMilliseconds();
            // Drops the file's last closing brace, appends g.old as one more entry, then closes
            // that entry and the top-level object; this relies on the file being a single object
            // keyed by name.
            File.WriteAllText(yol, json.Substring(0, json.LastIndexOf('}')) + ",\"g.old\":{\"Number\":7,\"ErisimMs\":" + eski + ",\"Gecici\":false}}");
            // A new AppDomain with the same setup loads GlobalDegiskenler's static state from the
            // file afresh, acting as a fresh process.
            var alan = AppDomain.CreateDomain("globals", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                alan.DoCallBack(YeniSurecteOku);
                // 3 is the value KosulluAyarla wrote and persisted; False shows that g.old was
                // dropped on load.
                Assert.Equal("3|False", alan.GetData("sonuc"));
            }
            finally { AppDomain.Unload(alan); }

            // HepsiniSil returns how many entries it removed, here only g.b.
            Assert.Equal(1, GlobalDegiskenler.HepsiniSil("g.b"));
            Assert.False(GlobalDegiskenler.Var("g.b"));
        }

        /// <summary>
        /// Runs inside the second domain, whose statics are separate, so the result travels back as
        /// a string through the domain's data slot.
        /// </summary>
        static void YeniSurecteOku()
        {
            double b;
            GlobalDegiskenler.TryGet("g.b", out b);
            AppDomain.CurrentDomain.SetData("sonuc", b + "|" + GlobalDegiskenler.Var("g.old"));
        }
    }
}

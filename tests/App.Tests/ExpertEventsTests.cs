/*
 * Runs custom indicators and an expert compiled from source written to disk. It checks that an
 * indicator named in the crash marker is blocked on the next start, simulated in a new AppDomain.
 * It checks that a key pressed on a chart reaches OnChartEvent. It checks that an Alert from an
 * expert reaches TradeNotified with its level. The static constructor points the environment
 * variable at a per-process temp folder once, before any test runs.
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

namespace App.Tests
{
    public class ExpertEventsTests
    {
        static ExpertEventsTests()
        {
            Environment.SetEnvironmentVariable(StringTable.aeR(), Path.Combine(Path.GetTempPath(), "expert-events-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id));
        }

        static Candle[] Mumlar(int n)
        {
            // The candles are one minute apart, with O = i, H = i+1, L = i−0.5 and C = i+0.5.
            return Enumerable.Range(1, n).Select(i => new Candle { Ts = i * 60000L, O = i, H = i + 1, L = i - 0.5, C = i + 0.5 }).ToArray();
        }

        /// <summary>
        /// Writes an indicator class whose OnCalculate returns total, with govde added as extra
        /// members. It saves the class in the cache directory and returns its file name.
        /// </summary>
        static string Gosterge(string ad, string govde)
        {
            Directory.CreateDirectory(ResultCache.GetCacheDirectory());
            File.WriteAllText(Path.Combine(ResultCache.GetCacheDirectory(), ad + "." + StringTable.No()), "public class " + ad + " : ZalvaRa.Ea.Indicator {\n"
                + "public override int OnCalculate(int total, int prev, ZalvaRa.Ea.IndicatorData d) { return total; }\n" + govde + "}");
            return ad + "." + StringTable.No();
        }

        [Fact]
        public void AnIndicatorLeftInTheCrashMarkerIsBlockedOnTheNextStart()
        {
            string dosya = Gosterge("Cokertan", "");
            // The previous run died inside the indicator: its marker file is still there.
            File.WriteAllText(Path.Combine(TAyar.Klasor, StringTable.GetString3042()), dosya);
            // The delegate runs in a new domain with the same setup, so static state starts over
            // as on a next start. Its result comes back through SetData and GetData.
            var alan = AppDomain.CreateDomain("next-start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                alan.DoCallBack(SonrakiAcilis);
                Assert.Equal(Translations.Translate(StringTable.GetString3043()), alan.GetData("hata"));
            }
            finally { AppDomain.Unload(alan); }
            // The marker file is deleted once the blocked indicator has been reported.
            Assert.False(File.Exists(Path.Combine(TAyar.Klasor, StringTable.GetString3042())));
        }

        static void SonrakiAcilis()
        {
            var r = ResultCache.RunIndicator(new GostergeAyar { Tur = StringTable.GetString920(), Dosya = "Cokertan." + StringTable.No() }, Mumlar(3), new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" });
            AppDomain.CurrentDomain.SetData("hata", r.Hata);
        }

        [Fact]
        public void KeysPressedOnTheChartReachTheIndicatorsOnChartEvent()
        {
            string dosya = Gosterge("Dinleyen", "public override void OnChartEvent(int id, long l, double d, string s) { Host.Log(\"olay \" + id + \" \" + l, \"bilgi\"); }\n");
            var panel = new Charting.ChartPanel(new GrafikAyar());
            var ayar = new GostergeAyar { Tur = StringTable.GetString920(), Dosya = dosya };
            panel.Settings.Gostergeler.Add(ayar);
            var satirlar = new List<string>();
            // The handler keeps only the text of each log line.
            Action<string, string, string> kaydet = (ad, metin, tur) => satirlar.Add(metin);
            ResultCache.AddLogHandler(kaydet);
            Assert.Null(ResultCache.RunIndicator(ayar, Mumlar(3), new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" }).Hata);
            // OnKeyDown is protected, so the test invokes it by reflection, as a real key press
            // would.
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(panel, new object[] { new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.F5) });
            ResultCache.RemoveLogHandler(kaydet);
            // The event arrives with id 0 and the F5 key code as its long argument.
            Assert.Contains("olay 0 " + (int)System.Windows.Forms.Keys.F5, satirlar);
        }

        [Fact]
        public void AnAlertFromAProgramReachesTheJournalWithItsWarningLevel()
        {
            Directory.CreateDirectory(ExpertCompiler.ExpertsFolder());
            File.WriteAllText(Path.Combine(ExpertCompiler.ExpertsFolder(), "Uyaran." + StringTable.No()), "public class Uyaran : ZalvaRa.Ea.Expert { public override int OnInit() { Alert(\"dikkat \", Bars); return INIT_SUCCEEDED; } }");
            var errors = new List<string>();
            string asm = ExpertCompiler.CompileExpertDll("Uyaran." + StringTable.No(), errors, false);
            // Compile errors are joined into the failure message.
            Assert.True(asm != null, string.Join("\n", errors));
            var monitor = new AccountMonitor(new ApiSession(new TSunucu { Url = "http://127.0.0.1:9/api" }), new InstrumentSet());
            var satirlar = new System.Collections.Concurrent.BlockingCollection<string>();
            // Only lines starting with "dikkat" are kept. The test waits on the collection with
            // TryTake for up to 20 s.
            monitor.TradeNotified = (e, baslik, tur) => { if (baslik.StartsWith("dikkat")) satirlar.Add(baslik + "|" + tur); };
            var host = new Experts.ExpertHost(monitor, new Charting.ChartPanel(new GrafikAyar()), new UzmanAyar { Dosya = "Uyaran." + StringTable.No() },
                new Charting.ScriptRecord { Label = asm, Definition = new KumTanim { Meta = new OzelSonuc(), Girdiler = new KumGirdi[0] } });
            host.Start(new SembolAnlik { Kod = "X", Ad = "X", Tf = "M1" }, Mumlar(2));
            string satir;
            Assert.True(satirlar.TryTake(out satir, 20000));
            host.Stop(1);
            // Alert joins "dikkat " with Bars, which is 2 for the two candles passed to Start. The
            // level arrives as "uyari".
            Assert.Equal("dikkat 2|uyari", satir);
        }
    }
}

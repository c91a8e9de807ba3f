/*
 * Resolves custom indicators by name and caches one running instance per expert host and parameter
 * set. GetIndicator first maps the name to a source file and compiled binary through the shared
 * ResolvedIndicators table, asking Resolver only on a miss. It then looks up or creates an
 * IndicatorRunner in a per-host dictionary. It returns a delegate that brings the runner up to the
 * host's bar count before reading a buffer. A bounded, lock-guarded list gathers log entries until
 * a caller drains it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;

namespace App
{
    internal static class IndicatorCache
    {
        internal static readonly Dictionary<int, KeyValuePair<string, IndicatorRunner>> IndicatorsByHandle = new Dictionary<int, KeyValuePair<string, IndicatorRunner>>();

        internal static readonly Dictionary<string, IndicatorRunner> IndicatorsByKey = new Dictionary<string, IndicatorRunner>();
        internal static readonly Dictionary<string, string[]> ResolvedIndicators = new Dictionary<string, string[]>();
        private static readonly ConditionalWeakTable<ZalvaRa.Ea.IExpertHost, Dictionary<string, IndicatorRunner>> IndicatorsByHost
            = new ConditionalWeakTable<ZalvaRa.Ea.IExpertHost, Dictionary<string, IndicatorRunner>>();
        internal static string LastMissingKey;
        internal static ZalvaRa.Terminal.IndicatorResolver Resolver;
        /// <summary>
        /// True when the type derives from, or is, any of the three indicator base classes.
        /// </summary>
        internal static bool IsIndicatorType(Type type)
        { return typeof(ZalvaRa.Ea.Mql5Indicator).IsAssignableFrom(type)||typeof(ZalvaRa.Ea.Mql4Indicator).IsAssignableFrom(type)||typeof(ZalvaRa.Ea.Indicator).IsAssignableFrom(type); }
        /// <summary>
        /// Entries past the 500th are silently dropped until TakeLogEntries empties the list.
        /// </summary>
        internal static void AddLogEntry(string category,string name,string detail) { lock(LogEntries){ if(LogEntries.Count<500) LogEntries.Add(new string[]{category,name,detail}); } }
        internal static string[][] TakeLogEntries() { lock(LogEntries){ var entries=LogEntries.ToArray(); LogEntries.Clear(); return entries; } }
        private static readonly List<string[]> LogEntries = new List<string[]>();
        internal static Func<int, double[]> GetIndicator(ZalvaRa.Ea.IExpertHost host, string name, object[] parameters)
        {
            ZalvaRa.Ea.MqlBase aktif = ZalvaRa.Ea.MqlBase.Aktif;
            // The extension picked from the running program's type is part of the key, so the same
            // name resolves separately for MQL4 and MQL5 callers. A program of neither type gets
            // an empty suffix.
            string fil = (name ?? "") + "|" + (aktif is ZalvaRa.Ea.Mql4Program ? ".mq4" : aktif is ZalvaRa.Ea.Mql5Object ? ".mq5" : "");
            string[] fim; bool bulundu;
            // Resolution runs outside the lock, so two callers may both resolve the same key; the
            // later result overwrites the earlier in ResolvedIndicators.
            lock(ResolvedIndicators) { bulundu = ResolvedIndicators.TryGetValue(fil, out fim); }
            // With no resolver attached, the key is recorded and CozumGerekli is thrown so the
            // caller can resolve it and retry.
            if (!bulundu) { var fis=Resolver; if (fis==null) { LastMissingKey=fil; throw new ZalvaRa.Terminal.CozumGerekli(fil); }
                // A null answer is cached as two empty strings, so later calls for this key log an
                // error and do not ask the resolver again.
                fim = fis.Coz(name, aktif is ZalvaRa.Ea.Mql4Program ? ".mq4" : aktif is ZalvaRa.Ea.Mql5Object ? ".mq5" : null) ?? new string[]{"",""}; lock(ResolvedIndicators) ResolvedIndicators[fil]=fim; }
            string file = fim[0], bin = fim[1];
            if (string.IsNullOrEmpty(file)) { host.Log("iCustom: " + Translations.Translate("indicator not found") + ": " + name, "hata"); return null; }
            if (string.IsNullOrEmpty(bin)) { host.Log("iCustom: " + Translations.Translate("compilation failed") + ": " + file, "hata"); return null; }
            // Parameters are formatted with the invariant culture and joined by U+0001. For
            // example, 14 and 2.5 give "14" and "2.5" whatever the thread culture, so equal inputs
            // map to one runner.
            string anahtar = bin + "|" + string.Join("\u0001", parameters.Select(q => Convert.ToString(q, CultureInfo.InvariantCulture)).ToArray());
            // The weak table lets a host's runners be collected together with the host.
            var kume = IndicatorsByHost.GetValue(host, _ => new Dictionary<string, IndicatorRunner>());
            IndicatorRunner indicator;
            lock (kume) { if (!kume.TryGetValue(anahtar, out indicator)) { indicator = new IndicatorRunner(bin, Path.GetFileNameWithoutExtension(file), parameters); kume[anahtar] = indicator; } }
            // The lock serialises the sync-then-read sequence, because several delegates can share
            // one runner.
            return (int k) => { lock(indicator){ indicator.SyncBars(host.Bars,host); return indicator.GetBuffer(k); } };
        }
    }
}

/*
 * Acts as a remote-callable object (a MarshalByRefObject, so callers in another application domain
 * reach it through a proxy) that loads expert and indicator assemblies, keeps them in shared
 * static tables and forwards lifecycle, data and chart calls to them. Experts live in
 * ExpertLoader.loadedExperts under a caller-chosen id: EaKur creates and registers one, EaOlay and
 * EaGrafikOlay drive it, and EaBirak drops it. Indicators live either in
 * IndicatorCache.IndicatorsByHandle under an int id (Hesapla, GostergeOlay, Birak) or in
 * IndicatorsByKey under a string key for iCustom reads (Disaridan). Each shared dictionary is
 * locked around access, and most entry points return error text or an error field instead of
 * letting an exception cross the boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaRa.Ea;
using App;
using Charting;
using Hosting;

namespace ZalvaRa.Terminal
{
    public sealed class KumMotor : MarshalByRefObject
    {
        /// <summary>
        /// The callback goes into a static field, so it applies to every expert and indicator in
        /// this domain, and a later call replaces an earlier one.
        /// </summary>
        public void GlobalBagla(KumGlobalGeri g) { GlobalDegiskenler.Uzak = g; }
        public void CozucuBagla(IndicatorResolver c) { IndicatorCache.Resolver = c; }

        /// <summary>
        /// Asks the installed resolver for matches of the name with the ".mq5" extension and joins
        /// them with " | ". It returns "cozucu yok" when no resolver was set through CozucuBagla,
        /// and any exception comes back as "HATA " plus its description.
        /// </summary>
        public string CozDene(string ad)
        {
            try
            {
                var cz = IndicatorCache.Resolver; if (cz == null) return "cozucu yok";
                return string.Join(" | ", cz.Coz(ad, ".mq5"));
            }
            catch (Exception ex) { return "HATA " + SandboxHost.DescribeException(ex); }
        }

        /// <summary>
        /// Loads the expert type and describes it without creating an instance. On a load failure
        /// only Meta.Hata is filled, with the loader's message. Betik is true when the type has
        /// OnStart, and a missing description becomes an empty string.
        /// </summary>
        public KumTanim EaTanit(string asm)
        {
            try
            {
                string hata;
                var tip = ExpertLoader.LoadExpertType(asm, out hata);
                if (tip == null) return new KumTanim { Meta = new OzelSonuc { Hata = hata } };
                // Tur gives bool and string as literal labels, takes table-supplied labels for
                // enum, int, long and double-or-float (float and double share one label), and
                // otherwise uses the CLR type name. Secenekler holds the enum member names, or an
                // empty array for non-enum inputs.
                return new KumTanim
                {
                    Meta = new OzelSonuc(),
                    Betik = ExpertLoader.HasOnStart(tip),
                    Hakkinda = ExpertCompiler.GetExpertDescription(tip) ?? "",
                    Surum = ExpertLoader.GetVersion(tip),
                    Girdiler = ExpertCompiler.GetInputParameters(tip).Select(g => new KumGirdi
                    {
                        Alan = g.FieldName,
                        Ad = g.DisplayName,
                        Varsayilan = g.Value,
                        Statik = g.IsStatic,
                        Tur = g.ValueType == typeof(bool) ? "bool" : g.ValueType.IsEnum ? Resources.StringTable.YX() : g.ValueType == typeof(int) ? Resources.StringTable.yF() : g.ValueType == typeof(long) ? Resources.StringTable.yG() : (g.ValueType == typeof(double) || g.ValueType == typeof(float)) ? Resources.StringTable.yj() : g.ValueType == typeof(string) ? "string" : g.ValueType.Name,
                        Secenekler = g.ValueType.IsEnum ? Enum.GetNames(g.ValueType) : new string[0],
                    }).ToArray(),
                };
            }
            catch (Exception ex) { return new KumTanim { Meta = new OzelSonuc { Hata = IndicatorRunner.DescribeException(ex) } }; }
        }

        /// <summary>
        /// Returns null on success or error text on failure. It creates the expert, applies inputs,
        /// binds an ExpertHost built on the callback and stores the pair under id, overwriting any
        /// entry with the same id.
        /// </summary>
        public string EaKur(int id, string asm, Dictionary<string, string> girdiler, KumEaGeri geri)
        {
            try
            {
                string hata;
                var tip = ExpertLoader.LoadExpertType(asm, out hata);
                if (tip == null) return hata;
                var ex = (ExpertBase)Activator.CreateInstance(tip);
                foreach (var alan in ExpertCompiler.GetInputParameters(tip))
                {
                    string deger;
                    // When no value is supplied, instance fields keep their initializer, but
                    // static fields are reset to the declared default. Static fields are shared by
                    // all instances, so without this reset a value from an earlier expert would
                    // carry over.
                    if (girdiler == null || !girdiler.TryGetValue(alan.FieldName, out deger))
                    {
                        if (!alan.IsStatic) continue;
                        deger = alan.Value;
                    }
                    // FlattenHierarchy is needed so that public static fields declared on a base
                    // class are also found.
                    var fi = tip.GetField(alan.FieldName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
                    // If parsing fails, a warning is logged through the callback and a static
                    // field falls back to its default value. An instance field keeps its current
                    // value. A failure in that fallback is ignored.
                    try { fi.SetValue(alan.IsStatic ? null : ex, ExpertCompiler.ParseValue(deger, alan.ValueType)); }
                    catch { geri.Log(string.Format(Translations.Translate("invalid input value {0}={1}"), alan.DisplayName, deger), "uyari"); try { if (alan.IsStatic) fi.SetValue(null, ExpertCompiler.ParseValue(alan.Value, alan.ValueType)); } catch { } }
                }
                var u = new ExpertHost(geri);
                ex.Bagla(u);
                lock (ExpertLoader.loadedExperts) ExpertLoader.loadedExperts[id] = new ExpertLoader.LoadedExpert { Expert = ex, Host = u };
                return null;
            }
            catch (Exception ex) { return IndicatorRunner.DescribeException(ex); }
        }

        /// <summary>
        /// Event codes: 0 runs OnInit and stores its result in Deger; 1 OnTick; 2 OnTimer; 3
        /// OnTrade; 4 OnStart; 5 OnDeinit with arg as the reason, then _GlobalYik. Any other code
        /// runs nothing but still collects output. If the id is unknown, Hata is "EA ?".
        /// </summary>
        public KumEaSonuc EaOlay(int id, int olay, int arg, KumEaVeri veri)
        {
            ExpertLoader.LoadedExpert e; lock (ExpertLoader.loadedExperts) ExpertLoader.loadedExperts.TryGetValue(id, out e);
            if (e == null) return new KumEaSonuc { Hata = "EA ?" };
            // When the supplied data is not accepted by Host.Apply, the result only has TamVeri
            // set and no event runs.
            if (veri != null && !e.Host.Apply(veri)) return new KumEaSonuc { TamVeri = true };
            // The previous active object is saved here and restored in finally, so the value seen
            // before this call comes back even after an exception. Aktif becomes null for an
            // expert that does not derive from MqlBase.
            var onceki = MqlBase.Aktif;
            try
            {
                MqlBase.Aktif = (e.Expert as MqlBase);
                if (veri != null && veri.Grafik != null && (e.Expert is MqlBase)) ((MqlBase)e.Expert)._Grafik = veri.Grafik;
                var s = new KumEaSonuc();
                switch (olay)
                {
                    case 0: s.Deger = e.Expert.OnInit(); break;
                    case 1: e.Expert.OnTick(); break;
                    case 2: e.Expert.OnTimer(); break;
                    case 3: e.Expert.OnTrade(); break;
                    case 4: e.Expert.OnStart(); break;
                    case 5: e.Expert.OnDeinit(arg); var mq = e.Expert as MqlBase; if (mq != null) mq._GlobalYik(); break;
                }
                var mb = e.Expert as MqlBase;
                // Output is taken after the event runs, and Nesneler is copied from the program
                // output so callers get both.
                if (mb != null) { s.Program = mb._CiktiAl(); s.Nesneler = s.Program.Nesneler; }
                return s;
            }
            catch (Exception ex) { return new KumEaSonuc { Hata = IndicatorRunner.DescribeException(ex) }; }
            finally { MqlBase.Aktif = onceki; }
        }

        /// <summary>
        /// Follows the same id lookup and Aktif save and restore as EaOlay, but applies no data.
        /// For MqlBase experts it swaps in the chart snapshot and calls _OlayOncesi with the string
        /// arguments before OnChartEvent. ek goes only to _OlayOncesi.
        /// </summary>
        public KumEaSonuc EaGrafikOlay(int id, int olay, long l, double d, string s, string ek, ZalvaRa.Ea.GrafikAnlik g)
        {
            ExpertLoader.LoadedExpert e; lock (ExpertLoader.loadedExperts) ExpertLoader.loadedExperts.TryGetValue(id, out e);
            if (e == null) return new KumEaSonuc { Hata = "EA ?" };
            var onceki = MqlBase.Aktif;
            var mb = e.Expert as MqlBase;
            try
            {
                MqlBase.Aktif = mb;
                if (mb != null) { if (g != null) mb._Grafik = g; mb._OlayOncesi(olay, s, ek); }
                e.Expert.OnChartEvent(olay, l, d, s);
                var r = new KumEaSonuc();
                if (mb != null) { r.Program = mb._CiktiAl(); r.Nesneler = r.Program.Nesneler; }
                return r;
            }
            catch (Exception ex) { return new KumEaSonuc { Hata = IndicatorRunner.DescribeException(ex) }; }
            finally { MqlBase.Aktif = onceki; }
        }

        /// <summary>
        /// Only removes the entry. OnDeinit runs only through EaOlay event 5.
        /// </summary>
        public void EaBirak(int id) { lock (ExpertLoader.loadedExperts) ExpertLoader.loadedExperts.Remove(id); }

        /// <summary>
        /// Sets the translation language and routes OzelKopru.Saglayici to
        /// IndicatorCache.GetIndicator.
        /// </summary>
        public void Hazirla(string dil)
        {
            Translator.CurrentLanguage = dil;
            OzelKopru.Saglayici = IndicatorCache.GetIndicator;
        }
        public int Nabiz() { return 1; }

        /// <summary>
        /// Exercises the caller's callback: an echo, then CheckConnectivity with false and with
        /// true. A failure returns "HATA " with the exception type name and message.
        /// </summary>
        public string GeriDene(KumDeneme g)
        {
            try { return g.Yankı("merhaba") + " · ag(taramali)=" + g.CheckConnectivity(false) + " · ag(durdurulmus)=" + g.CheckConnectivity(true); }
            catch (Exception ex) { return "HATA " + ex.GetType().Name + ": " + ex.Message; }
        }

        public string[][] Gunlukler() { return IndicatorCache.TakeLogEntries(); }

        /// <summary>
        /// Records a resolution for a key as a two-element array [file, assembly], with nulls
        /// stored as empty strings. An existing entry for the key is replaced.
        /// </summary>
        public void Cozum(string anahtar, string dosya, string asm)
        {
            lock (IndicatorCache.ResolvedIndicators) IndicatorCache.ResolvedIndicators[anahtar] = new string[] { dosya ?? "", asm ?? "" };
        }
        /// <summary>
        /// Also empties IndicatorsByKey, so iCustom runners are rebuilt under the new resolutions.
        /// Runners held by int id in IndicatorsByHandle are kept.
        /// </summary>
        public void CozumleriTemizle()
        { lock (IndicatorCache.ResolvedIndicators) IndicatorCache.ResolvedIndicators.Clear(); lock (IndicatorCache.IndicatorsByKey) IndicatorCache.IndicatorsByKey.Clear(); }

        /// <summary>
        /// Reads and clears in one step, so a second call returns null until a new missing key is
        /// recorded.
        /// </summary>
        public string SonGerekenAl()
        {
            var s = IndicatorCache.LastMissingKey;
            IndicatorCache.LastMissingKey = null;
            return s;
        }

        /// <summary>
        /// Reuses the runner stored for id only if its key equals anahtar. Example: id 7 holds key
        /// "A" and a call arrives with "B". The old runner is deinitialized with REASON_PARAMETERS,
        /// a new one is created and stored, and sifirla is forced true so it recalculates from
        /// scratch. A null result is replaced by an OzelSonuc carrying only the names.
        /// </summary>
        public OzelSonuc Hesapla(int id, string anahtar, string asm, string ad, Dictionary<string, string> girdiler, string fiyat, SembolAnlik sa, Candle[] kuyruk, int bas, int n, bool sifirla, ZalvaRa.Ea.GrafikAnlik g)
        {
            try
            {
                KeyValuePair<string, IndicatorRunner> k;
                lock (IndicatorCache.IndicatorsByHandle)
                {
                    if (!IndicatorCache.IndicatorsByHandle.TryGetValue(id, out k) || k.Key != anahtar)
                    {
                        // Deinit errors are swallowed so the replacement still goes ahead.
                        if (k.Value != null) { try { k.Value.Deinitialize(ExpertBase.REASON_PARAMETERS); } catch { } }
                        k = new KeyValuePair<string, IndicatorRunner>(anahtar, new IndicatorRunner(asm, ad, null));
                        IndicatorCache.IndicatorsByHandle[id] = k;
                        sifirla = true;
                    }
                }
                // The data push runs outside the dictionary lock, so other ids are not blocked
                // while this one calculates.
                var s = k.Value.PushSymbolData(sa, kuyruk, bas, n, sifirla, girdiler, fiyat, g);
                return s ?? new OzelSonuc { Ad = ad, KisaAd = ad };
            }
            catch (CozumGerekli ex) { lock (IndicatorCache.IndicatorsByHandle) IndicatorCache.IndicatorsByHandle.Remove(id); return new OzelSonuc { Hata = ex.Message, Ad = ad, KisaAd = ad }; }
            catch (Exception ex) { return new OzelSonuc { Hata = IndicatorRunner.DescribeException(ex), Ad = ad, KisaAd = ad }; }
        }

        /// <summary>
        /// Returns null when no runner exists for id. Otherwise it forwards the event and returns
        /// the runner's output.
        /// </summary>
        public ZalvaRa.Ea.ProgramCikti GostergeOlay(int id, int olay, long l, double d, string s, string ek, ZalvaRa.Ea.GrafikAnlik g)
        {
            try
            {
                KeyValuePair<string, IndicatorRunner> k;
                lock (IndicatorCache.IndicatorsByHandle) { if (!IndicatorCache.IndicatorsByHandle.TryGetValue(id, out k)) return null; }
                return k.Value.SendChartEvent(olay, l, d, s, ek, g);
            }
            catch (Exception ex) { return new ZalvaRa.Ea.ProgramCikti { Hata = IndicatorRunner.DescribeException(ex) }; }
        }

        /// <summary>
        /// Builds a temporary runner only to describe its inputs. It is never cached.
        /// </summary>
        public KumTanim Tanit(string asm, string ad, Dictionary<string, string> girdiler)
        {
            try { return new IndicatorRunner(asm, ad, null).DescribeInputs(girdiler); }
            catch (CozumGerekli ex) { return new KumTanim { Meta = new OzelSonuc { Hata = ex.Message, Ad = ad, KisaAd = ad } }; }
            catch (Exception ex) { return new KumTanim { Meta = new OzelSonuc { Hata = IndicatorRunner.DescribeException(ex), Ad = ad, KisaAd = ad } }; }
        }

        /// <summary>
        /// Removes under the lock, then deinitializes with REASON_REMOVE outside it and ignores
        /// errors. An unknown id does nothing.
        /// </summary>
        public void Birak(int id)
        {
            KeyValuePair<string, IndicatorRunner> x;
            lock (IndicatorCache.IndicatorsByHandle) { if (!IndicatorCache.IndicatorsByHandle.TryGetValue(id, out x)) return; IndicatorCache.IndicatorsByHandle.Remove(id); }
            try { x.Value.Deinitialize(ExpertBase.REASON_REMOVE); } catch { }
        }

        // iCustom kaynak hattı.
        public double[] Disaridan(string anahtar, string asm, string ad, object[] girdiler, SembolAnlik sa, ZalvaRa.Ea.Bar[] cubuk, int tampon)
        {
            // A runner is cached per anahtar and created with girdiler only on first use. Later
            // calls with the same key ignore asm, ad and girdiler. Locking the runner serializes
            // bar sync and buffer read for callers that share it. CozumGerekli drops the cached
            // entry and returns null. Other errors are logged under "iCustom" and also return
            // null.
            try
            {
                IndicatorRunner g;
                lock (IndicatorCache.IndicatorsByKey)
                {
                    if (!IndicatorCache.IndicatorsByKey.TryGetValue(anahtar, out g))
                    {
                        g = new IndicatorRunner(asm, ad, girdiler);
                        IndicatorCache.IndicatorsByKey[anahtar] = g;
                    }
                }
                lock (g)
                {
                    g.SyncBars(cubuk, new SymbolHost(sa, cubuk));
                    return g.GetBuffer(tampon);
                }
            }
            catch (CozumGerekli) { lock (IndicatorCache.IndicatorsByKey) IndicatorCache.IndicatorsByKey.Remove(anahtar); return null; }
            catch (Exception ex) { IndicatorCache.AddLogEntry("iCustom", IndicatorRunner.DescribeException(ex), "hata"); return null; }
        }

        /// <summary>
        /// Host given to iCustom runners. Symbol data comes from the snapshot and bars from the
        /// array. Account, trade and history members return zero, empty or false, Indicator returns
        /// an empty array, and LastTick is the current UTC time. A null snapshot becomes one with
        /// empty Kod, Ad and Tf.
        /// </summary>
        private sealed class SymbolHost : ZalvaRa.Ea.IExpertHost
        {
            private readonly SembolAnlik anlik;
            private readonly ZalvaRa.Ea.Bar[] cubuklar;
            public SymbolHost(SembolAnlik sa, ZalvaRa.Ea.Bar[] cubuk) { anlik = sa ?? new SembolAnlik { Kod = "", Ad = "", Tf = "" }; cubuklar = cubuk; }
            /// <summary>
            /// SymbolName and Symbol both return Ad, not Kod.
            /// </summary>
            public string SymbolName { get { return anlik.Ad; } }
            public string Symbol { get { return anlik.Ad; } }
            public string Period { get { return anlik.Tf; } }
            public int Digits { get { return anlik.Fp; } }
            public double Bid { get { return anlik.Bid; } }
            public double Ask { get { return anlik.Ask; } }
            public double ContractSize { get { return anlik.Cs; } }
            public double MinVolume { get { return anlik.MinLot; } }
            public double MaxVolume { get { return anlik.MaxLot; } }
            public DateTime LastTick { get { return DateTime.UtcNow; } }
            public ZalvaRa.Ea.Bar[] Bars { get { return cubuklar; } }
            public double[] Indicator(string ad, int[] tamsayilar, double[] sayilar, string metin, string periyot, int adet) { return new double[0]; }
            public double GetCommission() { return 0; }
            public double GetSwap() { return 0; }
            public double GetProfit() { return 0; }
            public double GetPointValue() { return 0; }
            public string Currency { get { return ""; } }
            public double Balance { get { return 0; } }
            public double Equity { get { return 0; } }
            public double Margin { get { return 0; } }
            public double FreeMargin { get { return 0; } }
            public string Login { get { return ""; } }
            public bool TradeAllowed { get { return false; } }
            public string GetServerName() { return ""; }
            public ZalvaRa.Ea.Position[] Positions { get { return new ZalvaRa.Ea.Position[0]; } }
            public ZalvaRa.Ea.Order[] Orders { get { return new ZalvaRa.Ea.Order[0]; } }
            public bool IsTesting() { return false; }
            public ZalvaRa.Ea.TradeResult Trade(string islem, string sembol, Dictionary<string, object> secenekler, long bilet, string yorum) { return new ZalvaRa.Ea.TradeResult(); }
            public ZalvaRa.Ea.Deal[] History(DateTime bas, DateTime son) { return new ZalvaRa.Ea.Deal[0]; }
            public double MarginRequired(string sembol, bool alis, double lot, double fiyat) { return 0; }
            public double MarginIncrease(string sembol, bool alis, double lot, double fiyat) { return 0; }
            /// <summary>
            /// SymbolBid and SymbolAsk ignore the symbol argument and always return this snapshot's
            /// prices.
            /// </summary>
            public double SymbolBid(string sembol) { return anlik.Bid; }
            public double SymbolAsk(string sembol) { return anlik.Ask; }
            /// <summary>
            /// Log messages go into the shared IndicatorCache log under the "iCustom" source, which
            /// Gunlukler reads.
            /// </summary>
            public void Log(string mesaj, string tur) { IndicatorCache.AddLogEntry("iCustom", mesaj, tur); }
            public void SetComment(string metin) { }
            public void SetTimer(int sure) { }
            public void Remove() { }
        }
    }
}

/*
 * Holds the terminal's saved settings and keeps them as one JSON file for each user. Load reads
 * the file with a shared JavaScriptSerializer, then calls CleanUp on the raw text and then
 * ApplyDefaults. ApplyDefaults fills null collections, runs the numbered one-time migrations keyed
 * by AyarSurumu, and then merges the server list. Save writes the whole object back to the same
 * path. Servers are TSunucu entries and saved logins are THesap entries, looked up and changed
 * through FindAccount and UpsertAccount. Passwords are kept only in DPAPI-encrypted Base64 form,
 * and the plain-text properties carry ScriptIgnore so the serializer never writes them.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using Str = Resources.StringTable;
using Master = App.Master;

namespace ZalvaRa.Terminal {
    /// <summary>
    /// A server entry. ApplyDefaults uses Ad as its identity when matching, removing and inserting
    /// entries, and CleanUp drops entries whose Ad is null or empty.
    /// </summary>
    public class TSunucu { public string Ad = Str.GetString18(), Url = Str.GetString18(), Tenant = Str.GetString18(), Tur = Str.GetString18(), Kurum = Str.GetString18(); }
    /// <summary>
    /// A saved login, identified by SunucuAd together with Email. CleanUp drops entries whose Email
    /// is null or empty.
    /// </summary>
    public class THesap {
        public string SunucuAd = Str.GetString18(), Email = Str.GetString18();
        // DPAPI ile şifreli
        public string ParolaSifreli = Str.GetString18();
        /// <summary>
        /// Left out of serialization so that only ParolaSifreli reaches the file. Both accessors
        /// use DPAPI with CurrentUser scope, so the stored value decrypts only under the same
        /// Windows user.
        /// </summary>
        [ScriptIgnore]
        public string Parola {
            get {
                // A missing, non-Base64 or undecryptable value, such as one written under another
                // user account, makes the getter return Str.GetString18() instead of throwing.
                try {
                    if (string.IsNullOrEmpty(ParolaSifreli)) return Str.GetString18();
                    byte[] b = System.Security.Cryptography.ProtectedData.Unprotect(
                        Convert.FromBase64String(ParolaSifreli), null,
                        System.Security.Cryptography.DataProtectionScope.CurrentUser);
                    return System.Text.Encoding.UTF8.GetString(b);
                } catch { return Str.GetString18(); }
            }
            set {
                try {
                    // Null or empty input clears the stored form. If encryption throws, the stored
                    // form is also reset, so the previous password is not kept.
                    ParolaSifreli = string.IsNullOrEmpty(value) ? Str.GetString18() : Convert.ToBase64String(
                        System.Security.Cryptography.ProtectedData.Protect(
                            System.Text.Encoding.UTF8.GetBytes(value), null,
                            System.Security.Cryptography.DataProtectionScope.CurrentUser));
                } catch { ParolaSifreli = Str.GetString18(); }
            }
        }
        public string HesapNo = Str.GetString18();
    }
    public class TAyar {
        public System.Collections.Generic.List<string> AracStdSira;
        public System.Collections.Generic.List<string> AracCizSira;
        public System.Collections.Generic.List<string> AracZamanSira;
        public System.Collections.Generic.List<string> AracIslemSira;
        public bool AracCizYeni243;
        public int MwSekme, ToolboxSekme; // son hizmet-penceresi / toolbox sekmesi
        public int[] MwSutunlar; // piyasa-izleme sütun genişlikleri
        public bool VarsHacim;
        public bool VarsAsk;
        public bool VarsOHLC;
        public bool AlgoHesapDegisince, AlgoProfilDegisince, AlgoGrafikDegisince;
        public bool EpostaAcik;
        public long GecmisBas; // geçmiş mum tarih aralığı
        public long GecmisBit;
        public bool GecmisGrafikte;
        public System.Collections.Generic.List<GrafikAyar> Grafikler;
        public int AktifGrafik; // son seçili grafik (sekme) indeksi
        public System.Collections.Generic.List<GrafikAyar> SilinenGrafikler = new System.Collections.Generic.List<GrafikAyar>();
        public bool IslemPaneli; // işlem paneli açık mı
        public int IslemPaneliX = 3, IslemPaneliY = 18; // panel konumu
        public bool TekTik, TekTikOnay;
        public bool AlgoAcik;
        public System.Collections.Generic.List<string> OnayliEalar = new System.Collections.Generic.List<string>();
        public bool NavAcik = true;
        public int NavYukseklik = 260;
        public int[] AcilirKonum; 
        public bool AcilirUstte = true; public int AcilirYazi = 1;
        public System.Collections.Generic.List<GrafikAyar> DefaultGrafikler;
        public NesneAyar FiboVarsayilan;
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> MwSetleri = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
        public string Tema = Str.aeu();
        public bool SesAcik = true;
        public System.Collections.Generic.Dictionary<string, double> SonLot = new System.Collections.Generic.Dictionary<string, double>();
        public string GrafikDuzen = Str.fS();
        public string Profil = Str.GetString314();
        public bool GrafikCubuguAcik = true;
        public bool VeriPenceresiAcik;
        /// <summary>
        /// Migration level of the file. ApplyDefaults raises it step by step to 3, so each one-time
        /// change there runs once per settings file.
        /// </summary>
        public int AyarSurumu;
        /// <summary>
        /// Static, so setting it turns Save into a no-op for every instance.
        /// </summary>
        public static bool SinamaModu;
        /// <summary>Set on the default object Load returns for a file it could not read.</summary>
        bool okunamadi;
        /// <summary>
        /// Shared by Load and Save. MaxJsonLength is raised above the library's default limit so
        /// that large settings with many charts can still be read and written.
        /// </summary>
        static readonly JavaScriptSerializer js = new JavaScriptSerializer() {
            MaxJsonLength = int.MaxValue
        };
        /// <summary>
        /// Uses the same DPAPI scheme as THesap.Parola, but when encryption fails the setter leaves
        /// SmtpParolaSifreli unchanged.
        /// </summary>
        [ScriptIgnore]
        public string SmtpParola {
            get {
                try {
                    if (string.IsNullOrEmpty(SmtpParolaSifreli)) return Str.GetString18();
                    return System.Text.Encoding.UTF8.GetString(
                        System.Security.Cryptography.ProtectedData.Unprotect(
                            Convert.FromBase64String(SmtpParolaSifreli), null,
                            System.Security.Cryptography.DataProtectionScope.CurrentUser));
                } catch { return Str.GetString18(); }
            }
            set {
                try {
                    SmtpParolaSifreli = string.IsNullOrEmpty(value) ? Str.GetString18() : Convert.ToBase64String(
                        System.Security.Cryptography.ProtectedData.Protect(
                            System.Text.Encoding.UTF8.GetBytes(value), null,
                            System.Security.Cryptography.DataProtectionScope.CurrentUser));
                } catch { }
            }
        }
        public System.Collections.Generic.List<TSunucu> Sunucular = new System.Collections.Generic.List<TSunucu>();
        public System.Collections.Generic.List<THesap> Hesaplar = new System.Collections.Generic.List<THesap>();
        public string SonSunucu = Str.GetString18(), SonEmail = Str.GetString18();
        public string Dil = Str.GetString197();
        public string DizinUrl = Str.aeT();
        public int PencereX = -1, PencereY = -1, PencereW = 1280, PencereH = 800;
        public bool PencereMax = true;
        public int MwGenislik = 399, ToolboxYukseklik = 187;
        public bool MwAcik = true, ToolboxAcik = true, DurumCubuguAcik = true;
        public bool AracStandart = true, AracCizim = true, AracZaman = true, AracIslem = true;
        public System.Collections.Generic.List<string> GizliSemboller = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> MwSira = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.Dictionary<string, int[]> ListeSutunlari = new System.Collections.Generic.Dictionary<string, int[]>();
        public System.Collections.Generic.Dictionary<string, bool> OtoHizala = new System.Collections.Generic.Dictionary<string, bool>();
        public string MwSecili = Str.GetString18();
        public string VarsSema = Str.WX(), VarsTur = Str.GetString259();
        public bool VarsIzgara = true, VarsSeviye = true;
        public int EnFazlaCubuk = 100000;
        public string SonAlgoHesap = Str.GetString18();
        public string SmtpSunucu = Str.GetString18(), SmtpKullanici = Str.GetString18(), SmtpParolaSifreli = Str.GetString18(), EpostaKimden = Str.GetString18(), EpostaKime = Str.GetString18();
        public int SmtpPort = 587;  public bool SmtpSsl = true;
        public string GecmisDonem = Str.gE(), GecmisKip = Str.LG();
        /// <summary>
        /// Runs on freshly deserialized data before ApplyDefaults. It drops null or unnamed servers
        /// and accounts. If the raw JSON contains the first marker string, it empties Gostergeler
        /// on every chart in Grafikler and SilinenGrafikler; if it contains the second, it empties
        /// Nesneler.
        /// </summary>
        void CleanUp(string json) { if (Sunucular!=null) Sunucular.RemoveAll(delegate(TSunucu s){ return s == null || string.IsNullOrEmpty(s.Ad);}); if (Hesaplar!=null) Hesaplar.RemoveAll(delegate(THesap h){ return h == null || string.IsNullOrEmpty(h.Email);}); bool g1 = (json.Contains(Str.aeS())), g2 = (json.Contains(Str.aes()));
            // The Uzman reset below sits inside this loop, so it only happens when at least one
            // marker was found.
            if (g1 || g2) foreach (System.Collections.Generic.List<GrafikAyar> lg in new System.Collections.Generic.List<GrafikAyar>[] { Grafikler, SilinenGrafikler })
              if (lg != null) foreach (GrafikAyar gr in lg) {
                if (g1) gr.Gostergeler = new System.Collections.Generic.List<GostergeAyar>();
                if (g2) gr.Nesneler = new System.Collections.Generic.List<NesneAyar>();
                if (gr.Uzman != null && string.IsNullOrEmpty(gr.Uzman.Dosya)) gr.Uzman = null;
            } }
        /// <summary>
        /// Load calls this on every path, so later members such as FindAccount can assume the
        /// collections are non-null.
        /// </summary>
        void ApplyDefaults() {
            if (Sunucular == null) Sunucular = new System.Collections.Generic.List<TSunucu>();
            if (Hesaplar == null) Hesaplar = new System.Collections.Generic.List<THesap>();
            if (GizliSemboller == null) GizliSemboller = new System.Collections.Generic.List<string>();
            if (MwSira == null) MwSira = new System.Collections.Generic.List<string>();
            if (ListeSutunlari == null) ListeSutunlari = new System.Collections.Generic.Dictionary<string, int[]>();
            if (OtoHizala == null) OtoHizala = new System.Collections.Generic.Dictionary<string, bool>();
            if (MwSecili == null) MwSecili = Str.GetString18();
            if (SonLot == null) SonLot = new System.Collections.Generic.Dictionary<string, double>();
            if (MwSetleri == null) MwSetleri = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
            if (SilinenGrafikler == null) SilinenGrafikler = new System.Collections.Generic.List<GrafikAyar>();
            if (string.IsNullOrEmpty(GrafikDuzen)) GrafikDuzen = Str.fS();
            // Otomatik hizalama (sütun sığdırma) bir kez (AyarSurumu<1) varsayılan
            // olarak açılır; sonraki seçimler kalıcıdır.
            if (AyarSurumu < 1) {
                OtoHizala[Str.HS()] = true;
                OtoHizala[Str.GZ()] = true;
                OtoHizala[Str.lb()] = true;
                AyarSurumu = 1;
            }
            // Eski sunucu kayıtlarını TEK SEFERLİK temizle.
            if (string.IsNullOrEmpty(DizinUrl)) DizinUrl = Str.aeT();
            // This runs before the built-in servers are inserted at the end, so a removed entry
            // named Str.aeU() is re-added there with fresh values, unless the Master.A() branch
            // returns first.
            if (AyarSurumu < 2) {
                // s.Ad is read without a null check. That holds because CleanUp has already
                // removed null entries, and a new object starts with an empty list.
                Sunucular.RemoveAll(s => s.Ad == Str.aeU() || s.Ad == Str.aeV());
                AyarSurumu = 2;
            }
            // Yeni varsayılan: hacim + işlem paneli kapalı. Bir seferlik
            // (AyarSurumu<3) grafikler de senkronlanır.
            if (AyarSurumu < 3) {
                // Turns volume off both in the default and in every existing chart, so existing
                // charts match the new default.
                VarsHacim = false; IslemPaneli = false;
                if (Grafikler != null) foreach (GrafikAyar gr in Grafikler) gr.Hacim = false;
                AyarSurumu = 3;
            }
            // When Master.A() is true, the server list is rebuilt from Master.fyb and the built-in
            // entries below are skipped. Example: with fyb = [X, Y] and a kept list [Y], X is
            // inserted at index min(0, 1) = 0 and Y already exists, giving [X, Y].
            if (Master.A()) {
                Sunucular.RemoveAll(s => !Master.A(s.Ad));
                for (int i = 0; i < Master.fyb.Count; i++) {
                    TSunucu h = Master.fyb[i];
                    // Math.Min keeps the insert index in range, so a short list gets the entry
                    // appended at its end instead of Insert throwing.
                    if (!Sunucular.Exists(delegate(TSunucu x){ return x.Ad == h.Ad;})) Sunucular.Insert(System.Math.Min(i, Sunucular.Count), h);
                }
                // If Master.A rejects SonSunucu, it falls back to the first fyb entry; with an
                // empty fyb it is left unchanged.
                if (!Master.A(SonSunucu) && Master.fyb.Count > 0) SonSunucu = Master.fyb[0].Ad;
                return;
            }
            // Places the two built-in servers at the front. The second Insert uses index 1, which
            // is valid because the list holds at least one entry after the first check.
            if (!Sunucular.Exists(delegate(TSunucu s){ return s.Ad == Str.aEq();})) Sunucular.Insert(0, new TSunucu { Ad = Str.aEq(), Url = Str.aet(), Tur = Str.Tw(), Kurum = Str.ZG() });
            if (!Sunucular.Exists(delegate(TSunucu s){ return s.Ad == Str.aeU();})) Sunucular.Insert(1, new TSunucu { Ad = Str.aeU(), Url = Str.aet(), Tur = Str.GetString166(), Kurum = Str.ZG() });
        }
        /// <summary>
        /// The server name must match exactly while the email match ignores case. Returns null when
        /// no account matches.
        /// </summary>
        public THesap FindAccount(string sunucuAd, string email) { return Hesaplar.Find(delegate(THesap h){ return h.SunucuAd == sunucuAd && string.Equals(h.Email, email, StringComparison.OrdinalIgnoreCase); }); }
        /// <summary>
        /// New accounts are inserted at the front of Hesaplar. A null parola keeps the stored
        /// password, an empty one clears it through the Parola setter, and an empty hesapNo keeps
        /// the existing number.
        /// </summary>
        public void UpsertAccount(string sunucuAd, string email, string parola, string hesapNo) {
            THesap h = FindAccount(sunucuAd, email);
            if (h == null) { h = new THesap { SunucuAd = sunucuAd, Email = email }; Hesaplar.Insert(0, h); }
            if (parola != null) h.Parola = parola;
            if (!string.IsNullOrEmpty(hesapNo)) h.HesapNo = hesapNo;
        }
        public static string Klasor {
            get {
                string test = Environment.GetEnvironmentVariable(Str.aeR());
                if (!string.IsNullOrEmpty(test)) return test; // test örneği kendi kökünde çalışır
                // Without the override, the folder sits under the user's roaming ApplicationData.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Master.c);
            }
        }
        /// <summary>
        /// Full path of the settings file. Load and Save both use it, so changing Klasor moves both
        /// the read and the write.
        /// </summary>
        static string Yol { get { return Path.Combine(Klasor, Str.aer()); } }
        public static string YolGoster { get { return Yol; } }
        /// <summary>
        /// Any read or parse error is swallowed and yields a fresh default object, so a damaged
        /// file is overwritten on the next Save; a file that cannot be read is not, since that
        /// object never saves. Deserialize can also return null, which leads to the same default
        /// path.
        /// </summary>
        public static TAyar Load() {
            // Example: a file locked by another process throws IOException, so the returned
            // default never saves. A missing file skips the read and yields a default that does
            // save.
            bool okunamadi = false;
            try {
                // CleanUp gets the raw text because its marker checks look at the JSON, not at the
                // objects. It must run before ApplyDefaults, whose Ad lookups assume nulls are
                // gone.
                if (File.Exists(Yol)) { string c = File.ReadAllText(Yol); TAyar ayar = TAyar.js.Deserialize<TAyar>(c); if (ayar!=null) { ayar.CleanUp(c); ayar.ApplyDefaults(); return ayar; } } } catch (IOException) { okunamadi = true; } catch { }
            TAyar yeni = new TAyar { okunamadi = okunamadi }; yeni.ApplyDefaults(); return yeni;
        }
        /// <summary>
        /// JavaScriptSerializer writes public members only, so the private okunamadi flag is not
        /// stored. Write errors are swallowed without being reported.
        /// </summary>
        public void Save() { if (SinamaModu || okunamadi) return; try { Directory.CreateDirectory(Klasor); File.WriteAllText(Yol, TAyar.js.Serialize(this)); } catch { } }
    }
}

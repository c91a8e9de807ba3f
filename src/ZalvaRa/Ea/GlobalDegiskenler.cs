/*
 * Keeps a process-wide, case-sensitive table of named doubles with last-access stamps, guarded by
 * one lock and loaded lazily from globals.json in TAyar.Klasor. Each mutating call loads first,
 * changes the table, saves the non-temporary entries, releases the lock, and only then raises
 * Degisti. When Uzak is set, almost every member forwards to it and leaves the local table
 * untouched; Liste always reads the local table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using ZalvaRa.Terminal;

namespace ZalvaRa.Ea
{
    public static class GlobalDegiskenler
    {
        /// <summary>
        /// 4 × 7 × 24 × 3600 × 1000 = 2,419,200,000 ms, which is above int.MaxValue, so the 4L
        /// keeps the arithmetic in long.
        /// </summary>
        const long DortHafta = 4L * 7 * 24 * 3600 * 1000;
        static readonly Dictionary<string, Deger> degerler =
            new Dictionary<string, Deger>(StringComparer.Ordinal);
        static readonly object kilit = new object();
        static bool yuklendi;
        public class Deger { public double Number; public long ErisimMs; public bool Gecici; }
        internal static KumGlobalGeri Uzak;

        public static event Action Degisti;
        static string Yol => Path.Combine(TAyar.Klasor, "globals.json");
        static long Simdi => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        static void Yukle()
        {
            // The flag is set only once the file is read or found missing, so an unreadable file
            // is tried again on the next access and nothing is saved until then; a malformed one
            // is read once and replaced by the next save.
            if (yuklendi) return;
            try
            {
                if (!File.Exists(Yol)) { yuklendi = true; return; }
                string metin = File.ReadAllText(Yol);
                yuklendi = true;
                var ham = new JavaScriptSerializer().Deserialize<Dictionary<string, Deger>>(metin);
                if (ham != null)
                    foreach (var kv in ham)
                        if (Simdi - kv.Value.ErisimMs < DortHafta && !degerler.ContainsKey(kv.Key)) degerler[kv.Key] = kv.Value;
            }
            catch { }
        }
        static void Kaydet()
        {
            // Nothing is written in SinamaModu or before a load has succeeded, so an unread file
            // is never overwritten with a partial table.
            if (TAyar.SinamaModu || !yuklendi) return;
            try
            {
                Directory.CreateDirectory(TAyar.Klasor);
                // Temporary entries stay in memory only and are dropped from every save.
                var kalici = degerler.Where(kv => !kv.Value.Gecici)
                              .ToDictionary(kv => kv.Key, kv => kv.Value);
                File.WriteAllText(Yol, new JavaScriptSerializer().Serialize(kalici));
            }
            catch { }
        }
        static void Bildir()
        {
            // Copying the event to a local avoids a race with unsubscription. A throwing handler
            // is swallowed, so the change still counts.
            var e = Degisti; if (e != null) { try { e(); } catch { } }
        }
        // Adlar en fazla 63 karakter tutulur.
        static string Ad(string ad) => (ad ?? "").Length > 63 ? ad.Substring(0, 63) : ad ?? "";

        public static long Ayarla(string ad, double v)
        {
            // The remote path skips local truncation and the empty-name check.
            var u = Uzak; if (u != null) return u.Ayarla(ad, v);
            ad = Ad(ad);
            if (ad.Length == 0) return 0;
            lock (kilit)
            {
                Yukle();
                Deger g;
                // An existing temporary entry keeps its Gecici flag, so setting it does not make
                // it persistent.
                if (!degerler.TryGetValue(ad, out g)) degerler[ad] = g = new Deger();
                g.Number = v; g.ErisimMs = Simdi; Kaydet();
            }
            Bildir();
            // This is a fresh clock reading taken after notification and may differ slightly from
            // the stored stamp.
            return Simdi;
        }

        public static bool TryGet(string ad, out double v)
        {
            var u = Uzak;
            if (u != null) { var r = u.Al(ad); v = r != null ? r[0] : 0; return r != null; }
            lock (kilit)
            {
                Yukle();
                Deger g;
                // Reading refreshes ErisimMs without saving, so the new stamp reaches disk only
                // with the next save.
                if (degerler.TryGetValue(ad ?? "", out g)) { v = g.Number; g.ErisimMs = Simdi; return true; }
            }
            v = 0; return false;
        }

        public static bool Var(string ad) { var u = Uzak; if (u != null) return u.Var(ad); lock (kilit) { Yukle(); return degerler.ContainsKey(ad ?? ""); } }

        public static long Zaman(string ad) { var u = Uzak; if (u != null) return u.Zaman(ad); lock (kilit) { Yukle(); Deger g; return degerler.TryGetValue(ad ?? "", out g) ? g.ErisimMs : 0; } }

        public static bool Remove(string ad)
        {
            var u = Uzak; if (u != null) return u.Sil(ad);
            bool ok; lock (kilit) { Yukle(); ok = degerler.Remove(ad ?? ""); if (ok) Kaydet(); }
            if (ok) Bildir();
            return ok;
        }

        public static int HepsiniSil(string onek)
        {
            var u = Uzak; if (u != null) return u.HepsiniSil(onek);
            int n; lock (kilit)
            {
                Yukle();
                // A null or empty prefix matches every key, clearing the whole table.
                var kes = degerler.Keys.Where(k => string.IsNullOrEmpty(onek) || k.StartsWith(onek, StringComparison.Ordinal)).ToList();
                foreach (var kv in kes) degerler.Remove(kv);
                n = kes.Count; if (n > 0) Kaydet();
            }
            if (n > 0) Bildir();
            return n;
        }

        public static int Toplam { get { var u = Uzak; if (u != null) return u.Toplam(); lock (kilit) { Yukle(); return degerler.Count; } } }

        /// <summary>
        /// Every call sorts all keys, so walking indices 0 to n−1 costs a sort per step. An
        /// out-of-range index returns an empty string.
        /// </summary>
        public static string Isim(int i) { var u = Uzak; if (u != null) return u.Isim(i); lock (kilit) { Yukle(); var s = degerler.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList(); return i >= 0 && i < s.Count ? s[i] : ""; } }

        // Ad zaten varsa dokunulmaz; yoksa diske yazılmayan geçici bir değer açılır.
        public static bool Gecici(string ad)
        {
            var u = Uzak; if (u != null) return u.Gecici(ad);
            ad = Ad(ad);
            if (ad.Length == 0) return false;
            // Returns true both when the name already existed and when it was created, but
            // notifies only on creation.
            lock (kilit) { Yukle(); if (degerler.ContainsKey(ad)) return true; degerler[ad] = new Deger { Gecici = true, ErisimMs = Simdi }; }
            Bildir();
            return true;
        }

        // Yalnız mevcut değer beklenenle eşleşirse yazar.
        public static bool KosulluAyarla(string ad, double v, double beklenen)
        {
            var u = Uzak; if (u != null) return u.KosulluAyarla(ad, v, beklenen);
            bool ok = false;
            lock (kilit)
            {
                Yukle();
                Deger g;
                // Exact == comparison means a missing name or NaN never matches.
                if (degerler.TryGetValue(ad ?? "", out g) && g.Number == beklenen) { g.Number = v; g.ErisimMs = Simdi; Kaydet(); ok = true; }
            }
            if (ok) Bildir();
            return ok;
        }

        /// <summary>
        /// Loading first is needed because Kaydet refuses to write until the flag is set.
        /// </summary>
        public static void Diske() { var u = Uzak; if (u != null) { u.Diske(); return; } lock (kilit) { Yukle(); Kaydet(); } }

        public static List<KeyValuePair<string, Deger>> Liste()
        {
            lock (kilit)
            {
                Yukle();
                // Copies of each Deger are returned, so callers can read them outside the lock
                // without touching the shared entries.
                return degerler.OrderBy(kv => kv.Key, StringComparer.Ordinal)
                        .Select(kv => new KeyValuePair<string, Deger>(kv.Key,
                            new Deger { Number = kv.Value.Number, ErisimMs = kv.Value.ErisimMs, Gecici = kv.Value.Gecici }))
                        .ToList();
            }
        }
    }
}

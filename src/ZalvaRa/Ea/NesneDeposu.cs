/*
 * Stores chart objects as PNesne records, each holding coordinate arrays and integer, double and
 * string properties keyed by property and modifier. NesneDeposu keeps the records in insertion
 * order and indexes them by exact, case-sensitive name. Every add, remove or Degisti call bumps a
 * version counter. DegistiyseAl hands out a copied array only when that counter has moved since
 * its previous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaRa.Ea
{
    [Serializable]
    public sealed class PNesne
    {
        public string Ad = "";
        public int Tur;                                  // OBJ_*
        public int Pencere;
        public int Dil = 5;
        public long[] T = new long[5];
        public double[] P = new double[5];
        public Dictionary<long, long> I = new Dictionary<long, long>();
        public Dictionary<long, double> D = new Dictionary<long, double>();
        public Dictionary<long, string> S = new Dictionary<long, string>();
        public long Olusturma;
        public bool Kullanici;                           // kullanıcının el yapımı

        /// <summary>Format.Md 6.</summary>
        public static long Anahtar(int prop, int mod) { return (long)prop * 1000 + mod; }

        /// <summary>
        /// Checks only modifier 0, across all three maps; keys come from Anahtar as prop*1000+mod,
        /// so prop 1034 with mod 2 is key 1034002.
        /// </summary>
        public bool Var(int prop) { return I.ContainsKey(Anahtar(prop, 0)) || D.ContainsKey(Anahtar(prop, 0)) || S.ContainsKey(Anahtar(prop, 0)); }
        public long Int(int prop, long vars) { long v; return I.TryGetValue(Anahtar(prop, 0), out v) ? v : vars; }
        public long Int(int prop, int mod, long vars) { long v; return I.TryGetValue(Anahtar(prop, mod), out v) ? v : vars; }
        public double Dbl(int prop, int mod, double vars) { double v; return D.TryGetValue(Anahtar(prop, mod), out v) ? v : vars; }
        public string Str(int prop, string vars) { string v; return S.TryGetValue(Anahtar(prop, 0), out v) ? v : vars; }
        public string Str(int prop, int mod, string vars) { string v; return S.TryGetValue(Anahtar(prop, mod), out v) ? v : vars; }
    }

    public sealed class NesneDeposu
    {
        readonly List<PNesne> sira = new List<PNesne>();
        readonly Dictionary<string, PNesne> adla = new Dictionary<string, PNesne>(StringComparer.Ordinal);
        /// <summary>
        /// gonderilen starts at -1, so the first DegistiyseAl always returns a snapshot, even an
        /// empty one.
        /// </summary>
        int surum, gonderilen = -1;

        public void Degisti() { surum++; }                       // Format.Md 18.3

        public PNesne Bul(string ad)
        {
            if (ad == null) return null;
            PNesne n; return adla.TryGetValue(ad, out n) ? n : null;
        }

        /// <summary>
        /// A duplicate name stays twice in sira while adla points only to the newest, which Sil
        /// then removes.
        /// </summary>
        public void Ekle(PNesne n) { sira.Add(n); adla[n.Ad] = n; surum++; }

        public bool Sil(string ad)
        {
            var n = Bul(ad); if (n == null) return false;
            sira.Remove(n); adla.Remove(ad); surum++; return true;
        }

        public int SilHepsi(Func<PNesne, bool> f)
        {
            // Matches are copied with ToList first, so removing them does not alter sira during
            // enumeration.
            var h = sira.Where(f).ToList();
            foreach (var n in h) { sira.Remove(n); adla.Remove(n.Ad); }
            if (h.Count > 0) surum++;
            return h.Count;
        }

        /// <summary>
        /// Returns the live list, not a copy; changes made through it do not bump surum.
        /// </summary>
        public IList<PNesne> Liste { get { return sira; } }

        /// <summary>Format.Md 18.3 — değiştiyse anlık görüntü döndürür, aksi hâlde null.</summary>
        public PNesne[] DegistiyseAl()
        {
            if (surum == gonderilen) return null;
            gonderilen = surum; return sira.ToArray();
        }
    }
}

using System;
using System.Collections;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// MQL dinamik dizisi. Öğeler hep en eskiden en yeniye saklanır (Ham); AsSeries yalnızca
    /// indeksi tersine çevirir, yani [0] en yeni öğedir. Sabit diziler (tampon ya da sabit
    /// boyutlu bildirim) ArrayResize ile büyümez; terminal onları Boyutla ile boyutlar.
    /// </summary>
    public class MqlArray<T> : IMqlDizi
    {
        private T[] dizi;
        public bool AsSeries;
        public bool Sabit;

        public MqlArray() : this(0) { }
        public MqlArray(int n) { dizi = new T[Math.Max(0, n)]; }

        public int Length { get { return dizi.Length; } }

        /// <summary>Sıra dışı bir indeks dizinin sınırını aşar ve IndexOutOfRangeException atar.</summary>
        public T this[int i]
        {
            get { return dizi[AsSeries ? dizi.Length - 1 - i : i]; }
            set { dizi[AsSeries ? dizi.Length - 1 - i : i] = value; }
        }

        /// <summary>Saklanan dizinin kendisi (en eski önce); yazılan değer diziye geçer.</summary>
        public T[] Ham() { return dizi; }

        public void HamYaz(int i, T v) { dizi[i] = v; }

        /// <summary>Yeni boyut; var olan öğeler korunur, yeniler varsayılan değerdedir.</summary>
        public void Resize(int n) { Array.Resize(ref dizi, Math.Max(0, n)); }

        /// <summary>
        /// n öğeye boyutlar ve yeni eklenen öğeleri (hepsi true ise tümünü) bos ile doldurur.
        /// </summary>
        public void Boyutla(int n, T bos, bool hepsi)
        {
            int eski = hepsi ? 0 : Math.Min(dizi.Length, Math.Max(0, n));
            Resize(n);
            for (int i = eski; i < dizi.Length; i++) dizi[i] = bos;
        }

        /// <summary>Öğe ataması: iç içe diziler kopyalanır, diğerleri olduğu gibi geçer.</summary>
        public static T OgeKopya(T v)
        {
            var d = v as IMqlDizi;
            return d != null ? (T)d.KopyaNesne() : v;
        }

        public object KopyaNesne()
        {
            var k = new MqlArray<T>(dizi.Length) { AsSeries = AsSeries };
            for (int i = 0; i < dizi.Length; i++) k.dizi[i] = OgeKopya(dizi[i]);
            return k;
        }

        public IEnumerable Ogeler() { return dizi; }
    }
}

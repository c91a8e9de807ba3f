using System;
using System.Collections.Generic;
using System.Drawing;
using ZalvaRa.Ea;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Özel göstergenin (ya da tanıtımın) kum alanından dönen sonucu. Hata doluysa geri kalanı
    /// anlamsızdır. Duz ile Etiketler veri penceresi için düzleştirilmiş değer dizileridir.
    /// </summary>
    [Serializable]
    public class OzelSonuc
    {
        public string Hata, Ad, KisaAd;
        public bool AltPencere;
        public int Basamak = -1;
        public double? Min, Max;
        public double[] Seviyeler = new double[0];
        public string[] SeviyeMetin = new string[0];
        public Color? SeviyeRenk;
        public int SeviyeStil, SeviyeKalinlik = 1;
        public List<OzelCizim> Cizimler = new List<OzelCizim>();
        public List<double[]> Duz = new List<double[]>();
        public List<string> Etiketler = new List<string>();
        public ProgramCikti Program;
        public PNesne[] Nesneler;
        /// <summary>Nesneler bir önceki sonuçtakilerle aynı; yeniden çizmeye gerek yok.</summary>
        public bool NesneAyni;
        /// <summary>Program çıktısı grafiğe uygulandı (terminal tarafında işaretlenir).</summary>
        public bool ProgramIslendi;
    }

    /// <summary>
    /// Bir çizim (plot): Tur çizim türü (DRAW_*), V değer dizileri (türün veri sayısı kadar),
    /// RenkIdx renkli türlerde çubuk başına Renkler içindeki indeks.
    /// </summary>
    [Serializable]
    public class OzelCizim
    {
        public int Tur, Stil, Kalinlik = 1, Ok, OkKaydir, Kaydirma, Indeks;
        public string Etiket;
        public Color[] Renkler;
        public double[][] V;
        public double[] RenkIdx;
    }

    /// <summary>OzelCizim.Tur değerleri.</summary>
    public static class OzelCizimTur
    {
        /// <summary>Çizilmeyen (DRAW_NONE) çizim.</summary>
        public const int yok = 0;
    }
}

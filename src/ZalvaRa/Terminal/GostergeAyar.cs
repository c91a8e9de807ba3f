using System.Collections.Generic;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Grafikteki bir göstergenin kaydedilen ayarları (GrafikAyar.Gostergeler), JavaScriptSerializer
    /// ile okunur ve yazılır. Renkler ARGB tamsayı; "ozel" türünde Dosya programın adı, Girdiler
    /// onun girdileridir.
    /// </summary>
    public class GostergeAyar
    {
        public string Tur, Yontem = "sma", Fiyat, Dosya;
        public int Periyot, Periyot2, Periyot3, Kaydirma;
        public double Sapma, Adim, Maks;
        public int Renk, Renk2, Renk3;
        public int Kalinlik = 1;
        public int? YaziRenk;
        /// <summary>Çizim başına renk, kalınlık ve stil; null ya da 0 olan öğe programın değerini korur.</summary>
        public int[] CizimRenk, CizimKalinlik, CizimStil;
        /// <summary>Kullanıcının seviyeleri; null ise programınkiler.</summary>
        public double[] Seviyeler;
        public Dictionary<string, string> Girdiler;
        /// <summary>Göstergenin gizlendiği zaman dilimleri; null ise hepsinde görünür.</summary>
        public string[] GizliTf;
        /// <summary>Alt pencerenin göreli yüksekliği; 0 ise eşit bölünür.</summary>
        public double PencereAgirlik;
    }
}

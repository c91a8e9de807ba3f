using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Grafik nesnesinin kaydedilen ayarları (GrafikAyar.Nesneler). JavaScriptSerializer okur ve
    /// yazar, ayar penceresi de alanları yansımayla geri kopyalar: hepsi açık alan olarak durur.
    /// </summary>
    public class NesneAyar
    {
        /// <summary>Yeni fibo nesnelerine uygulanan şablon; null ise şablon yok.</summary>
        public static NesneAyar FiboSablon;
        /// <summary>Ayar penceresi şablonu kaydettiğinde çağrılır.</summary>
        public static Action<NesneAyar> FiboSablonKaydet;
        /// <summary>Fibo seviyeleri yüzde olarak; FiboSeviye boşken bunlar kullanılır.</summary>
        public static readonly double[] FiboSeviyeleri = { 0, 23.6, 38.2, 50, 61.8, 100, 161.8 };
        /// <summary>Fibo zaman bölgeleri, çubuk sayısı olarak.</summary>
        public static readonly List<double> FiboZamanSeviye = new List<double> { 0, 1, 2, 3, 5, 8, 13, 21, 34, 55, 89 };

        public string Tur, Ad, Metin, Aciklama;
        public long T1, T2, T3;
        public double P1, P2, P3;
        /// <summary>Dördüncü ve beşinci bağlantı noktaları (ms ve fiyat); yoksa null.</summary>
        public long[] TEk;
        public double[] PEk;
        /// <summary>Programın nesnelerindeki gibi kırmızı (MQL renk 255); saydam nesne çizilmez.</summary>
        public int Renk = System.Drawing.Color.Red.ToArgb();
        public int Stil;
        public int Kalinlik = 1;
        public bool ArkaPlan, UcKose, SagaUzat;
        /// <summary>Standart sapma kanalının sapma çarpanı.</summary>
        public double Deger = 1;
        public int? YaziRenk;
        /// <summary>Piksel konumlu nesnelerin yeri ve boyu.</summary>
        public int EX, EY, EW, EH;

        public double[] FiboSeviye;
        public string[] FiboAciklama;
        /// <summary>Seviye etiketinin yeri: 0 sol, 1 orta, 2 sağ.</summary>
        public int FiboEtiket;
        /// <summary>Bit 2 sola, bit 1 sağa uzatır.</summary>
        public int FiboUzat = 1;
        public int? CaprazRenk;
        public int? SeviyeRenk;
        public int SeviyeStil;
        public int SeviyeKalinlik = 1;

        public string CizgiMetni;
        public int CizgiMetinDikey, CizgiMetinYatay;
        public int CizgiMetinBoyut = 12;
        public bool CizgiMetinKalin, CizgiMetinItalik, CizgiMetinNoktaliCizgi, CizgiMetinArkaPlan;
        public int CizgiMetniRenk;
        public int? CizgiMetinRenk;

        /// <summary>Çizilen seviyeler: kendi seviyeleri, yoksa varsayılanlar.</summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public double[] FiboKullan
        {
            get { return FiboSeviye != null && FiboSeviye.Length > 0 ? FiboSeviye : FiboSeviyeleri; }
        }

        /// <summary>Açıklaması olmayan seviyenin adı, örn. 61.8.</summary>
        public static string LevelName(double seviye)
        {
            return seviye.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>Çizgi metni taşıyabilen türler: dikey, yatay, trend ve açılı trend çizgisi.</summary>
        public static bool SupportsLineText(string tur)
        {
            return tur != null && (tur == Resources.StringTable.GetString119() || tur == Resources.StringTable.GetString120()
                || tur == Resources.StringTable.GetString121() || tur == Resources.StringTable.GetString122());
        }

        /// <summary>Bir seviyenin etiketi: açıklaması (yoksa seviyesi) ve fiyatı.</summary>
        public string FormatLevelLabel(int indeks, double seviye, string fiyat)
        {
            string ad = FiboAciklama != null && indeks >= 0 && indeks < FiboAciklama.Length && !string.IsNullOrEmpty(FiboAciklama[indeks])
                ? FiboAciklama[indeks] : LevelName(seviye);
            return string.IsNullOrEmpty(fiyat) ? ad : ad + " (" + fiyat + ")";
        }

        /// <summary>Derin kopya: diziler de kopyalanır.</summary>
        public NesneAyar Clone()
        {
            var k = (NesneAyar)MemberwiseClone();
            if (TEk != null) k.TEk = (long[])TEk.Clone();
            if (PEk != null) k.PEk = (double[])PEk.Clone();
            if (FiboSeviye != null) k.FiboSeviye = (double[])FiboSeviye.Clone();
            if (FiboAciklama != null) k.FiboAciklama = (string[])FiboAciklama.Clone();
            return k;
        }

        /// <summary>
        /// Şablonun görünüş ayarlarını (renk, çizgi, seviyeler, etiket, uzatma) bu nesneye kopyalar;
        /// konum, ad ve metin nesnenin kendisinde kalır. Null şablon hiçbir şey değiştirmez.
        /// </summary>
        public void ApplyTemplate(NesneAyar sablon)
        {
            if (sablon == null) return;
            Renk = sablon.Renk; Stil = sablon.Stil; Kalinlik = sablon.Kalinlik;
            FiboSeviye = sablon.FiboSeviye == null ? null : (double[])sablon.FiboSeviye.Clone();
            FiboAciklama = sablon.FiboAciklama == null ? null : (string[])sablon.FiboAciklama.Clone();
            FiboEtiket = sablon.FiboEtiket; FiboUzat = sablon.FiboUzat; CaprazRenk = sablon.CaprazRenk;
            SeviyeRenk = sablon.SeviyeRenk; SeviyeStil = sablon.SeviyeStil; SeviyeKalinlik = sablon.SeviyeKalinlik;
            YaziRenk = sablon.YaziRenk; ArkaPlan = sablon.ArkaPlan;
        }
    }
}

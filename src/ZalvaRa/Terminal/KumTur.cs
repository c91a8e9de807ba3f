using System;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Crosses the sandbox boundary by value, so every field type must also be serializable.
    /// </summary>
    [Serializable]
    public sealed class KumEaVeri
    {
        public SembolAnlik Symbol;
        public HesapAnlik Hesap;
        public bool IslemIzni;
        /// <summary>StartIndex indisten itibaren yeni (veya güncellenen) mumlar.</summary>
        public Candle[] Candles;
        /// <summary>
        /// Index in the robot's candle list where Candles starts; 0 means a full reload.
        /// </summary>
        public int StartIndex;
        /// <summary>İşlem sonrası beklenen toplam mum sayısı; tutmuyorsa alt süreç atlar.</summary>
        public int BarCount;
        public bool Sifirla;
        public GrafikAnlik Grafik;
    }

    [Serializable]
    public sealed class KumEaSonuc
    {
        /// <summary>
        /// Int result handed back to the terminal from the sandboxed run.
        /// </summary>
        public int Deger;
        public string Hata;
        public bool TamVeri;
        public PNesne[] Nesneler;
        public ProgramCikti Program;
    }
}

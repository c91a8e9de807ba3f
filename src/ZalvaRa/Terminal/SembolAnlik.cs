using System;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Sembolün bir andaki hali, programlara ve kum alanına değerle geçer: Kod aracı kurum kodu,
    /// Ad görünen ad, Tf zaman dilimi, Fp basamak, Cs sözleşme büyüklüğü, Zaman son fiyatın Unix ms'si.
    /// </summary>
    [Serializable]
    public class SembolAnlik
    {
        public string Kod, Ad, Tf;
        public int Fp;
        public double Bid, Ask, Cs, MinLot, MaxLot;
        public long Zaman;
    }
}

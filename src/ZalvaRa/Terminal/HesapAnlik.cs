using System;
using System.Collections.Generic;
using ZalvaRa.Ea;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Hesabın bir andaki hali, programlara ve kum alanına değerle geçer. HedgeBrut sembol başına
    /// {alış, satış} brüt lot, HedgeOran sembol başına hedge marj oranıdır. Imza değişince
    /// programlara OnTrade gider.
    /// </summary>
    [Serializable]
    public class HesapAnlik
    {
        public double Bakiye, Varlik, Marj, Serbest;
        public string ParaBirimi, Login;
        public Position[] Pozisyonlar = new Position[0];
        public Order[] Emirler = new Order[0];
        public Dictionary<string, double[]> HedgeBrut = new Dictionary<string, double[]>();
        public Dictionary<string, double> HedgeOran = new Dictionary<string, double>();
        public string Imza;
    }
}

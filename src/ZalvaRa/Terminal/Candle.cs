using System;

namespace ZalvaRa.Terminal
{
    /// <summary>
    /// Bir mum: Ts açılış zamanı (Unix ms), OHLC ve hacim. Kum alanına değerle geçer.
    /// </summary>
    [Serializable]
    public class Candle
    {
        public long Ts;
        public double O, H, L, C;
        public long V;
    }
}

using System;

namespace ZalvaRa.Ea
{
    /// <summary>
    /// MQL4 fiyat serisi (Open[i], Close[i]...): i kaydırmadır, 0 en yeni çubuk. Her okuma
    /// okuyucuyu o anki çubuklarla çağırır.
    /// </summary>
    public sealed class Mql4Seri
    {
        private readonly Func<int, double> oku;
        private readonly Func<int> adet;

        public Mql4Seri(Func<int, double> oku, Func<int> adet) { this.oku = oku; this.adet = adet; }

        public double this[int kaydirma] { get { return oku(kaydirma); } }

        public int Length { get { return adet(); } }
    }

    /// <summary>MQL4 tamsayı serisi (Time[i], Volume[i]).</summary>
    public sealed class Mql4SeriL
    {
        private readonly Func<int, long> oku;

        public Mql4SeriL(Func<int, long> oku) { this.oku = oku; }

        public long this[int kaydirma] { get { return oku(kaydirma); } }
    }
}

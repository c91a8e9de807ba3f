/*
 * Holds a set of chart values as plain public fields with no behavior of its own; the class is
 * sealed and marked Serializable, so every field, including the PNesne array, is part of its
 * serialized form.
 */
using System;

namespace ZalvaRa.Ea
{
    [Serializable]
    public sealed class GrafikAnlik
    {
        public int Genislik;
        public int Yukseklik;
        public int BarSayisi;
        public int SagIndeks;
        public int Aralik;
        public double SagX;
        public double FiyatMin;
        public double FiyatMax;
        public bool Log;
        public int Mod;
        public int Olcek;
        public bool Izgara;
        public bool Hacim;
        public bool AskCizgi;
        public bool BidCizgi;
        public bool Donem;
        public bool OtoKaydir;
        public bool Kaydirma;
        public bool Ohlc;
        public bool OnPlan;
        public double KaydirmaOran;
        public int ZamanBas;
        /// <summary>
        /// Array fields start empty rather than null, so a new instance can be iterated without
        /// null checks; UstBosluk defaults to 4 and PeriyotSn to 3600.
        /// </summary>
        public int UstBosluk = 4;
        public int[] AltUst = new int[0];
        public int[] AltYukseklik = new int[0];
        public double[] AltMin = new double[0];
        public double[] AltMax = new double[0];
        public int[] Renk = new int[0];
        public string Yorum = "";
        public long[] Zamanlar = new long[0];
        public long PeriyotSn = 3600L;
        public PNesne[] Kullanici = new PNesne[0];
    }
}

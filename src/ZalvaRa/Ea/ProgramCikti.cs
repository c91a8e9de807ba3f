/*
 * Declares four sealed, serializable data classes made only of public fields. ProgramCikti bundles
 * arrays of PNesne, PKaynak and GrafikOlayi with strings and flags, and PKaynak carries an int
 * pixel array plus its ImageText entries.
 */
using System;

namespace ZalvaRa.Ea
{
    [Serializable]
    public sealed class GrafikOlayi
    {
        public int Id;
        public long Updater;
        public double D;
        public string S = "";
    }

    [Serializable]
    public sealed class ProgramCikti
    {
        public PNesne[] Nesneler;
        public bool Degisti;
        public int Istek;
        public string Yorum;
        public string Hata;
        public string SembolIstek;
        public string TfIstek;
        public PKaynak[] Kaynaklar;
        /// <summary>
        /// These arrays start empty, while Nesneler and Kaynaklar have no initializer and stay null
        /// until assigned.
        /// </summary>
        public double[][] Ayar = new double[0][];
        public GrafikOlayi[] Giden = new GrafikOlayi[0];
        public PNesne[] KullaniciYaz = new PNesne[0];
        public string[] KullaniciSil = new string[0];
    }

    [Serializable]
    public sealed class ImageText
    {
        public int X;
        public int Y;
        public int Hiza;
        public int Renk;
        public int Kalin;
        public double Aci;
        public string Metin = "";
        /// <summary>
        /// A new ImageText defaults to font Arial at size 10 with empty text.
        /// </summary>
        public string Font = "Arial";
        public int Boyut = 10;
    }

    [Serializable]
    public sealed class PKaynak
    {
        public int W;
        public int H;
        public int Bicim;
        public int[] Piksel;
        public bool Sil;
        public string Ad = "";
        public ImageText[] Yazilar = new ImageText[0];
    }
}

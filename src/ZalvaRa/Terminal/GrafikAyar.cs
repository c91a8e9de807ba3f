/*
 * Holds chart colors and per-chart settings. GrafikRenk stores one packed ARGB int per chart
 * element and builds one of three preset schemes by name; GrafikAyar is a plain settings bag with
 * defaults, whose Renk field holds such a scheme.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalvaRa.Terminal
{
    public class GrafikRenk
    {
        /// <summary>
        /// Each value is a Color.ToArgb code; PriceChartControl turns them back with
        /// Color.FromArgb, so alpha travels with the color.
        /// </summary>
        public int Zemin, OnPlan, Izgara, CubukYukari, CubukAsagi,
                   BogaMum, AyiMum, Cizgi, Hacim, BidCizgi,
                   AskCizgi, StopSeviye;

        static int Argb(Color renk) { return renk.ToArgb(); }

        /// <summary>
        /// Compares ad with two scheme names; any other value, null included, gets the
        /// black-background scheme. Each call returns a new instance, so callers may change it
        /// without affecting others.
        /// </summary>
        public static GrafikRenk FromName(string ad)
        {
            if (ad == Resources.StringTable.WW())
            {
                return new GrafikRenk
                {
                    Zemin = Argb(Color.White), OnPlan = Argb(Color.Black),
                    Izgara = Argb(Color.Silver),
                    CubukYukari = Argb(Color.Black), CubukAsagi = Argb(Color.Black),
                    BogaMum = Argb(Color.White), AyiMum = Argb(Color.Black),
                    Cizgi = Argb(Color.Black), Hacim = Argb(Color.Green),
                    BidCizgi = Argb(Color.Silver), AskCizgi = Argb(Color.Red),
                    StopSeviye = Argb(Color.Red)
                };
            }
            if (ad == Resources.StringTable.Ww())
            {
                return new GrafikRenk
                {
                    Zemin = Argb(Color.White), OnPlan = Argb(Color.Black),
                    Izgara = Argb(Color.LightGray),
                    CubukYukari = Argb(Color.FromArgb(0, 120, 0)),
                    CubukAsagi = Argb(Color.FromArgb(200, 0, 0)),
                    BogaMum = Argb(Color.FromArgb(38, 166, 91)),
                    AyiMum = Argb(Color.FromArgb(222, 58, 58)),
                    Cizgi = Argb(Color.RoyalBlue),
                    Hacim = Argb(Color.FromArgb(0, 150, 0)),
                    BidCizgi = Argb(Color.Gray), AskCizgi = Argb(Color.Red),
                    StopSeviye = Argb(Color.Red)
                };
            }
            return new GrafikRenk
            {
                Zemin = Argb(Color.Black), OnPlan = Argb(Color.White),
                Izgara = Argb(Color.LightSlateGray),
                CubukYukari = Argb(Color.Lime), CubukAsagi = Argb(Color.Lime),
                BogaMum = Argb(Color.Black), AyiMum = Argb(Color.White),
                Cizgi = Argb(Color.Lime), Hacim = Argb(Color.LimeGreen),
                BidCizgi = Argb(Color.LightSlateGray),
                AskCizgi = Argb(Color.Red), StopSeviye = Argb(Color.Red)
            };
        }

        /// <summary>
        /// The first entry, also GrafikAyar's default Sema, isn't tested in FromName, so unless it
        /// equals one of the other two names it yields the fallback scheme.
        /// </summary>
        public static readonly string[] Semalar = {
            Resources.StringTable.WX(), Resources.StringTable.WW(), Resources.StringTable.Ww()
        };

        /// <summary>
        /// All fields are ints, so the shallow copy is fully independent of the source.
        /// </summary>
        public GrafikRenk Clone() { return (GrafikRenk)MemberwiseClone(); }
    }

    public class GrafikAyar
    {
        public string Kod = Resources.StringTable.GetString18(), Tf = Resources.StringTable.FX(),
                      Tur = Resources.StringTable.GetString259();
        public string Sema = Resources.StringTable.WX();
        /// <summary>
        /// Starts null and is not derived from Sema anywhere in this class.
        /// </summary>
        public GrafikRenk Renk;
        public int Olcek = 2;
        public bool Hacim, AskCizgi, OHLC, DonemAyirici,
                    Log, OtoKaydir = true, Kaydirma = true,
                    Izgara = true, BidCizgi = true, IslemSeviyeleri = true,
                    Ticker = true;
        public double AnaAgirlik, KaydirmaOran = 0.1;
        /// <summary>
        /// These lists start empty rather than null, so callers can add without checking.
        /// </summary>
        public System.Collections.Generic.List<GostergeAyar> Gostergeler =
            new System.Collections.Generic.List<GostergeAyar>();
        public System.Collections.Generic.List<NesneAyar> Nesneler =
            new System.Collections.Generic.List<NesneAyar>();
        public UzmanAyar Uzman;
    }
}

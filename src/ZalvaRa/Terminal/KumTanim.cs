using System;

namespace ZalvaRa.Terminal
{
    /// <summary>Uzman ya da göstergenin kum alanından dönen tanımı.</summary>
    [Serializable]
    public class KumTanim
    {
        public OzelSonuc Meta;
        /// <summary>OnStart'ı olan betik.</summary>
        public bool Betik;
        public string Hakkinda, Surum;
        public KumGirdi[] Girdiler = new KumGirdi[0];
        /// <summary>Gösterge OnCalculate'in kısa biçimini (tek fiyat dizisi) kullanıyor.</summary>
        public bool Kisa;
    }

    /// <summary>
    /// Bir girdi: Alan alan adı, Ad görünen ad, Varsayilan metin olarak değer, Tur türün adı (enum,
    /// int, long ve double için ayar penceresinin denetlediği adlar; "bool", "string" ya da tip
    /// adı), Secenekler enum adları.
    /// </summary>
    [Serializable]
    public class KumGirdi
    {
        public string Alan, Ad, Varsayilan, Tur;
        public bool Statik;
        public string[] Secenekler = new string[0];
    }
}

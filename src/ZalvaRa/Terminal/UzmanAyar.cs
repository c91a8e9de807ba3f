using System.Collections.Generic;

namespace ZalvaRa.Terminal
{
    /// <summary>Uzman ayarlarının kaydedilmiş hali: EA/gösterge adı, girdiler ve algo izni.</summary>
    public class UzmanAyar
    {
        /// <summary>
        /// Name of the expert or indicator these saved settings apply to.
        /// </summary>
        public string Dosya = Resources.StringTable.GetString18();      // EA/gösterge adı
        /// <summary>
        /// Algorithmic trading is allowed by default.
        /// </summary>
        public bool AlgoIzin = true;
        public Dictionary<string, string> Girdiler = new Dictionary<string, string>();
    }
}

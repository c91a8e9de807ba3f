using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZalvaRa.Ea
{
    /// <summary>Çevrilmiş MQL sınıflarının üye nesneleri için yardımcılar.</summary>
    public static class MqlStructure
    {
        /// <summary>O an yıkılmakta olan nesneler; karşılıklı başvurular sonsuz döngüye girmesin.</summary>
        [ThreadStatic] private static HashSet<MqlBase> yikiliyor;

        /// <summary>
        /// Programın kendi sınıflarında tanımlı alanlardaki nesneleri (MqlBase) yıkar; MqlBase
        /// ve üst türlerinin alanlarına dokunmaz.
        /// </summary>
        public static void UyeleriYik(MqlBase o)
        {
            if (o == null) return;
            if (yikiliyor == null) yikiliyor = new HashSet<MqlBase>();
            if (!yikiliyor.Add(o)) return;
            try
            {
                for (var t = o.GetType(); t != null && t != typeof(MqlBase) && typeof(MqlBase).IsAssignableFrom(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var uye = f.GetValue(o) as MqlBase;
                        if (uye != null && uye != o) uye.DisposeMembers();
                    }
            }
            finally { yikiliyor.Remove(o); }
        }
    }
}

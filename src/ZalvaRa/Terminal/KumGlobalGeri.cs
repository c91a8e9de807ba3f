/*
 * Exposes the GlobalDegiskenler store to sandboxed callers in another application domain by
 * reference. Each member forwards to the matching store member and runs it under
 * PermissionRunner.RunUnrestricted, so the store is reached with full permission.
 */
using System;
using System.Collections.Generic;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace ZalvaRa.Terminal
{
    public sealed class KumGlobalGeri : MarshalByRefObject
    {
        public long Ayarla(string ad, double v) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Ayarla(ad, v)); }
        /// <summary>
        /// A double cannot be null, so the value comes wrapped in a one-element array, and a null
        /// result means the name was not found.
        /// </summary>
        public double[] Al(string ad)
        {
            return Charting.PermissionRunner.RunUnrestricted(() =>
            {
                double v;
                if (!GlobalDegiskenler.TryGet(ad, out v)) return null;
                return new double[] { v };
            });
        }
        public bool Var(string ad) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Var(ad)); }
        public long Zaman(string ad) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Zaman(ad)); }
        public bool Sil(string ad) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Remove(ad)); }
        public int HepsiniSil(string onek) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.HepsiniSil(onek)); }
        /// <summary>
        /// Toplam and Isim each assert separately, so the count is read in one elevated call and
        /// each name in another.
        /// </summary>
        public int Toplam() { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Toplam); }
        public string Isim(int i) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Isim(i)); }
        public bool Gecici(string ad) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Gecici(ad)); }
        public bool KosulluAyarla(string ad, double v, double b) { return Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.KosulluAyarla(ad, v, b)); }
        /// <summary>
        /// No arguments and no result; the store call runs inside the same assert as every other
        /// member.
        /// </summary>
        public void Diske() { Charting.PermissionRunner.RunUnrestricted(() => GlobalDegiskenler.Diske()); }
    }
}

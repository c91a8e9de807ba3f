/*
 * Runs expert code in a separate AppDomain whose only permission is execution. The domain is based
 * in a cache folder holding a copy of the bridge assembly. CacheFolder and GetOrCreateMotor both
 * go through one lock and build that folder lazily. GetOrCreateMotor creates the domain and a
 * KumMotor proxy inside it, then wires in the language, indicator resolver and global-variable
 * callbacks. Only after that does it publish the proxy. A timer pings the proxy every minute and
 * clears it on failure, so the next call builds a fresh domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace App
{
    public static class SandboxHost
    {
        static AppDomain kapi;
        /// <summary>
        /// Volatile so the timer callback can read it without taking the lock.
        /// </summary>
        static volatile KumMotor motor;
        static Timer kazanTimer;
        static readonly object kilit = new object();
        static string kum;
        public static string CacheFolder
        {
            get
            {
                lock (kilit)
                {
                    if (kum == null)
                    {
                        KumDirOlustur();
                    }
                    return kum;
                }
            }
        }
        static void KumDirOlustur()
        {
            string koprudll = typeof(ExpertBase).Assembly.Location;
            FileInfo fi = new FileInfo(koprudll);
            // The folder name includes the bridge assembly's size and last-write ticks, so a
            // rebuilt assembly gets a new folder.
            kum = Path.Combine(TAyar.Klasor, Resources.StringTable.GetSandboxRootName(), Resources.StringTable.GetSandboxFolderPrefix() + fi.Length + Resources.StringTable.GetSandboxFolderSeparator() + fi.LastWriteTimeUtc.Ticks);
            Directory.CreateDirectory(kum);
            string kopya = Path.Combine(kum, Path.GetFileName(koprudll));
            // The copy is refreshed when it is missing or its size differs from the source.
            if (!File.Exists(kopya) || new FileInfo(kopya).Length != fi.Length) File.Copy(koprudll, kopya, true);
            try
            {
                // Every sibling folder except the current one is removed as stale. Failures are
                // ignored.
                foreach (string u in Directory.GetDirectories(Path.Combine(TAyar.Klasor, Resources.StringTable.GetSandboxRootName())))
                    if (!string.Equals(u, kum, StringComparison.OrdinalIgnoreCase))
                        try { Directory.Delete(u, true); } catch { /* kilitliyse sonraki geçişte */ }
            }
            catch { }
            try { foreach (string c in Directory.GetFiles(kum, Resources.StringTable.GetStaleDllPattern())) try { File.Delete(c); } catch { } } catch { }
        }
        public static KumMotor GetOrCreateMotor()
        {
            lock (kilit)
            {
                if (motor != null) return motor;
                if (kum == null) KumDirOlustur();
                // A lease of a century keeps the objects handed to the sandbox (callbacks, global
                // variables, the symbol resolver) connected while idle; Mono expires a zero lease
                // at once instead of taking it as unlimited.
                try { LifetimeServices.LeaseTime = TimeSpan.FromDays(36500); } catch { }   // uzak-çağrı lise sonsuz
                AppDomainSetup kopru = new AppDomainSetup
                {
                    ApplicationBase = kum, ApplicationName = Resources.StringTable.GetSandboxApplicationName(),
                    DisallowCodeDownload = true, DisallowPublisherPolicy = true, DisallowBindingRedirects = true
                };
                PermissionSet kopru_ps = new PermissionSet(PermissionState.None);
                kopru_ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));
                // The old domain is unloaded on a pool thread, so the unload does not run while
                // the lock is held.
                if (kapi != null) { AppDomain onceki = kapi; ThreadPool.QueueUserWorkItem(delegate { try { AppDomain.Unload(onceki); } catch { } }); }
                kapi = AppDomain.CreateDomain(Resources.StringTable.GetSandboxDomainName(), null, kopru, kopru_ps);
                KumMotor m = (KumMotor)kapi.CreateInstanceAndUnwrap(typeof(KumMotor).Assembly.FullName, typeof(KumMotor).FullName);
                // The proxy is prepared and its callbacks bound before it is stored in motor.
                // Other callers therefore never receive a half-wired instance.
                m.Hazirla(Translator.CurrentLanguage);
                m.CozucuBagla(new IndicatorResolver());
                m.GlobalBagla(new KumGlobalGeri());
                motor = m;
                if (kazanTimer == null) kazanTimer = new Timer(delegate
                {
                    KumMotor canli = motor;
                    if (canli == null) return;
                    try { canli.Nabiz(); }
                    catch { lock (kilit) { if (motor == canli) motor = null; } }
                }, null, 60000, 60000);
                return motor;
            }
        }
        internal static string DescribeException(Exception e)
        {
            System.Collections.Generic.List<string> p = new System.Collections.Generic.List<string>();
            // At most five levels of the inner-exception chain are included.
            for (Exception x = e; x != null && p.Count < 5; x = x.InnerException) p.Add(x.GetType().Name + Resources.StringTable.GetExceptionMessageSeparator() + x.Message);
            return string.Join(Resources.StringTable.GetExceptionChainSeparator(), p.ToArray());
        }
        /// <summary>
        /// A domain created with the restricted grant set reports that it is not fully trusted.
        /// </summary>
        public static bool IsSandboxed() { return kapi != null && !kapi.IsFullyTrusted; }
    }
}

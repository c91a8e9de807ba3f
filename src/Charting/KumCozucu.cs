/*
 * Picks the expert class out of a loaded assembly and reads two facts about it, its version and
 * whether it supplies its own OnStart. ExpertLoader also keeps a static table of loaded experts
 * paired with their hosts. IndicatorResolver derives from MarshalByRefObject for cross-domain
 * callers and runs each resolution under PermissionRunner, first finding the best matching
 * indicator and then compiling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace Charting
{
    internal static class ExpertLoader
    {
        /// <summary>
        /// Static, so every caller in the application domain shares the same entries.
        /// </summary>
        internal static readonly Dictionary<int, LoadedExpert> loadedExperts = new Dictionary<int, LoadedExpert>();
        internal sealed class LoadedExpert { public ExpertBase Expert; public Hosting.ExpertHost Host; }

        internal static Type LoadExpertType(string assemblyName, out string error)
        {
            error = null;
            try
            {
                Assembly assembly = Assembly.Load(assemblyName);
                Type[] types = assembly.GetTypes();
                // Candidates are concrete types assignable to ExpertBase that the indicator cache
                // does not classify as indicators.
                List<Type> candidates = types.Where(t =>
                    !t.IsAbstract &&
                    typeof(ZalvaRa.Ea.ExpertBase).IsAssignableFrom(t) &&
                    !App.IndicatorCache.IsIndicatorType(t)).ToList();
                // A type marked with EaMainAttribute wins outright; otherwise top-level types rank
                // before nested ones, and the stable sort keeps GetTypes order among equals, so
                // with a nested A and a top-level B, B is chosen.
                Type found = candidates.FirstOrDefault(t => Attribute.IsDefined(t, typeof(ZalvaRa.Ea.EaMainAttribute)));
                if (found == null)
                {
                    found = candidates.OrderBy(t => t.IsNested ? 1 : 0).FirstOrDefault();
                }
                // No candidate gives a null result with an error text; a failed load or GetTypes
                // is caught below and described the same way.
                if (found == null) error = App.Translations.Translate("no class derived from ZalvaRa.Ea.Expert");
                return found;
            }
            catch (Exception ex) { error = App.IndicatorRunner.DescribeException(ex); return null; }
        }

        internal static string GetVersion(Type type)
        {
            ZalvaRa.Ea.ExpertInfoAttribute info = (ZalvaRa.Ea.ExpertInfoAttribute)Attribute.GetCustomAttribute(type, typeof(ZalvaRa.Ea.ExpertInfoAttribute));
            // A missing attribute or version yields an empty string, never null.
            if (info == null || info.Version == null)
            {
                return "";
            }
            return info.Version;
        }

        internal static bool HasOnStart(Type type)
        {
            // Looks up a public parameterless OnStart; the result is true only when that method is
            // declared somewhere below ExpertBase, meaning the expert's hierarchy overrides or
            // hides it.
            MethodInfo method = type.GetMethod("OnStart", Type.EmptyTypes);
            return method != null && method.DeclaringType != typeof(ExpertBase);
        }
    }
}

namespace ZalvaRa.Terminal
{
    public sealed class IndicatorResolver : MarshalByRefObject
    {
        public string[] Coz(string ad, string tercih)
        { return Charting.PermissionRunner.RunUnrestricted(() => CozIc(ad, tercih)); }

        private string[] CozIc(string ad, string tercih)
        {
            string match = App.ResultCache.FindBestMatch(ad, tercih);
            // With no match, both slots hold the same GetString18 value.
            if (match == null) return new string[] { Resources.StringTable.GetString18(), Resources.StringTable.GetString18() };

            List<string> errors = new List<string>();
            string compiled = App.ExpertCompiler.CompileIndicatorDll(match, errors, false);
            if (compiled == null)
            {
                // Only error lines containing the NY() text are logged, and at most the first 10
                // of them.
                foreach (string line in System.Linq.Enumerable.Take(System.Linq.Enumerable.Where(errors, delegate(string x)
                {
                    return x.Contains(Resources.StringTable.NY());
                }), 10))
                {
                    App.ResultCache.NotifyLog(App.Translations.Translate(Resources.StringTable.ip()), line, Resources.StringTable.GetString320());
                }
            }
            // Slot 0 holds the matched name, slot 1 the compiler result, or GetString18 when
            // compiling returned null.
            return new string[] { match, compiled ?? Resources.StringTable.GetString18() };
        }
    }

}

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Resources;
using ZalvaRa.Ea;
using ZalvaRa.Terminal;

namespace App
{
    /// <summary>
    /// Compiles user programs (experts, scripts, indicators) into assemblies in the sandbox folder
    /// with CodeDom. C# sources compile as they are; MQL sources go through the translator first.
    /// The returned name is the assembly's simple name, which the sandbox loads with Assembly.Load.
    /// </summary>
    public static class ExpertCompiler
    {
        /// <summary>
        /// Off by default: sources naming System.IO or System.Net are refused. The sandbox
        /// self-test turns it on to check that the sandbox itself stops such programs.
        /// </summary>
        public static bool AllowFileAccess;

        private static readonly object kilit = new object();

        /// <summary>One user input of a program: a field marked [Input].</summary>
        public sealed class InputDescriptor
        {
            public string FieldName, DisplayName, Value;
            public bool IsStatic;
            public Type ValueType;
        }

        /// <summary>Experts and scripts live here; scripts in its scripts subfolder.</summary>
        public static string ExpertsFolder() { return Path.Combine(TAyar.Klasor, "Experts"); }

        public static string GetFileStem(string path) { return Path.GetFileNameWithoutExtension(path ?? ""); }

        /// <summary>A path relative to ExpertsFolder that lies in the scripts folder.</summary>
        public static bool IsScriptsPath(string path)
        {
            return path != null && path.StartsWith(StringTable.Eo(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Program files under ExpertsFolder, relative to it, subfolders first.</summary>
        public static IEnumerable<string> ListExpertFiles() { return ListProgramFiles(ExpertsFolder()); }

        /// <summary>Program files under a folder (experts, or ResultCache's indicators), relative to it, subfolders first.</summary>
        public static string[] ListProgramFiles(string kok)
        {
            try
            {
                Directory.CreateDirectory(kok);
                string onEk = kok.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Directory.GetFiles(kok, "*", SearchOption.AllDirectories)
                    .Where(f => FileExtensions.IsSupportedExtension(f))
                    .Select(f => f.Substring(onEk.Length))
                    .OrderBy(f => f.IndexOf(Path.DirectorySeparatorChar) >= 0 ? 0 : 1)
                    .ThenBy(f => f, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch { return new string[0]; }
        }

        public static string GetExpertDescription(Type type)
        {
            var bilgi = (ExpertInfoAttribute)Attribute.GetCustomAttribute(type, typeof(ExpertInfoAttribute));
            return bilgi != null ? bilgi.Description : null;
        }

        /// <summary>
        /// The [Input] fields in declaration order, base classes first. The default value is the
        /// attribute's Default, else the field's value on a fresh instance, in invariant text.
        /// </summary>
        public static List<InputDescriptor> GetInputParameters(Type type)
        {
            var sonuc = new List<InputDescriptor>();
            object ornek = null;
            var alanlar = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => Attribute.IsDefined(f, typeof(InputAttribute)))
                .OrderBy(f => Derinlik(f.DeclaringType)).ThenBy(f => f.MetadataToken);
            foreach (var f in alanlar)
            {
                var girdi = (InputAttribute)Attribute.GetCustomAttribute(f, typeof(InputAttribute));
                string deger = girdi.Default;
                if (deger == null)
                {
                    if (!f.IsStatic && ornek == null && !type.IsAbstract) ornek = Activator.CreateInstance(type);
                    deger = Metin(f.IsStatic ? f.GetValue(null) : ornek != null ? f.GetValue(ornek) : null);
                }
                sonuc.Add(new InputDescriptor { FieldName = f.Name, DisplayName = string.IsNullOrEmpty(girdi.Name) ? f.Name : girdi.Name, Value = deger, IsStatic = f.IsStatic, ValueType = f.FieldType });
            }
            return sonuc;
        }

        private static int Derinlik(Type t) { int d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        private static string Metin(object v)
        {
            if (v == null) return "";
            if (v is bool) return (bool)v ? "true" : "false";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads an input's text as its field type; throws on text that does not fit.</summary>
        public static object ParseValue(string text, Type type)
        {
            text = (text ?? "").Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return text == "1" || (text != "0" && bool.Parse(text));
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Compiles an indicator; a relative path is taken from the indicators folder.</summary>
        public static string CompileIndicatorDll(string path, List<string> errors, bool rebuild)
        {
            return Compile(Path.Combine(ResultCache.GetCacheDirectory(), path), errors, rebuild);
        }

        /// <summary>Compiles an expert or script; a relative path is taken from ExpertsFolder.</summary>
        public static string CompileExpertDll(string path, List<string> errors, bool rebuild)
        {
            return Compile(Path.Combine(ExpertsFolder(), path), errors, rebuild);
        }

        /// <summary>Compiles the expert and loads its expert type into this domain.</summary>
        public static Type FindExpertType(string path, List<string> messages, bool rebuild)
        {
            string ad = CompileExpertDll(path, messages, rebuild);
            if (ad == null) return null;
            var asm = Assembly.LoadFrom(Path.Combine(SandboxHost.CacheFolder, ad + ".dll"));
            ResolveEventHandler bul = (s, e) => e.Name == asm.FullName ? asm : null;
            AppDomain.CurrentDomain.AssemblyResolve += bul;
            try
            {
                string hata;
                var tip = Charting.ExpertLoader.LoadExpertType(asm.FullName, out hata);
                if (hata != null) messages.Add(path + ": " + hata);
                return tip;
            }
            finally { AppDomain.CurrentDomain.AssemblyResolve -= bul; }
        }

        /// <summary>
        /// The assembly is named after a hash of the compiled code, so unchanged code reuses the
        /// assembly already built and changed code never clashes with one a sandbox has loaded.
        /// Returns null, with the reasons in errors, when the source cannot be built.
        /// </summary>
        private static string Compile(string file, List<string> errors, bool rebuild)
        {
            string kod;
            List<int> satirlar = null;
            try
            {
                string uzanti = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                if (uzanti == StringTable.No()) kod = File.ReadAllText(file);
                else
                {
                    var ceviri = Charting.MqlTranslator.TranslateFile(file, uzanti == StringTable.NP() ? 4 : 5);
                    errors.AddRange(ceviri.Warnings);
                    kod = ceviri.CSharpCode;
                    satirlar = ceviri.SourceLines;
                }
            }
            catch (Exception ex) { errors.Add(file + ": " + ex.Message); return null; }
            if (!AllowFileAccess && Regex.IsMatch(kod, @"\bSystem\s*\.\s*(IO|Net)\b"))
            {
                errors.Add(file + ": " + HataIsareti + " file and network access is not allowed");
                return null;
            }
            string ad = "ea" + Ozet(kod);
            string dll = Path.Combine(SandboxHost.CacheFolder, ad + ".dll");
            lock (kilit)
            {
                if (File.Exists(dll))
                {
                    if (!rebuild) return ad;
                    // A sandbox that loaded this assembly may hold the file; its code is the same.
                    try { File.Delete(dll); } catch (IOException) { return ad; } catch (UnauthorizedAccessException) { return ad; }
                }
                var secenek = new CompilerParameters { OutputAssembly = dll, GenerateInMemory = false, TreatWarningsAsErrors = false };
                secenek.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "Microsoft.CSharp.dll", typeof(ExpertBase).Assembly.Location });
                CompilerResults sonuc;
                using (var derleyici = new CSharpCodeProvider()) sonuc = derleyici.CompileAssemblyFromSource(secenek, kod);
                var hatalar = sonuc.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                foreach (var e in hatalar)
                    errors.Add(Path.GetFileName(file) + "(" + KaynakSatiri(satirlar, e.Line) + "," + e.Column + "): " + HataIsareti + " " + e.ErrorNumber + ": " + e.ErrorText);
                return hatalar.Count == 0 && File.Exists(dll) ? ad : null;
            }
        }

        /// <summary>
        /// The script line a line of the translated code came from; generated lines, and C#
        /// sources, keep the compiler's line.
        /// </summary>
        private static int KaynakSatiri(List<int> satirlar, int satir)
        {
            return satirlar != null && satir >= 1 && satir <= satirlar.Count && satirlar[satir - 1] > 0 ? satirlar[satir - 1] : satir;
        }

        /// <summary>
        /// Marks an error line. The callers pick error lines by these two tokens (the build log, the
        /// resolver and the cache each test one of them).
        /// </summary>
        private static string HataIsareti { get { return StringTable.GetString1400() + " " + StringTable.NY(); } }

        private static string Ozet(string kod)
        {
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(kod)).Take(10).Select(b => b.ToString("x2")));
        }
    }
}

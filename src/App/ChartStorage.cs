/*
 * Stores chart templates, single-chart layouts and whole profiles as JSON files in subfolders of
 * TAyar.Klasor, and queues each save or delete with SettingsSync. Every path goes through GetPath,
 * which cleans the name with ToSafeFileName and adds the GetString1945 extension; the sync queue
 * gets that same cleaned name. Saves serialize a deep copy made by Clone, so the caller's objects
 * are not changed. Loads and writes swallow I/O and parse errors, and return false or null
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using Charting;
using ZalvaRa.Terminal;
using Resources;

namespace App
{
    /// <summary>Grafik şablonu ve profil dosyaları.</summary>
    public static class ChartStorage
    {
        public const string DefaultProfile = "Default";

        /// <summary>
        /// Directory.CreateDirectory does nothing for a folder that already exists, so every path
        /// lookup can safely make sure the folder is there before it is read or written.
        /// </summary>
        private static string GetFolder(string folder)
        {
            string path = Path.Combine(TAyar.Klasor, folder);
            Directory.CreateDirectory(path);
            return path;
        }

        private static string GetPath(string folder, string name)
        {
            // The name is cleaned here, so callers may pass raw user text, and reading, writing
            // and deleting all resolve the same text to the same file.
            return Path.Combine(GetFolder(folder), ToSafeFileName(name) + StringTable.GetString1945());
        }

        /// <summary>Dosya adı olarak kullanılabilen sürüm; geçersiz karakterler atılır, boş kalırsa GetString925 (kaydetme penceresi ve eşitleme bunu boş ad sayar).</summary>
        public static string ToSafeFileName(string name)
        {
            StringBuilder builder = new StringBuilder();
            char character;
            // A null name is treated as empty. Surrounding whitespace is trimmed before filtering,
            // so " a/b " becomes "ab".
            string trimmed = (name ?? "").Trim();
            for (int index = 0; index < trimmed.Length; index++)
            {
                character = trimmed[index];
                if (Array.IndexOf(Path.GetInvalidFileNameChars(), character) < 0) builder.Append(character);
            }
            // A name that is empty after cleaning falls back to the fixed name the save prompt and
            // the settings sync treat as no name, so no file is ever named by its extension alone.
            return builder.Length == 0 ? StringTable.GetString925() : builder.ToString();
        }

        public static List<string> ListNames(string folder)
        {
            List<string> names = new List<string>();
            // A folder that cannot be read yields an empty list instead of an exception.
            // Files carry the extension SettingsSync looks for (GetString1945), so the sync finds them.
            string extension = StringTable.GetString1945();
            // The file name with its extension cut off is the name callers pass back to the load
            // methods; ToSafeFileName leaves it unchanged, because it holds no invalid characters.
            try { foreach (string file in Directory.GetFiles(GetFolder(folder), "*" + extension)) names.Add(Path.GetFileName(file).Substring(0, Path.GetFileName(file).Length - extension.Length)); } catch { }
            // Names are sorted by the current culture, ignoring case, so their order does not
            // depend on the file system's listing order.
            names.Sort(StringComparer.CurrentCultureIgnoreCase);
            return names;
        }

        public static void DeleteChart(string folder, string name)
        {
            // A failed or missing delete is ignored, and the sync delete is still queued, using
            // the cleaned name.
            try { File.Delete(GetPath(folder, name)); } catch { }
            SettingsSync.QueueDelete(folder, ToSafeFileName(name));
        }

        public static bool Exists(string folder, string name)
        {
            return File.Exists(GetPath(folder, name));
        }

        /// <summary>Şablonu şablonlar klasörüne kaydeder; sembole özel Kod/Tf/Uzman alanları çıkarılır.</summary>
        public static void SaveChart(string name, GrafikAyar chart)
        {
            // The chart is stripped on a copy, so the live chart keeps its Kod, Tf and Uzman.
            GrafikAyar copy = Clone(chart);
            copy.Kod = "";
            copy.Tf = "";
            copy.Uzman = null;
            try { File.WriteAllText(GetPath(StringTable.iv(), name), Serializer.Serialize(copy)); } catch { }
            // The upload is queued even when the write above failed.
            SettingsSync.QueueUpload(StringTable.iv(), ToSafeFileName(name));
        }

        public static bool LoadChart(string name, GrafikAyar chart)
        {
            try
            {
                // Deserializing the text "null" gives null, which is reported as false. A missing
                // file or bad JSON throws, and the catch below turns that into false.
                GrafikAyar saved = Serializer.Deserialize<GrafikAyar>(File.ReadAllText(GetPath(StringTable.iv(), name)));
                if (saved == null) return false;
                // Only the display fields are copied into the existing chart, in place, so its
                // Kod, Tf, Uzman and any other members keep their current values.
                chart.Tur = saved.Tur;
                chart.Log = saved.Log;
                chart.Sema = saved.Sema;
                chart.Olcek = saved.Olcek;
                chart.Renk = saved.Renk;
                chart.OtoKaydir = saved.OtoKaydir;
                chart.Kaydirma = saved.Kaydirma;
                chart.KaydirmaOran = saved.KaydirmaOran;
                chart.Izgara = saved.Izgara;
                chart.Hacim = saved.Hacim;
                chart.BidCizgi = saved.BidCizgi;
                chart.AskCizgi = saved.AskCizgi;
                chart.IslemSeviyeleri = saved.IslemSeviyeleri;
                chart.Ticker = saved.Ticker;
                chart.OHLC = saved.OHLC;
                chart.DonemAyirici = saved.DonemAyirici;
                // Null lists from older or partial files become empty lists, so code that reads
                // the chart never sees null here.
                chart.Gostergeler = saved.Gostergeler ?? new List<GostergeAyar>();
                chart.Nesneler = saved.Nesneler ?? new List<NesneAyar>();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Unlike SaveChart, this keeps Kod and Tf and clears only Uzman, and it writes to the Jh
        /// folder instead of the iv folder.
        /// </summary>
        public static void SaveChartTemplate(string name, GrafikAyar chart)
        {
            GrafikAyar copy = Clone(chart);
            copy.Uzman = null;
            try { File.WriteAllText(GetPath(StringTable.Jh(), name), Serializer.Serialize(copy)); } catch { }
            SettingsSync.QueueUpload(StringTable.Jh(), ToSafeFileName(name));
        }

        public static GrafikAyar LoadChartTemplate(string name)
        {
            // Returns null for a missing or unreadable file, and also for a file whose content is
            // the JSON null.
            try { return Serializer.Deserialize<GrafikAyar>(File.ReadAllText(GetPath(StringTable.Jh(), name))); }
            catch { return null; }
        }

        /// <summary>Ana profilin tamamını profil klasörüne kaydeder.</summary>
        public static void SaveProfile(string name, List<GrafikAyar> charts, int active, string layout)
        {
            ProfilVeri profile = new ProfilVeri();
            profile.Grafikler = new List<GrafikAyar>();
            profile.Aktif = active;
            profile.Duzen = layout;
            // Each chart is cloned, so edits made after the save cannot reach the profile object
            // before it is serialized. Uzman is not cleared here.
            foreach (GrafikAyar chart in charts) profile.Grafikler.Add(Clone(chart));
            try { File.WriteAllText(GetPath(StringTable.Jg(), name), Serializer.Serialize(profile)); } catch { }
            SettingsSync.QueueUpload(StringTable.Jg(), ToSafeFileName(name));
        }

        public static ProfilVeri LoadProfile(string name)
        {
            try { return Serializer.Deserialize<ProfilVeri>(File.ReadAllText(GetPath(StringTable.Jg(), name))); }
            catch { return null; }
        }

        /// <summary>Grafik serileştirmesiyle derin kopya.</summary>
        private static GrafikAyar Clone(GrafikAyar chart)
        {
            // Only what JavaScriptSerializer writes and reads back survives the round trip, so
            // members it skips are lost in the copy.
            return Serializer.Deserialize<GrafikAyar>(Serializer.Serialize(chart));
        }

        public static List<GrafikAyar> CloneCharts(List<GrafikAyar> charts)
        {
            List<GrafikAyar> copies = new List<GrafikAyar>();
            foreach (GrafikAyar chart in charts) copies.Add(Clone(chart));
            return copies;
        }

        /// <summary>
        /// The field initializers act as defaults: JavaScriptSerializer calls the parameterless
        /// constructor, so a profile file without Duzen loads with "Tek" and a file without
        /// Grafikler loads with an empty list.
        /// </summary>
        public class ProfilVeri
        {
            public List<GrafikAyar> Grafikler = new List<GrafikAyar>();
            public int Aktif;
            public string Duzen = "Tek";
        }

        /// <summary>
        /// Setting MaxJsonLength to int.MaxValue lifts the serializer's default length limit, so
        /// large profiles with many charts still serialize. This one static instance is shared by
        /// every method.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    }
}

using System.IO;
using Resources;

namespace App
{
    /// <summary>
    /// The source-file kinds the terminal compiles and lists: the two script kinds and the C#
    /// kind (see CSharp, Mql4 and Mql5).
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>The lower-case extension with its dot, or an empty string.</summary>
        public static string GetExtension(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetExtension(path).ToLowerInvariant();
        }

        public static bool IsSupportedExtension(string path)
        {
            string extension = GetExtension(path);
            return extension == Mql4 || extension == Mql5 || extension == CSharp;
        }

        /// <summary>
        /// The three kinds with their dot, under the one name each that the compiler and the
        /// program list use (StringTable.No(), NP() and GetString4795(), which carry no dot).
        /// </summary>
        public static string CSharp { get { return "." + StringTable.No(); } }
        public static string Mql4 { get { return "." + StringTable.NP(); } }
        public static string Mql5 { get { return "." + StringTable.GetString4795(); } }

        /// <summary>The kind shown beside a file name: its extension without the dot, upper-case.</summary>
        public static string GetKindLabel(string path)
        {
            return GetExtension(path).TrimStart('.').ToUpperInvariant();
        }
    }
}

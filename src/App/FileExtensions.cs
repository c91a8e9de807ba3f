using System.IO;
using Resources;

namespace App
{
    /// <summary>
    /// The source-file kinds the terminal compiles and lists: the two script kinds and the C#
    /// kind (StringTable 430, 428 and 432).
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
            return extension == StringTable.GetString430() || extension == StringTable.GetString428() || extension == StringTable.GetString432();
        }

        /// <summary>The kind shown beside a file name: its extension without the dot, upper-case.</summary>
        public static string GetKindLabel(string path)
        {
            return GetExtension(path).TrimStart('.').ToUpperInvariant();
        }
    }
}

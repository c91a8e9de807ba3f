/*
 * Turns underscore- or capital-separated identifiers into lowercase spaced words passed through
 * translation, and tests text against string-table markers while ignoring case.
 */
namespace Charting
{
    public static class CaseConverter
    {
        public static string ToSpacedWords(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Resources.StringTable.GetString18();
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            char current;
            // Underscores become spaces before the scan, so the check below treats them as word
            // breaks too. For example, "MyValue_id" becomes "my value id".
            string normalized = text.Replace('_', ' ');
            for (int i = 0; i < normalized.Length; i++)
            {
                current = normalized[i];
                // A capital gets a space before it unless it is the first output or follows a
                // space, so "a_B" yields "a b" without a double space.
                if (char.IsUpper(current) && builder.Length > 0 && builder[builder.Length - 1] != ' ')
                {
                    builder.Append(' ');
                }
                builder.Append(char.ToLowerInvariant(current));
            }
            return App.Translations.Translate(builder.ToString());
        }

        public static bool StartsWithMarker(string text)
        {
            return (text ?? Resources.StringTable.GetString18()).StartsWith(Resources.StringTable.GQ(), System.StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsMarker(string text)
        {
            // This is true when either of the two table markers appears anywhere in the text.
            return (text ?? Resources.StringTable.GetString18()).IndexOf(Resources.StringTable.xk(), System.StringComparison.OrdinalIgnoreCase) >= 0
                || (text ?? Resources.StringTable.GetString18()).IndexOf(Resources.StringTable.xY(), System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

using System;

namespace Charting
{
    /// <summary>
    /// A script that cannot be translated, with the file and position to report.
    /// </summary>
    public class ParseException : Exception
    {
        public readonly string File;
        public readonly int Line;
        public readonly int Column;

        public ParseException(string message, string file, int line, int column)
            : base(message)
        {
            File = file;
            Line = line;
            Column = column;
        }
    }
}

using System.Collections.Generic;

namespace Charting
{
    /// <summary>
    /// The result of translating one script file: the generated C# text, the warnings met on the
    /// way, and one source line number per output line (0 for generated text), so compiler
    /// errors in the output can be reported against the script.
    /// </summary>
    public class MqlTranslation
    {
        public readonly string FileName;
        public readonly List<string> Warnings = new List<string>();
        public readonly List<int> SourceLines = new List<int>();
        public string CSharpCode;

        public MqlTranslation(string name)
        {
            FileName = name;
        }

        public void AddSourceLine(int sourceLine)
        {
            SourceLines.Add(sourceLine);
        }
    }
}

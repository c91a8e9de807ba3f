using System.Collections.Generic;

namespace Charting
{
    /// <summary>
    /// The result of translating one script file: the generated C# text, the warnings met on the
    /// way, and one source line number per output line (0 for generated text), so compiler
    /// errors in the output can be reported against the script.
    /// </summary>
    public class LabelledCounts
    {
        public readonly string Name;
        public readonly List<string> Labels = new List<string>();
        public readonly List<int> Counts = new List<int>();
        public string Description;

        public LabelledCounts(string name)
        {
            Name = name;
        }

        public void AddCount(int sourceLine)
        {
            Counts.Add(sourceLine);
        }
    }
}

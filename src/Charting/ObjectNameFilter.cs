/*
 * Compares a chart object's Tur value to TypeName with exact, case-sensitive string equality, so
 * it matches objects of one type.
 */
using ZalvaRa.Terminal;

namespace Charting
{
    public partial class MainForm
    {
        /// <summary>Matches the chart objects of one type.</summary>
        private sealed class ObjectNameFilter
        {
            public string TypeName;

            public bool MatchesType(NesneAyar item)
            {
                return item.Tur == TypeName;
            }
        }
    }
}

using System.Collections.Generic;

namespace Charting
{
    public partial class MainForm
    {
        /// <summary>Tells which of the expected item names the collected names lack.</summary>
        private sealed class ItemNameCheck
        {
            public ActionContext Parent;
            public List<string> ItemNames;

            public bool IsMissing(string name)
            {
                return ItemNames == null || !ItemNames.Contains(name);
            }
        }
    }
}

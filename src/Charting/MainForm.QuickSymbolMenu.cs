/*
 * Gives a drop-down lazy contents: a DropDownBinding holds the item and the form, seeds one
 * disabled placeholder, and fills the menu from PopulateMenus each time it opens.
 */
namespace Charting {
    using System.Windows.Forms;
    using App;
    using Resources;

	public partial class MainForm {
        private void PrepareDropDown(ToolStripDropDownItem dropDown){
            var binding = new DropDownBinding();
            binding.dropDownMenu = dropDown;
            binding.owner = this;
            binding.dropDownMenu.DropDownItems.Add(new ToolStripMenuItem(Translations.Translate(StringTable.GetString315())) {
                Enabled = false,
            });
            binding.dropDownMenu.DropDownOpening += binding.PopulateMenus;
        }
    }
}

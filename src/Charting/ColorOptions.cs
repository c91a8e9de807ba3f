/*
 * Builds an editor for an optional color: a panel that pairs a color picker with a checkbox
 * meaning no color, plus a getter closure that reads the choice from the live controls. Choosing a
 * color clears the checkbox. A separate helper classifies a key by matching it against
 * string-table prefixes and exact values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Resources;
using App;

namespace Charting
{
    public static class ColorOptions
    {
        public static Control CreateColorOption(int? value, out Func<int?> getValue)
        {
            var panel = new Panel() { Size = new Size(260, 25) };
            // The width set here replaces the 260 given in the initializer, so the panel ends up
            // 300 wide.
            panel.Width = 300;

            var colorPicker = new ColorPickerControl(false) { Size = new Size(150, 23), Location = new Point(0, 0) };
            // With no value, the picker shows white, but the checkbox starts checked, so the
            // getter still returns null.
            colorPicker.SelectedArgb = value.HasValue ? value.Value : Color.White.ToArgb();

            var noneCheckBox = new CheckBox()
            {
                Text = Translations.Translate(Resources.StringTable.Us()),
                AutoSize = true,
                Location = new Point(colorPicker.Right + 8, 3),
                Checked = !value.HasValue
            };
            // Picking any color unchecks the box, so the getter returns the picked ARGB and not
            // null.
            colorPicker.ValueChanged += _ => { noneCheckBox.Checked = false; };
            panel.Controls.Add(colorPicker);
            panel.Controls.Add(noneCheckBox);
            panel.Tag = StringTable.UT();
            // The closure reads the controls each time it is called, so it reflects edits made
            // after this method returns.
            getValue = () => noneCheckBox.Checked ? null : (int?)colorPicker.SelectedArgb;
            return panel;
        }

        public static bool IsSpecialValue(string key)
        {
            // Returns true if the key starts with any of three prefixes or equals any of four
            // exact strings.
            return key.StartsWith(Resources.StringTable.GetString129()) || key.StartsWith(Resources.StringTable.Ut()) || key.StartsWith(Resources.StringTable.UU()) || key == Resources.StringTable.GetString120() || key == Resources.StringTable.GetString122() || key == Resources.StringTable.eh() || key == Resources.StringTable.eH();
        }
    }
}

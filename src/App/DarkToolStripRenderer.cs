/*
 * Paints menus, tool strips and status strips in the current theme palette. The base professional
 * renderer draws every surface from the colours in DarkColors, while the two overrides set the
 * text and arrow colours for each item before the base drawing runs. Colours are read from
 * ThemeManager.currentTheme each time they are asked for, so one renderer instance follows a
 * palette change on its next repaint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Menu and tool strip renderer for the dark theme: the professional renderer with its
    /// colours taken from ThemeManager's current palette.
    /// </summary>
    public class DarkToolStripRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// The colour table is fixed here at construction; with RoundedEdges off the base renderer
        /// draws square strip corners.
        /// </summary>
        public DarkToolStripRenderer() : base(new DarkColors()) { RoundedEdges = false; }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Disabled items get their own colour slot; the colour has to be set on the event args
            // before the base call, because the base call does the drawing.
            e.TextColor = e.Item.Enabled ? ThemeManager.currentTheme.ColorSlot03 : ThemeManager.currentTheme.ColorSlot04;
            base.OnRenderItemText(e);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            // Submenu and drop-down arrows use the enabled-text slot, so they match the item text
            // beside them.
            e.ArrowColor = ThemeManager.currentTheme.ColorSlot03;
            base.OnRenderArrow(e);
        }

        private sealed class DarkColors : ProfessionalColorTable
        {
            /// <summary>
            /// Looked up on every property get rather than stored, so the table always reflects
            /// whichever palette is current.
            /// </summary>
            private static Palette P { get { return ThemeManager.currentTheme; } }
            /// <summary>
            /// Begin, middle and end return the same slot throughout, which turns every gradient
            /// into a flat fill.
            /// </summary>
            public override Color ToolStripGradientBegin { get { return P.ColorSlot01; } }
            public override Color ToolStripGradientMiddle { get { return P.ColorSlot01; } }
            public override Color ToolStripGradientEnd { get { return P.ColorSlot01; } }
            public override Color ToolStripBorder { get { return P.ColorSlot10; } }
            public override Color MenuStripGradientBegin { get { return P.ColorSlot01; } }
            public override Color MenuStripGradientEnd { get { return P.ColorSlot01; } }
            public override Color ToolStripDropDownBackground { get { return P.ColorSlot02; } }
            public override Color ImageMarginGradientBegin { get { return P.ColorSlot02; } }
            public override Color ImageMarginGradientMiddle { get { return P.ColorSlot02; } }
            public override Color ImageMarginGradientEnd { get { return P.ColorSlot02; } }
            public override Color MenuBorder { get { return P.ColorSlot10; } }
            public override Color MenuItemBorder { get { return P.ColorSlot15; } }
            /// <summary>
            /// Hover (selected) states use slot 15 and pressed or checked states slot 17, for menu
            /// items and buttons alike.
            /// </summary>
            public override Color MenuItemSelected { get { return P.ColorSlot15; } }
            public override Color MenuItemSelectedGradientBegin { get { return P.ColorSlot15; } }
            public override Color MenuItemSelectedGradientEnd { get { return P.ColorSlot15; } }
            public override Color MenuItemPressedGradientBegin { get { return P.ColorSlot17; } }
            public override Color MenuItemPressedGradientEnd { get { return P.ColorSlot17; } }
            public override Color ButtonSelectedHighlight { get { return P.ColorSlot15; } }
            public override Color ButtonSelectedGradientBegin { get { return P.ColorSlot15; } }
            public override Color ButtonSelectedGradientEnd { get { return P.ColorSlot15; } }
            public override Color ButtonPressedGradientBegin { get { return P.ColorSlot17; } }
            public override Color ButtonPressedGradientEnd { get { return P.ColorSlot17; } }
            public override Color ButtonCheckedGradientBegin { get { return P.ColorSlot17; } }
            public override Color ButtonCheckedGradientEnd { get { return P.ColorSlot17; } }
            public override Color SeparatorDark { get { return P.ColorSlot10; } }
            public override Color SeparatorLight { get { return P.ColorSlot01; } }
            public override Color StatusStripGradientBegin { get { return P.ColorSlot01; } }
            public override Color StatusStripGradientEnd { get { return P.ColorSlot01; } }
        }
    }
}

/*
 * Holds a palette of 24 colours as public fields and exposes them in two ways. GetAll copies them
 * into a new array in slot order, and read-only properties give names to single slots. Each
 * property reads its field at call time, so assigning a slot changes every name mapped to it. Many
 * names share one slot.
 */
namespace App
{
    public class Palette
    {
        /// <summary>
        /// These 24 fields are the palette's only state. A slot's index in GetAll is its number
        /// minus one, so ColorSlot05 sits at index 4. A field never assigned keeps default(Color),
        /// which equals Color.Empty.
        /// </summary>
        public System.Drawing.Color ColorSlot01;
        public System.Drawing.Color ColorSlot02;
        public System.Drawing.Color ColorSlot03;
        public System.Drawing.Color ColorSlot04;
        public System.Drawing.Color ColorSlot05;
        public System.Drawing.Color ColorSlot06;
        public System.Drawing.Color ColorSlot07;
        public System.Drawing.Color ColorSlot08;
        public System.Drawing.Color ColorSlot09;
        public System.Drawing.Color ColorSlot10;
        public System.Drawing.Color ColorSlot11;
        public System.Drawing.Color ColorSlot12;
        public System.Drawing.Color ColorSlot13;
        public System.Drawing.Color ColorSlot14;
        public System.Drawing.Color ColorSlot15;
        public System.Drawing.Color ColorSlot16;
        public System.Drawing.Color ColorSlot17;
        public System.Drawing.Color ColorSlot18;
        public System.Drawing.Color ColorSlot19;
        public System.Drawing.Color ColorSlot20;
        public System.Drawing.Color ColorSlot21;
        public System.Drawing.Color ColorSlot22;
        public System.Drawing.Color ColorSlot23;
        /// <summary>
        /// No named property below maps to ColorSlot24, so it is read only through this field or
        /// GetAll()[23].
        /// </summary>
        public System.Drawing.Color ColorSlot24;

        /// <summary>
        /// Builds a new 24-element array on every call. Color is a struct, so the elements are
        /// copied values. Changing the returned array leaves the palette unchanged, and later slot
        /// assignments do not reach an array already returned.
        /// </summary>
        public System.Drawing.Color[] GetAll() {
            return new System.Drawing.Color[] { ColorSlot01, ColorSlot02, ColorSlot03, ColorSlot04, ColorSlot05, ColorSlot06, ColorSlot07, ColorSlot08, ColorSlot09, ColorSlot10, ColorSlot11, ColorSlot12, ColorSlot13, ColorSlot14, ColorSlot15, ColorSlot16, ColorSlot17, ColorSlot18, ColorSlot19, ColorSlot20, ColorSlot21, ColorSlot22, ColorSlot23, ColorSlot24 };
        }

        // Named colours read by the forms. Each stands for one slot, so a name follows the light
        // or dark palette it is read from.
        public System.Drawing.Color Workspace { get { return ColorSlot05; } }
        /// <summary>
        /// Caption colours take consecutive slots 06 to 09, active pair first, then inactive pair.
        /// </summary>
        public System.Drawing.Color ActiveCaption { get { return ColorSlot06; } }
        public System.Drawing.Color ActiveCaptionText { get { return ColorSlot07; } }
        public System.Drawing.Color InactiveCaption { get { return ColorSlot08; } }
        public System.Drawing.Color InactiveCaptionText { get { return ColorSlot09; } }
        /// <summary>
        /// RisingPrice and FallingPrice use slots 18 and 19, separate from Up and Down (slots 20
        /// and 21). Setting one pair leaves the other unchanged.
        /// </summary>
        public System.Drawing.Color RisingPrice { get { return ColorSlot18; } }
        public System.Drawing.Color FallingPrice { get { return ColorSlot19; } }

        /// <summary>
        /// Surface, Panel and PanelBackColor all return ColorSlot01, so one assignment to that slot
        /// recolours all three. To give one name its own colour, its getter must point at another
        /// slot.
        /// </summary>
        public System.Drawing.Color Surface { get { return ColorSlot01; } }
        public System.Drawing.Color Panel { get { return ColorSlot01; } }
        public System.Drawing.Color PanelBackColor { get { return ColorSlot01; } }
        public System.Drawing.Color Background { get { return ColorSlot02; } }
        public System.Drawing.Color Back { get { return ColorSlot02; } }
        public System.Drawing.Color ListBack { get { return ColorSlot02; } }
        public System.Drawing.Color InputBack { get { return ColorSlot02; } }
        public System.Drawing.Color Text { get { return ColorSlot03; } }
        public System.Drawing.Color TextColor { get { return ColorSlot03; } }
        public System.Drawing.Color ListFore { get { return ColorSlot03; } }
        public System.Drawing.Color InputFore { get { return ColorSlot03; } }
        public System.Drawing.Color ButtonText { get { return ColorSlot03; } }
        /// <summary>
        /// Six names share ColorSlot04. A change meant for one muted-text use reaches all six.
        /// </summary>
        public System.Drawing.Color MutedText { get { return ColorSlot04; } }
        public System.Drawing.Color MutedFore { get { return ColorSlot04; } }
        public System.Drawing.Color DimTextColor { get { return ColorSlot04; } }
        public System.Drawing.Color TextDim { get { return ColorSlot04; } }
        public System.Drawing.Color SecondaryForeColor { get { return ColorSlot04; } }
        public System.Drawing.Color Subtle { get { return ColorSlot04; } }
        /// <summary>
        /// Border and BorderColor both return ColorSlot10.
        /// </summary>
        public System.Drawing.Color Border { get { return ColorSlot10; } }
        public System.Drawing.Color BorderColor { get { return ColorSlot10; } }
        public System.Drawing.Color Hover { get { return ColorSlot11; } }
        public System.Drawing.Color SelectionLight { get { return ColorSlot12; } }
        public System.Drawing.Color Track { get { return ColorSlot13; } }
        public System.Drawing.Color Grid { get { return ColorSlot14; } }
        /// <summary>
        /// SeparatorLine returns the same slot as Grid (14).
        /// </summary>
        public System.Drawing.Color SeparatorLine { get { return ColorSlot14; } }
        public System.Drawing.Color SelectedBack { get { return ColorSlot15; } }
        public System.Drawing.Color HighlightBack { get { return ColorSlot15; } }
        public System.Drawing.Color SelectedFore { get { return ColorSlot16; } }
        public System.Drawing.Color HighlightFore { get { return ColorSlot16; } }
        public System.Drawing.Color Selection { get { return ColorSlot17; } }
        /// <summary>
        /// Up, PositiveColor and Success share slot 20. Down, NegativeColor and Error share slot
        /// 21.
        /// </summary>
        public System.Drawing.Color Up { get { return ColorSlot20; } }
        public System.Drawing.Color PositiveColor { get { return ColorSlot20; } }
        public System.Drawing.Color Success { get { return ColorSlot20; } }
        public System.Drawing.Color Down { get { return ColorSlot21; } }
        public System.Drawing.Color NegativeColor { get { return ColorSlot21; } }
        public System.Drawing.Color Error { get { return ColorSlot21; } }
        public System.Drawing.Color Accent { get { return ColorSlot22; } }
        public System.Drawing.Color Link { get { return ColorSlot22; } }
        public System.Drawing.Color LinkColor { get { return ColorSlot22; } }
        /// <summary>
        /// HighlightText returns slot 22, the Accent and Link slot, not slot 16, which
        /// HighlightFore uses.
        /// </summary>
        public System.Drawing.Color HighlightText { get { return ColorSlot22; } }
        /// <summary>
        /// Disabled is the last named slot (23). Slot 24 has no name.
        /// </summary>
        public System.Drawing.Color Disabled { get { return ColorSlot23; } }
    }
}

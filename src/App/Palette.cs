namespace App
{
    /// <summary>
    /// Fields are public and unvalidated; any colour may be assigned.
    /// </summary>
    public class Palette
    {
        /// <summary>
        /// Color is a struct, so a slot never set stays default(Color), which is empty, not black.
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
        public System.Drawing.Color ColorSlot24;

        /// <summary>
        /// Returns a new array on every call, so changing its elements leaves this palette's fields
        /// as they were. Element i holds ColorSlot(i+1), for example index 0 is ColorSlot01 and
        /// index 23 is ColorSlot24; anything that stores or applies by position relies on this
        /// order.
        /// </summary>
        public System.Drawing.Color[] GetAll() {
            return new System.Drawing.Color[] { ColorSlot01, ColorSlot02, ColorSlot03, ColorSlot04, ColorSlot05, ColorSlot06, ColorSlot07, ColorSlot08, ColorSlot09, ColorSlot10, ColorSlot11, ColorSlot12, ColorSlot13, ColorSlot14, ColorSlot15, ColorSlot16, ColorSlot17, ColorSlot18, ColorSlot19, ColorSlot20, ColorSlot21, ColorSlot22, ColorSlot23, ColorSlot24 };
        }
    }
}

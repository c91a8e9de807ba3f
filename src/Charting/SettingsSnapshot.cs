/*
 * Immutable holder for ten values of independent types. They are fixed by the constructor and read
 * back through the methods Item1() to Item10(). The fields are readonly, so nothing reassigns them
 * after construction.
 */
namespace Charting
{
    /// <summary>
    /// Ten values kept together so a scenario can put them back when it ends.
    /// </summary>
    public sealed class SettingsSnapshot<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
    {
        private readonly T1 item1; private readonly T2 item2; private readonly T3 item3; private readonly T4 item4; private readonly T5 item5;
        private readonly T6 item6; private readonly T7 item7; private readonly T8 item8; private readonly T9 item9; private readonly T10 item10;

        /// <summary>
        /// Each argument is stored in the field of the same number and returned unchanged by the
        /// getter of that number.
        /// </summary>
        public SettingsSnapshot(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10)
        {
            this.item1 = item1; this.item2 = item2; this.item3 = item3; this.item4 = item4; this.item5 = item5;
            this.item6 = item6; this.item7 = item7; this.item8 = item8; this.item9 = item9; this.item10 = item10;
        }

        public T1 Item1() { return item1; }
        public T2 Item2() { return item2; }
        public T3 Item3() { return item3; }
        public T4 Item4() { return item4; }
        public T5 Item5() { return item5; }
        public T6 Item6() { return item6; }
        public T7 Item7() { return item7; }
        public T8 Item8() { return item8; }
        public T9 Item9() { return item9; }
        public T10 Item10() { return item10; }
    }
}

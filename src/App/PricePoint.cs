namespace App
{
    /// <summary>One recorded tick of an instrument: its time (Unix ms) and the low and high price.</summary>
    public class PricePoint
    {
        public long Time;
        public double Low;
        public double High;
    }
}

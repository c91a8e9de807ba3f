namespace ZalvaRa.Ea
{
    /// <summary>Pozisyonun ve geçmiş işlemin yönü; OzelEa int'e çevirir (0 alış, 1 satış).</summary>
    public enum PositionType
    {
        Buy = 0,
        Sell = 1,
    }

    /// <summary>Bekleyen emir türü; sunucunun metni Expert.OrderTypeText ile eşlenir.</summary>
    public enum OrderType
    {
        BuyLimit,
        SellLimit,
        BuyStop,
        SellStop,
        BuyStopLimit,
        SellStopLimit,
    }
}

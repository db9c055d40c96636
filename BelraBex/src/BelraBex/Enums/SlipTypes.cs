namespace BelraBex.Enums
{
    /// <summary>
    /// What a queued POS slip is; kept as its number in SlipQueue.SlipType.
    /// </summary>
    public enum SlipTypes
    {
        /// <summary>
        /// Numbers run from 0 in this order. Reordering changes the meaning of queued rows.
        /// </summary>
        Order,
        PlateControl,
        Docket,
        Cashup,
        Payout,
        CashDrawer
    }
}

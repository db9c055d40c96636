namespace BelraBex.Structs
{
    /// <summary>
    /// One line of an order as the POS shows it.
    /// </summary>
    public class PosTransactionListViewDetails
    {
        public int ProductID { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Decimal, so an order line can hold part of a unit.
        /// </summary>
        public decimal Quantity { get; set; }
    }
}

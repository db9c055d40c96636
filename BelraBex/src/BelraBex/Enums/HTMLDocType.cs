namespace BelraBex.Enums
{
    /// <summary>
    /// The documents that are made from HTML templates. Invoice/Receipt and CustomerInvoice/CustomerStatement are the
    /// older and newer names the two PDF layouts use.
    /// </summary>
    public enum HTMLDocType
    {
        /// <summary>
        /// No numbers are given, so each member's value follows this order.
        /// </summary>
        Invoice,
        Receipt,
        QuickQuote,
        CustomerInvoice,
        CustomerStatement
    }
}

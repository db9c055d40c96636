namespace BelraBex
{
    /// <summary>
    /// Contacts.
    /// </summary>
    public class SdhContact
    {
        /// <summary>The kind of taxpayer a buyer is; the values are those of SdhInvoice.BuyerType (0 business, 1 individual).</summary>
        public enum BuyerType
        {
            /// <summary>
            /// The order fixes the values, Corporate 0 and Individual 1, to match
            /// SdhInvoice.BuyerType; a member inserted above these would shift them.
            /// </summary>
            Corporate,
            Individual
        }
    }
}

using System;

namespace BelraBex.Structs
{
    /// <summary>
    /// A payment or expense of a debtor, or the part of a payment allocated to an invoice (mInvoiceID).
    /// </summary>
    public struct DebtorTrans
    {
        public int mTransactionID;
        /// <summary>
        /// An allocation links to the invoice here and to its payment or expense through
        /// mTransactionID.
        /// </summary>
        public int mInvoiceID;
        public DateTime mDate;
        public string mDescription;
        public decimal mAmount;
    }
}

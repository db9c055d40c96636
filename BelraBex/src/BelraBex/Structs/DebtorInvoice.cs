using System;

namespace BelraBex.Structs
{
    /// <summary>
    /// An invoice on a debtor's statement.
    /// </summary>
    public struct DebtorInvoice
    {
        /// <summary>
        /// Statements never show invoices with an id of 0 or below.
        /// </summary>
        public int mInvoiceID;
        public DateTime mDate;
        public string mDescription;
        public string mVoucher;
        public decimal mTotal;
        /// <summary>What is still owed on the invoice.</summary>
        public decimal balance;
    }
}

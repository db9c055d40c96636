using System;

namespace BelraBex.Structs
{
    /// <summary>
    /// A commission transaction of a debtor, and whether and when it was paid.
    /// </summary>
    public struct DebtorCommTrans
    {
        public bool mIsPaid;
        /// <summary>
        /// Custom statements filter paid commissions by this date, not by mDate.
        /// </summary>
        public DateTime mDatePaid;
        public DateTime mDate;
        public string mDescription;
        public decimal mAmount;
    }
}

using System;
using SBase;

namespace StandalonePOS
{
    /// <summary>
    /// This Structure holds the required information to process the payout
    /// </summary>
    public struct Payout
    {
        /// <summary>
        /// Copied by value like Account. When unset, DateCreated is DateTime.MinValue, Amount is
        /// zero, the strings are null and Closed is false.
        /// </summary>
        public int TransactionID;
        public int UserID;
        public String UserName;
        public DateTime DateCreated;
        public decimal Amount;
        public String PayoutReason;
        public String TableName;
        public bool Closed;

    }
}

using SBase;

namespace StandalonePOS
{
    /// <summary>
    /// This Structure holds the required information to process the order
    /// </summary>
    public struct Account
    {
        /// <summary>
        /// As a struct, an Account is copied on assignment and when passed by value, so changing
        /// BalanceAvail on a copy leaves the caller's value unchanged. An unset Account has null
        /// strings, zero amounts and HasCreditLimit false.
        /// </summary>
        public string AccountNumber;
        public string Name;
        public int AccountID;
        public decimal CreditLimit;
        public decimal BalanceAvail;
        public decimal TotalAvail;
        public bool HasCreditLimit;
    }
}

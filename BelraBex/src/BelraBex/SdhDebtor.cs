using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// A debtor (an account, or the folio of a reservation) and the transactions its statement shows.
    /// </summary>
    public class SdhDebtor
    {
        public int AccountID { get; set; }
        public int ReservationID { get; set; }
        public List<Structs.DebtorInvoice> DebtorInvoices { get; set; }
        /// <summary>The parts of payments and expenses allocated to invoices.</summary>
        public List<Structs.DebtorTrans> PaymentAllocations { get; set; }
        /// <summary>
        /// The whole payments and expenses, beside the allocated parts of them that
        /// PaymentAllocations holds.
        /// </summary>
        public List<Structs.DebtorTrans> DebtorPayments { get; set; }
        public List<Structs.DebtorTrans> DebtorExpenses { get; set; }
        public List<Structs.DebtorCommTrans> DebtorCommisionsPaid { get; set; }
    }
}

/*
 * Holds the columns of a Transactions row, loads every row of one invoice and separates the tax
 * contained in a tax-inclusive amount. LoadForInvoice selects a fixed list of columns and maps
 * them to properties by position. SdhInvoice.loadUnsigned calls it for each invoice once its own
 * reader has closed.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    /// <summary>
    /// A transaction of an invoice, a row of the table Transactions: a sale (ProductID), an expense (ExpenseTypeID),
    /// a payment (PaymentTypeID) or a levy (LevyID) charged on another transaction (LevySource_TransactionID).
    /// Amounts include tax.
    /// </summary>
    public partial class SdhTransaction
    {
        public int TransactionID { get; set; }
        public int ProductID { get; set; }
        public int ExpenseTypeID { get; set; }
        public int PaymentTypeID { get; set; }
        public int LevyID { get; set; }
        public int LevySource_TransactionID { get; set; }
        public int ReservationID { get; set; }
        public decimal Amount { get; set; }
        /// <summary>The amount with the levies charged on it; 0 when none are.</summary>
        public decimal AmountInclLevies { get; set; }
        public decimal UnitPrice { get; set; }
        public int Quantity { get; set; }
        public string Comments { get; set; }
        public int Tax1ID { get; set; }
        public decimal Tax1 { get; set; }
        /// <summary>
        /// Tax1Perc is a double while CalcTax takes a decimal, so callers convert it first.
        /// </summary>
        public double Tax1Perc { get; set; }

        /// <summary>The tax included in an amount at the percentage.</summary>
        public static decimal CalcTax(decimal pAmount, decimal pTaxPerc)
        {
            // The amount already includes tax, so the tax is amount × p / (100 + p). Example: 115
            // at 15 gives 115 × 15 / 115 = 15, which leaves 100 before tax.
            return pAmount * pTaxPerc / (100 + pTaxPerc);
        }

        /// <summary>The transactions of the invoice, in the order they were made.</summary>
        internal static List<SdhTransaction> LoadForInvoice(int pInvoiceID)
        {
            List<SdhTransaction> transactions = new List<SdhTransaction>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The column order here must match the reader ordinals 0 to 14 below. Ordering by
                // TransactionID keeps the rows in id order.
                iDB.CreateCommand("SELECT TransactionID, ProductID, ExpenseTypeID, PaymentTypeID, LevyID, LevySource_TransactionID, ReservationID, Amount, " +
                                  "AmountInclLevies, UnitPrice, Quantity, Comments, Tax1ID, Tax1, Tax1Perc FROM Transactions WHERE InvoiceID=@InvoiceID ORDER BY TransactionID");
                iDB.AddParameter("@InvoiceID", DbType.Int32, pInvoiceID);
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Quantity is read with SQLGetId. Tax1Perc goes through Utils.SQLGetDouble
                        // on the raw value because its property is a double.
                        transactions.Add(new SdhTransaction
                        {
                            TransactionID = iDB.SQLGetId(reader, 0),
                            ProductID = iDB.SQLGetId(reader, 1),
                            ExpenseTypeID = iDB.SQLGetId(reader, 2),
                            PaymentTypeID = iDB.SQLGetId(reader, 3),
                            LevyID = iDB.SQLGetId(reader, 4),
                            LevySource_TransactionID = iDB.SQLGetId(reader, 5),
                            ReservationID = iDB.SQLGetId(reader, 6),
                            Amount = iDB.SQLGetDecimal(reader, 7),
                            AmountInclLevies = iDB.SQLGetDecimal(reader, 8),
                            UnitPrice = iDB.SQLGetDecimal(reader, 9),
                            Quantity = iDB.SQLGetId(reader, 10),
                            Comments = iDB.SQLGetString(reader, 11),
                            Tax1ID = iDB.SQLGetId(reader, 12),
                            Tax1 = iDB.SQLGetDecimal(reader, 13),
                            Tax1Perc = Utils.SQLGetDouble(reader.GetValue(14))
                        });
                    }
                }
            }
            // The list is empty when the invoice has no transactions.
            return transactions;
        }
    }
}

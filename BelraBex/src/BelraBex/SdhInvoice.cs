using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// An invoice or a credit note (IsCreditNote, against OriginalInvoiceID), a row of the table Invoices, with what the
    /// fiscal device (ESD, EFRIS) returned when it was signed (ESDPrinted).
    /// </summary>
    public class SdhInvoice
    {
        public int InvoiceID { get; set; }
        public int UserID { get; set; }
        public DateTime IssueDate { get; set; }
        public string BuyerTPIN { get; set; }
        public string BuyerRegName { get; set; }
        public string BuyerAddress { get; set; }
        /// <summary>0 business, 1 individual, 2 foreigner (EfrisESDInterface.BuyerType).</summary>
        public int BuyerType { get; set; }
        /// <summary>True once the ESD has signed it (or there was nothing for it to sign).</summary>
        public bool ESDPrinted { get; set; }
        /// <summary>The ESD's id and number of the invoice; of a credit note, those of its original invoice.</summary>
        public string ESDInvoiceCode { get; set; }
        public string ESDInvoiceNumber { get; set; }
        public List<SdhTransaction> Transactions { get; set; }

        /// <summary>The invoices not yet signed by the ESD issued since the date, each with its transactions.</summary>
        public static List<SdhInvoice> getUnsignedESDInvoices(DateTime pStartDate)
        {
            return loadUnsigned(false, pStartDate);
        }

        /// <summary>The credit notes not yet signed by the ESD issued since the date, each with its transactions.</summary>
        public static List<SdhInvoice> getUnsignedESDCredNotes(DateTime pStartDate)
        {
            return loadUnsigned(true, pStartDate);
        }

        /// <summary>
        /// Shared by both public loaders. A NULL IsCreditNote counts as an invoice and a NULL
        /// ESDPrinted as unsigned; the start date is inclusive, and rows come in InvoiceID order.
        /// </summary>
        static List<SdhInvoice> loadUnsigned(bool pCreditNotes, DateTime pStartDate)
        {
            List<SdhInvoice> invoices = new List<SdhInvoice>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // A credit note takes the ESD code and number of the invoice its OriginalInvoiceID
                // finds; when that finds no row, the LEFT JOIN gives NULL and the row's own values
                // are used instead.
                iDB.CreateCommand("SELECT i.InvoiceID, i.UserID, i.IssueDate, i.BuyerTPIN, i.BuyerRegName, i.BuyerAddress, i.BuyerType, i.ESDPrinted, " +
                                  "IFNULL(o.ESDInvoiceCode, i.ESDInvoiceCode), IFNULL(o.ESDInvoiceNumber, i.ESDInvoiceNumber) " +
                                  "FROM Invoices i LEFT JOIN Invoices o ON o.InvoiceID=i.OriginalInvoiceID " +
                                  "WHERE IFNULL(i.IsCreditNote, 0)=@IsCreditNote AND IFNULL(i.ESDPrinted, 0)=0 AND i.IssueDate>=@StartDate ORDER BY i.InvoiceID");
                iDB.AddParameter("@IsCreditNote", DbType.Boolean, pCreditNotes);
                iDB.AddParameter("@StartDate", DbType.DateTime, pStartDate);
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        invoices.Add(new SdhInvoice
                        {
                            InvoiceID = iDB.SQLGetId(reader, 0),
                            UserID = iDB.SQLGetId(reader, 1),
                            IssueDate = iDB.SQLGetDateTime(reader, 2),
                            BuyerTPIN = iDB.SQLGetString(reader, 3),
                            BuyerRegName = iDB.SQLGetString(reader, 4),
                            BuyerAddress = iDB.SQLGetString(reader, 5),
                            BuyerType = iDB.SQLGetId(reader, 6),
                            ESDPrinted = iDB.SQLGetBoolean(reader, 7),
                            ESDInvoiceCode = iDB.SQLGetString(reader, 8),
                            ESDInvoiceNumber = iDB.SQLGetString(reader, 9)
                        });
                    }
                }
            }
            // Transactions are loaded only after the reader and its handler are disposed, so each
            // LoadForInvoice query runs with no other reader open. This costs one more query per
            // invoice, and an invoice with no transactions gets an empty list, not null.
            foreach (SdhInvoice invoice in invoices)
                invoice.Transactions = SdhTransaction.LoadForInvoice(invoice.InvoiceID);
            return invoices;
        }

        /// <summary>
        /// Stores what the ESD returned and marks the document signed: of an invoice its QR code, anti-fake code, invoice
        /// number and id (and the write-off transaction signed, -1 when none); of a credit note the application's reference.
        /// </summary>
        public static bool UpdateESDConfirmation(int pInvoiceID, string pQRCodeOrReference, string pAntifakeCode, string pInvoiceNumber, string pInvoiceCode,
                                                 bool pIsCreditNote, int pTransactionID)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The credit-note statement needs IsCreditNote=1 exactly, while the invoice one
                // treats NULL as 0. When pIsCreditNote does not match the row's kind, nothing
                // changes and the result is false. All six parameters are added whichever
                // statement runs.
                if (pIsCreditNote)
                    iDB.CreateCommand("UPDATE Invoices SET ESDReferenceNo=@Code, ESDPrinted=1 WHERE InvoiceID=@InvoiceID AND IsCreditNote=1");
                else
                    iDB.CreateCommand("UPDATE Invoices SET ESDQRCode=@Code, ESDAntifakeCode=@AntifakeCode, ESDInvoiceNumber=@InvoiceNumber, " +
                                      "ESDInvoiceCode=@InvoiceCode, ESDTransactionID=@TransactionID, ESDPrinted=1 WHERE InvoiceID=@InvoiceID AND IFNULL(IsCreditNote, 0)=0");
                iDB.AddParameter("@InvoiceID", DbType.Int32, pInvoiceID);
                iDB.AddParameter("@Code", DbType.String, pQRCodeOrReference);
                iDB.AddParameter("@AntifakeCode", DbType.String, pAntifakeCode);
                iDB.AddParameter("@InvoiceNumber", DbType.String, pInvoiceNumber);
                iDB.AddParameter("@InvoiceCode", DbType.String, pInvoiceCode);
                iDB.AddParameter("@TransactionID", DbType.Int32, pTransactionID);
                // True when a row was updated; false for an unknown id or a kind mismatch.
                return iDB.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>Saves the invoice's buyer and ESD state, by the user.</summary>
        public bool SaveInvoice(int pUserID, out string pMessage)
        {
            pMessage = string.Empty;
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // UserID is overwritten with the saving user. ESDPrinted is written from this
                // object, so a save can also clear the signed flag.
                iDB.CreateCommand("UPDATE Invoices SET UserID=@UserID, BuyerTPIN=@BuyerTPIN, BuyerRegName=@BuyerRegName, BuyerAddress=@BuyerAddress, " +
                                  "BuyerType=@BuyerType, ESDPrinted=@ESDPrinted WHERE InvoiceID=@InvoiceID");
                // InvoiceID is the only key, so it must be set before saving.
                iDB.AddParameter("@InvoiceID", DbType.Int32, InvoiceID);
                iDB.AddParameter("@UserID", DbType.Int32, pUserID);
                iDB.AddParameter("@BuyerTPIN", DbType.String, BuyerTPIN);
                iDB.AddParameter("@BuyerRegName", DbType.String, BuyerRegName);
                iDB.AddParameter("@BuyerAddress", DbType.String, BuyerAddress);
                iDB.AddParameter("@BuyerType", DbType.Int32, BuyerType);
                iDB.AddParameter("@ESDPrinted", DbType.Boolean, ESDPrinted);
                if (iDB.ExecuteNonQuery() > 0)
                    return true;
            }
            // Any save that changed no row is reported as a missing invoice; e.g. InvoiceID 42
            // gives "Invoice 42 does not exist".
            pMessage = "Invoice " + InvoiceID + " does not exist";
            return false;
        }
    }
}

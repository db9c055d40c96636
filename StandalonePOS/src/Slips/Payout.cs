/*
 * Builds one printable payout slip per transaction of a print request, all aimed at the printer of
 * the request's terminal. GetSlips loads the terminal once, then for each transaction ID calls
 * Load, which reads the payout row joined to its user in one query, and skips any ID that has no
 * row. Each payout found becomes a header with its number, user, reason and date, then an AMOUNT
 * line, wrapped as a SlipData of type Payout that carries the request's raw-print flag.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using BelraBex;
using BelraBex.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Models;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// A slip per payout (money paid out of the till), printed at the terminal's printer.
    /// </summary>
    public static class Payout
    {
        public static List<SlipData> GetSlips(IPayout pItem)
        {
            List<SlipData> Retval = new List<SlipData>();
            // Read once before the loop, so every slip of the request goes to the same printer.
            string printer = SdhTerminals.Load(pItem.POSTerminalID).Printer;
            foreach (int transactionID in pItem.TransactionIDs)
            {
                StandalonePOS.Payout? payout = Load(transactionID);
                // An ID with no Payouts row yields no slip and does not stop the rest, so the
                // returned list can be shorter than TransactionIDs, or empty.
                if (payout == null)
                    continue;

                // SlipText.Header leaves out any of these lines that ends in ": ", which happens
                // when the appended value is empty, e.g. "Reason: " + "".
                StringBuilder text = SlipText.Header("PAYOUT " + payout.Value.TransactionID, "User: " + payout.Value.UserName,
                    "Reason: " + payout.Value.PayoutReason, "Date: " + payout.Value.DateCreated.ToString("yyyy-MM-dd HH:mm"));
                text.AppendLine(SlipText.Line("AMOUNT", payout.Value.Amount));
                Retval.Add(SlipText.Slip(SlipTypes.Payout, pItem.PrintRaw, printer, text));
            }
            return Retval;
        }

        static StandalonePOS.Payout? Load(int pTransactionID)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The LEFT JOIN keeps the payout even when no Users row matches. The user name is
                // joined in SQL as first name, space, last name. The column order here is the
                // index order read below, 0 to 5.
                iDB.CreateCommand("SELECT p.TransactionID, p.UserID, u.FirstName || ' ' || u.LastName, p.DateCreated, p.Amount, p.PayoutReason " +
                                  "FROM Payouts p LEFT JOIN Users u ON u.UserID = p.UserID WHERE p.TransactionID=@TransactionID");
                iDB.AddParameter("@TransactionID", DbType.Int32, pTransactionID);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return new StandalonePOS.Payout()
                    {
                        TransactionID = iDB.SQLGetId(reader, 0),
                        UserID = iDB.SQLGetId(reader, 1),
                        UserName = iDB.SQLGetString(reader, 2),
                        DateCreated = iDB.SQLGetDateTime(reader, 3),
                        Amount = iDB.SQLGetDecimal(reader, 4),
                        PayoutReason = iDB.SQLGetString(reader, 5)
                    };
                }
            }
        }
    }
}

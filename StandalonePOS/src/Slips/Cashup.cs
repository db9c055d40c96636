/*
 * Builds the cashup slip from one row of Cashups: the cash, card and account totals, their sum and
 * the payouts, under a header naming the cashup and the user. The slip goes to the printer of the
 * item's terminal, and an unknown cashup yields an empty list.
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
    /// The slip of a cashup: its totals per kind of payment and the payouts.
    /// </summary>
    public static class Cashup
    {
        public static List<SlipData> GetSlips(ICashup pItem)
        {
            List<SlipData> Retval = new List<SlipData>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT Cash, Card, Account, Payouts FROM Cashups WHERE CashupID=@CashupID");
                iDB.AddParameter("@CashupID", DbType.Int32, pItem.CashupID);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    // No row means no slip; the empty list returns before any printer lookup.
                    if (!reader.Read())
                        return Retval;

                    decimal cash = iDB.SQLGetDecimal(reader, 0), card = iDB.SQLGetDecimal(reader, 1), account = iDB.SQLGetDecimal(reader, 2);
                    StringBuilder text = SlipText.Header("CASHUP " + pItem.CashupID, "User: " + SlipText.UserName(pItem.UserID));
                    text.AppendLine(SlipText.Line("Cash", cash)).AppendLine(SlipText.Line("Card", card)).AppendLine(SlipText.Line("Account", account));
                    // TOTAL covers cash, card and account only; payouts are printed beside it but
                    // not subtracted, e.g. 100 + 50 + 20 gives 170 whatever the payouts are.
                    text.AppendLine(SlipText.Line("TOTAL", cash + card + account)).AppendLine(SlipText.Line("Payouts", iDB.SQLGetDecimal(reader, 3)));
                    Retval.Add(SlipText.Slip(SlipTypes.Cashup, pItem.PrintRaw, SdhTerminals.Load(pItem.POSTerminalID).Printer, text));
                }
            }
            return Retval;
        }
    }
}

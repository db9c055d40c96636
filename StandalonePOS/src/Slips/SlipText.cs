/*
 * Shared text layout and lookups for the slip builders: a 40-character width, a header that ends
 * with the print time and a dashed rule, right-aligned amount lines, quantity prefixes, and the
 * wrapping of finished text into SlipData. Name lookups go through GarletorCache.ReadString.
 * TabLines reads a tab's lines from TabTransactions in ascending TransactionID order, optionally
 * limited to given transaction IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using BelraBex;
using BelraBex.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Models;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// What the slip builders share: the text layout of a slip and the names they look up.
    /// </summary>
    static class SlipText
    {
        /// <summary>
        /// Character width of a slip: Line aligns amounts to it and Header draws its rule this many
        /// dashes long.
        /// </summary>
        const int Width = 40;

        /// <summary>The title, the lines given (a label without a value is left out), the time and a rule.</summary>
        public static StringBuilder Header(string pTitle, params string[] pLines)
        {
            StringBuilder text = new StringBuilder().AppendLine(pTitle);
            // A line ending in ": " is a label whose value came out empty, so it is skipped. The
            // title is always kept.
            foreach (string line in pLines.Where(l => !l.EndsWith(": ")))
                text.AppendLine(line);
            // The time printed is the moment the slip text is built.
            return text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm")).AppendLine(new string('-', Width));
        }

        public static string Line(string pLeft, decimal pAmount)
        {
            string amount = pAmount.ToString("0.00", CultureInfo.InvariantCulture);
            // Pads the label so that label, one space and amount total Width. For 12.5 the amount
            // is "12.50" (5 characters), so the label is padded to 34 and the line is 40 long. A
            // label longer than that is not cut, so the line then runs past Width.
            return pLeft.PadRight(Width - amount.Length - 1) + " " + amount;
        }

        public static string Quantity(decimal pQuantity)
        {
            // Whole quantities print without decimals: 2 gives "2 x ", and 1.5 gives "1.5 x ".
            return pQuantity.ToString("0.##", CultureInfo.InvariantCulture) + " x ";
        }

        public static SlipData Slip(SlipTypes pType, bool pPrintRaw, string pPrinterName, StringBuilder pText)
        {
            return new SlipData() { SlipType = (int)pType, PrintRaw = pPrintRaw, PrinterName = pPrinterName, SlipText = pText.ToString() };
        }

        public static string UserName(int pUserID)
        {
            return GarletorCache.ReadString("SELECT FirstName || ' ' || LastName FROM Users WHERE UserID=@ID", pUserID);
        }

        public static string TabName(int pPosTabID)
        {
            return GarletorCache.ReadString("SELECT TabName FROM PosTabs WHERE PosTabID=@ID", pPosTabID);
        }

        /// <summary>A tab's transactions, or only the given ones of it.</summary>
        public static List<DocketLine> TabLines(int pPosTabID, List<int> pTransactionIDs = null)
        {
            List<DocketLine> lines = new List<DocketLine>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                string sql = "SELECT Description, Quantity, Amount FROM TabTransactions WHERE PosTabID=@PosTabID";
                // A null list means every transaction of the tab.
                if (pTransactionIDs != null)
                    sql += " AND TransactionID IN (" + string.Join(",", pTransactionIDs) + ")";
                // The ORDER BY is added after the optional IN clause, so it always ends the
                // statement.
                iDB.CreateCommand(sql + " ORDER BY TransactionID");
                iDB.AddParameter("@PosTabID", DbType.Int32, pPosTabID);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                        lines.Add(new DocketLine() { Description = iDB.SQLGetString(reader, 0), Quantity = iDB.SQLGetDecimal(reader, 1), Amount = iDB.SQLGetDecimal(reader, 2) });
                }
            }
            // Empty when no rows match. PlateControlSlip then returns no slip.
            return lines;
        }
    }
}

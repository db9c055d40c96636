using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelraBex;
using BelraBex.Enums;
using POSSlipBuilder.Models;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// The docket (bill) of a tab: its transactions with the account, room and user, as raw text or as data to draw.
    /// </summary>
    public static class Docket
    {
        /// <summary>
        /// Gives one slip, or an empty list when the tab has no transactions.
        /// </summary>
        public static List<SlipData> GetSlips(IDocket pItem)
        {
            DocketConstructionData data = GetFormattedSlipData(pItem);
            // Null here means the tab had no lines, so nothing is printed.
            if (data == null)
                return new List<SlipData>();

            StringBuilder text = SlipText.Header("DOCKET", "Account: " + data.AccountName, "Room: " + data.RoomName, "User: " + data.UserName);
            foreach (DocketLine line in data.Lines)
                text.AppendLine(SlipText.Line(SlipText.Quantity(line.Quantity) + line.Description, line.Amount));
            text.AppendLine(SlipText.Line("TOTAL", data.Total));
            return new List<SlipData>() { SlipText.Slip(SlipTypes.Docket, pItem.PrintRaw, data.PrinterName, text) };
        }

        /// <summary>The docket's data, or null when the tab has no transactions.</summary>
        public static DocketConstructionData GetFormattedSlipData(IDocket pItem)
        {
            List<DocketLine> lines = SlipText.TabLines(pItem.PosTabID);
            if (lines.Count == 0)
                return null;

            // Trim drops the joining space when one name part is empty, so "Ann" + " " + "" gives
            // "Ann". Total is the sum of the line amounts: lines of 10.50 and 4.00 total 14.50.
            return new DocketConstructionData()
            {
                PrinterName = SdhTerminals.Load(pItem.POSTerminalID).Printer,
                AccountName = pItem.AccountName,
                RoomName = pItem.RoomName,
                UserName = (pItem.UserFirstName + " " + pItem.UserLastName).Trim(),
                Lines = lines,
                Total = lines.Sum(l => l.Amount)
            };
        }
    }
}

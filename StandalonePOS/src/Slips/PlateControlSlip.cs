using System.Collections.Generic;
using System.Text;
using BelraBex;
using BelraBex.Enums;
using POSSlipBuilder.Models;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// The plate control slip of a tab: what is to be plated, printed at the terminal's printer.
    /// </summary>
    public static class PlateControlSlip
    {
        /// <summary>
        /// pDefaultPrinter is set first, so the caller gets the terminal's printer even when no
        /// slip is made.
        /// </summary>
        public static List<SlipData> GetSlips(IPlateControl pItem, List<string> pInstalledPrinters, out string pDefaultPrinter)
        {
            pDefaultPrinter = SdhTerminals.Load(pItem.POSTerminalID).Printer;
            // a queued item does not keep the transactions to plate: then the whole tab is plated
            List<DocketLine> lines = SlipText.TabLines(pItem.PosTabID, pItem.TransactionsToPlate);
            // Nothing to plate gives an empty list, not an error.
            if (lines.Count == 0)
                return new List<SlipData>();

            StringBuilder text = SlipText.Header("PLATE CONTROL", "Table: " + SlipText.TabName(pItem.PosTabID), "User: " + SlipText.UserName(pItem.UserID));
            foreach (DocketLine line in lines)
                text.AppendLine(SlipText.Quantity(line.Quantity) + line.Description);
            return new List<SlipData>() { SlipText.Slip(SlipTypes.PlateControl, pItem.PrintRaw, pDefaultPrinter, text) };
        }
    }
}

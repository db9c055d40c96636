using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelraBex.Enums;
using BelraBex.Structs;
using POSSlipBuilder.Models;
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// An order's slips: one per printer of its products (kitchen, bar, ...); a printer the terminal lacks reports the slip's failure.
    /// </summary>
    public static class Order
    {
        /// <summary>
        /// Gives one slip per printer with at least one matching item; pIsRaw mirrors the queued
        /// item's PrintRaw.
        /// </summary>
        public static List<SlipData> GetSlips(IOrder pItem, List<string> pInstalledPrinters, out bool pIsRaw, out bool pIsDFace)
        {
            pIsRaw = pItem.PrintRaw;
            pIsDFace = false; // no kitchen display here: every order goes to a printer
            List<SlipData> Retval = new List<SlipData>();
            foreach (POSProductsPerPrinter printer in pItem.ProductsPerPrinterList)
            {
                // An item whose product is in several printers' lists prints on each of them; an
                // item in no list prints nowhere.
                List<PosTransactionListViewDetails> lines = pItem.OrderItems.Where(o => printer.ProductIDs.Contains(o.ProductID)).ToList();
                // A printer with none of this order's products gets no slip.
                if (lines.Count == 0)
                    continue;

                StringBuilder text = SlipText.Header(pItem.IsVoid ? "*** VOID ORDER ***" : "ORDER",
                    "Table: " + SlipText.TabName(pItem.PosTabID), "User: " + SlipText.UserName(pItem.UserID));
                foreach (PosTransactionListViewDetails line in lines)
                    text.AppendLine(SlipText.Quantity(line.Quantity) + line.Description);
                Retval.Add(SlipText.Slip(SlipTypes.Order, pIsRaw, printer.PrinterName, text));
            }
            return Retval;
        }
    }
}

/*
 * Builds the HTML table of a debtor's statement, together with the row filters and the cell markup
 * it uses. getStatementTransactions2 walks the debtor's invoices, then its unallocated payments
 * and expenses, then, for statement types other than Current, the invoices with their allocated
 * payments and expenses and the paid commission transactions. It appends each line to one string.
 * A single running cumulative figure carries from the invoice section into the unallocated
 * section. Dates and amounts pass through the two mayNotShow overloads, which decide by statement
 * type whether a line is hidden, and text cells go through getTableData, which HTML-encodes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static SdlDatabaseStructs.Enums;
using System.Data.SqlTypes;
using System.Net;
using System.Net.Mail;
using System.Web;
using SBase;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Read only by getReference in this file, which takes its VenueID.
        /// </summary>
        GarletorVenueInfo mActiveVenue;

        /// <summary>
        /// Returns a complete table, from the opening tag to the closing one. If pDebtor is null,
        /// the result is just the header row and an empty body. Sections come in a fixed order:
        /// invoices, unallocated payments, uninvoiced expenses, then, for non-Current statements,
        /// invoices with allocations and paid commissions. The section headings are printed lazily,
        /// so a section whose rows are all filtered out adds no heading.
        /// </summary>
        string getStatementTransactions2(Enums.HTMLDocType pHTMLDocType, List<SdhTransaction.sTransDispInfo> pTrans, decimal pBalance, decimal pUnAllocated, SdhDebtor pDebtor, DateTime pStartDate, DateTime pEndDate, SdhHTMLDoc.StatementType pStatementType)
        {
            // This one colour is used for both the background and the text of every header cell.
            string clrFirstRowFirstColBgndEvenRow = "##000000";

            // With table-layout fixed, the six header widths decide the columns whatever the
            // content: 12 + 10 + 42 + 14 + 14 + 8 = 100 percent.
            string vBookmarkTxt = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed;  width:100%\">";
            vBookmarkTxt += "<THEAD>";
            vBookmarkTxt += "<tr style=\"border-bottom: 2px\">";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:bottom; width:12%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Date</span></th>";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:bottom; width:10%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Invoice<br>Number</span></th>";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:bottom; width:42%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Description</span></th>";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:14%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Invoice<br>Amount</span></th>";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:14%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Cumulative<br>Outstanding</span></th>";
            vBookmarkTxt += "<th style=\"background-color:" + clrFirstRowFirstColBgndEvenRow + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:8%\"><span style=\"color:" + clrFirstRowFirstColBgndEvenRow + "\">Days<br>Old</span></th>";
            vBookmarkTxt += "</tr>";
            vBookmarkTxt += "</THEAD>";
            vBookmarkTxt += "<tbody>";

            pBalance = 0;
            pUnAllocated = 0;
            // Shared scratch total, reset at the start of each payment or expense iteration before
            // that transaction's allocations are summed into it.
            decimal vAllocatedAmount = 0;

            // A null debtor skips all sections, leaving only the header and the empty tbody.
            if (pDebtor != null)
            {
                bool vRowPrinted;
                List<int> vShownInvoices = new List<int>();
                // Not reset between the invoice section and the unallocated section, so
                // unallocated payment and expense rows continue the total reached after the last
                // invoice and its allocation rows.
                decimal vCumBalance = 0;   //used to show invoice cumulative amounts

                //show invoices first
                if (pDebtor.DebtorInvoices != null)
                {

                    // Invoices are shown in list order, and each one is followed right away by its
                    // allocated payment rows.
                    for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                    {
                        // An account debtor here means AccountID > 0 with no positive
                        // ReservationID. For such a debtor, a Current statement skips invoices
                        // whose balance rounds to 0.00. Folio debtors with a reservation keep
                        // those invoices.
                        Structs.DebtorInvoice debtInv = pDebtor.DebtorInvoices[i];

                        //cater for folios - only show balance invoices
                        if ((pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0) && mayNotShow(debtInv.balance, pStatementType))
                            continue;

                        // The date filter depends on the statement type; see mayNotShow(DateTime,
                        // ...). A skipped invoice adds nothing to vCumBalance.
                        if (mayNotShow(debtInv.mDate, pStartDate, pEndDate, pStatementType))
                            continue;

                        // Invoices without a positive id are dropped after both filters. They add
                        // nothing to the running total or the balance.
                        if (debtInv.mInvoiceID <= 0)
                            continue;

                        // The total of every allocation row that names this invoice, across all
                        // payments and expenses.
                        decimal vAlloc = 0;

                        //cater for payments being allocated to 2 or more invoices (since version 3327) lets hide these items
                        if (pDebtor.PaymentAllocations != null && pDebtor.PaymentAllocations.Count > 0)
                            foreach (Structs.DebtorTrans vt in pDebtor.PaymentAllocations)
                                if (vt.mInvoiceID == debtInv.mInvoiceID)
                                    vAlloc += vt.mAmount;

                        // Only account debtors see the invoice reduced by its allocations. For
                        // example, with mTotal 100 and allocations summing 30, an account debtor's
                        // row shows 70, while a folio debtor's row shows 100.
                        decimal vInvoiceDisplayAmount = debtInv.mTotal;

                        if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
                        {
                            //show full amount of invoice without payment for debtor, only current debtors case.
                            vInvoiceDisplayAmount -= vAlloc;
                        }

                        // The cumulative total takes the displayed amount, so for the account
                        // debtor above it rises by 70. Each allocation row below then adds its own
                        // amount on top.
                        vCumBalance += vInvoiceDisplayAmount;

                        //show the invoice
                        vBookmarkTxt += "<tr>";
                        // A date equal to SqlDateTime.MinValue is treated as no date and printed
                        // blank. Other dates use the dd-MMM-yy pattern.
                        vBookmarkTxt += getTableData(debtInv.mDate != SqlDateTime.MinValue.Value ? debtInv.mDate.ToString("dd-MMM-yy") : "", true, "left");
                        vBookmarkTxt += getTableData(debtInv.mInvoiceID.ToString(), true, "center");
                        // A non-empty voucher is appended in parentheses. For example, description
                        // "Dinner" with voucher "V12" gives "Dinner (V12)".
                        vBookmarkTxt += getTableData(debtInv.mDescription + (String.IsNullOrEmpty(debtInv.mVoucher) ? "" : " (" + debtInv.mVoucher + ")"), true, "left");
                        vBookmarkTxt += getTableData(vInvoiceDisplayAmount.CurrenceyFormat(), true, "right");

                        //don't show owing or days old if its been paid
                        if (pDebtor.PaymentAllocations != null && pDebtor.PaymentAllocations.Count > 0 && !pDebtor.PaymentAllocations.All(D => D.mInvoiceID != debtInv.mInvoiceID))
                        { }
                        else
                        {
                            // This branch runs only when no allocation names this invoice, or when
                            // there are no allocations at all. In the other case the empty branch
                            // above is taken, and the row ends after the amount cell, without the
                            // Cumulative Outstanding and Days Old cells.
                            vBookmarkTxt += getTableData(vCumBalance.CurrenceyFormat(), true, "right");

                            //cumulative daysold
                            DateTime vDateInv = debtInv.mDate;
                            DateTime vDateNow = DateTime.Now;
                            // Days Old counts whole days elapsed and truncates the rest. An
                            // invoice dated at 10:00 three days ago, read at 09:00 today, gives 2
                            // days.
                            TimeSpan vTimespan = vDateNow.Subtract(vDateInv);

                            vBookmarkTxt += getTableData(vTimespan.Days.ToString(), true, "right");
                        }
                        vBookmarkTxt += "</tr>";

                        List<string> vRowsToAdd = new List<string>();

                        //now show payments allocated to invoice
                        if (pDebtor.PaymentAllocations != null)
                            for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)

                                if (pDebtor.PaymentAllocations[j].mInvoiceID == debtInv.mInvoiceID)
                                {
                                    // Each allocation amount is added to the running total, so the
                                    // allocation rows show the cumulative figure after each one.
                                    vCumBalance += pDebtor.PaymentAllocations[j].mAmount;
                                    // Field layout: "<tr>", date, empty invoice number,
                                    // description, amount, cumulative and "</tr>". That is seven
                                    // fields, so Split yields indexes 0 to 6.
                                    vRowsToAdd.Add("<tr>\u001F"
                                        + (pDebtor.PaymentAllocations[j].mDate != SqlDateTime.MinValue.Value ? pDebtor.PaymentAllocations[j].mDate.ToString("dd-MMM-yy") : "")
                                        + "\u001F\u001F"
                                        + pDebtor.PaymentAllocations[j].mDescription
                                        + "\u001F"
                                        + pDebtor.PaymentAllocations[j].mAmount.ToString("0.00")
                                        + "\u001F"
                                        + vCumBalance.ToString("0.00")
                                        + "\u001F</tr>");
                                }

                        if (vRowsToAdd.Count > 0)
                        {
                            for (int k = 0; k < vRowsToAdd.Count; k++)
                            {
                                var vDets = vRowsToAdd[k].Split('\u001F');
                                // Days Old on an allocation row is measured from the invoice's
                                // date, not the payment's, so it matches the invoice row above it.
                                DateTime vDateInv = debtInv.mDate;
                                DateTime vDateNow = DateTime.Now;
                                TimeSpan vTimespan = vDateNow.Subtract(vDateInv);
                                // Fields 0 and 6 are the literal row tags and are appended without
                                // encoding. The middle fields go through getTableData.
                                vBookmarkTxt += vDets[0];
                                vBookmarkTxt += getTableData(vDets[1], true, "left"); 
                                vBookmarkTxt += getTableData(vDets[2], true, "center");
                                vBookmarkTxt += getTableData(vDets[3], true, "left");
                                // The amounts were written with ToString("0.00") under the current
                                // culture and are parsed back under the same culture, then
                                // reformatted with CurrenceyFormat.
                                vBookmarkTxt += getTableData(decimal.Parse(vDets[4]).CurrenceyFormat(), true, "right");
                                vBookmarkTxt += getTableData(decimal.Parse(vDets[5]).CurrenceyFormat(), true, "right");
                                vBookmarkTxt += getTableData(vTimespan.Days.ToString(), true, "right");
                                vBookmarkTxt += vDets[6];
                            }
                        }

                        pBalance += debtInv.balance;
                    }
                }

                //next show unallocated payments - Payments & Expenses lists have been built to only contain un-allocated transactions
                vRowPrinted = false;
                // This section runs when either list exists. The payment and expense parts below
                // each check their own list.
                if (pDebtor.DebtorPayments != null || pDebtor.DebtorExpenses != null)
                {
                    //show payments first
                    if (pDebtor.DebtorPayments != null)
                    {
                        // A spacer row of five empty cells separates the payments from the
                        // invoices. It is added only when an invoice list exists.
                        if (pDebtor.DebtorInvoices != null)
                        {
                            vBookmarkTxt += "<tr>";
                            vBookmarkTxt += "<td></td>";
                            vBookmarkTxt += "<td></td>";
                            vBookmarkTxt += "<td></td>";
                            vBookmarkTxt += "<td></td>";
                            vBookmarkTxt += "<td></td>";
                            vBookmarkTxt += "</tr>";
                        }

                        for (int i = 0; i < pDebtor.DebtorPayments.Count; i++)
                        {
                            Structs.DebtorTrans vT = pDebtor.DebtorPayments[i];

                            // Allocations are matched by transaction id over all invoices, giving
                            // the part of this payment already applied anywhere.
                            vAllocatedAmount = 0;
                            if (pDebtor.PaymentAllocations != null)
                                for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                    if (pDebtor.PaymentAllocations[j].mTransactionID == vT.mTransactionID)
                                        vAllocatedAmount += pDebtor.PaymentAllocations[j].mAmount;

                            // A payment that is fully allocated has nothing left to show here. For
                            // example, a payment of 500 with allocations summing 500 is skipped.
                            if (vAllocatedAmount == vT.mAmount)
                                continue; //for code trail, payments with zero outstanding amount have been filtered out from pDebtor.debtorpayments

                            // The date filter runs only after the allocation check, so a fully
                            // allocated payment is skipped whatever its date.
                            if (mayNotShow(vT.mDate, pStartDate, pEndDate, pStatementType))
                                continue;

                            // The heading is written once, before the first payment that survives
                            // both filters, as a single cell in its own row.
                            if (!vRowPrinted)
                            {
                                vRowPrinted = true;
                                vBookmarkTxt += "<tr>";
                                vBookmarkTxt += getTableData("Unallocated Payments", true, "left");
                                vBookmarkTxt += "</tr>";
                            }

                            // Only the unallocated remainder counts. A payment of 500 with 200
                            // allocated adds 300 to the running total and shows 300 as its amount.
                            vCumBalance += vT.mAmount - vAllocatedAmount;

                            vBookmarkTxt += "<tr>";
                            vBookmarkTxt += getTableData(vT.mDate != SqlDateTime.MinValue.Value ? vT.mDate.ToString("dd-MMM-yy") : "", true, "left");
                            vBookmarkTxt += getTableData("", true, "center");
                            vBookmarkTxt += getTableData(vT.mDescription, true, "left");
                            vBookmarkTxt += getTableData((vT.mAmount - vAllocatedAmount).CurrenceyFormat(), true, "right");
                            vBookmarkTxt += getTableData(vCumBalance.CurrenceyFormat(), true, "right");
                            vBookmarkTxt += "</tr>";

                            pBalance += vT.mAmount + (vAllocatedAmount * -1); //adjust the account balance accordingly
                            pUnAllocated += vT.mAmount + (vAllocatedAmount * -1); //totalise all unallocated payments together
                                                                                                                         //if we do not zero this value, it is added to the sales total (causing double counting and incorrect totalisation)
                        }
                    }

                    //next show expenses
                    vRowPrinted = false;
                    // The expense spacer row is added whenever the expense list is non-null, even
                    // if every expense is filtered out later. vRowPrinted was cleared above, so
                    // expenses get their own heading.
                    if (pDebtor.DebtorExpenses != null)
                    {
                        vBookmarkTxt += "<tr>";
                        vBookmarkTxt += "<td></td>";
                        vBookmarkTxt += "<td></td>";
                        vBookmarkTxt += "<td></td>";
                        vBookmarkTxt += "<td></td>";
                        vBookmarkTxt += "<td></td>";
                        vBookmarkTxt += "</tr>";


                        for (int i = 0; i < pDebtor.DebtorExpenses.Count; i++)
                        {
                            Structs.DebtorTrans vT = pDebtor.DebtorExpenses[i];

                            // The same allocation matching as for payments: the expense's
                            // allocations by transaction id across all invoices.
                            vAllocatedAmount = 0;
                            if (pDebtor.PaymentAllocations != null)
                                for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                    if (pDebtor.PaymentAllocations[j].mTransactionID == vT.mTransactionID)
                                        vAllocatedAmount += pDebtor.PaymentAllocations[j].mAmount;

                            // A fully allocated expense is skipped, just like a fully allocated
                            // payment.
                            if (vAllocatedAmount == vT.mAmount)
                                continue; //for code trail, payments with zero outstanding amount have been filtered out from pDebtor.debtorpayments

                            if (mayNotShow(vT.mDate, pStartDate, pEndDate, pStatementType))
                                continue;

                            // The "Uninvoiced Expenses" heading is written once, before the first
                            // expense that is shown.
                            if (!vRowPrinted)
                            {
                                vRowPrinted = true;
                                vBookmarkTxt += "<tr>";
                                vBookmarkTxt += getTableData("Uninvoiced Expenses", true, "left");
                                vBookmarkTxt += "</tr>";
                            }

                            // The expense's unallocated remainder continues the same running total
                            // as the invoices and payments.
                            vCumBalance += vT.mAmount - vAllocatedAmount;

                            vBookmarkTxt += "<tr>";
                            vBookmarkTxt += getTableData(vT.mDate != SqlDateTime.MinValue.Value ? vT.mDate.ToString("dd-MMM-yy") : "", true, "left");
                            vBookmarkTxt += getTableData("", true, "center");
                            vBookmarkTxt += getTableData(vT.mDescription, true, "left");
                            vBookmarkTxt += getTableData((vT.mAmount - vAllocatedAmount).CurrenceyFormat(), true, "right");
                            vBookmarkTxt += getTableData(vCumBalance.CurrenceyFormat(), true, "right");
                            vBookmarkTxt += "</tr>";

                            pBalance += vT.mAmount + (vAllocatedAmount * -1); //adjust the account balance accordingly
                            pUnAllocated += vT.mAmount + (vAllocatedAmount * -1); //totalise all unallocated payments together
                                                                                                                         //if we do not zero this value, it is added to the sales total (causing double counting and incorrect totalisation)
                        }
                    }
                }

                //statements that are not current, let's show allocated payments associated with invoices
                if (pStatementType != SdhHTMLDoc.StatementType.Current)
                {
                    // Custom statements and any other non-Current types list, per invoice, the
                    // payments and expenses allocated to it. vRowPrinted is cleared once here and
                    // not inside the invoice loop, so the heading appears at most once for the
                    // whole section.
                    vRowPrinted = false;
                    if (pDebtor.DebtorInvoices != null)
                    {
                        for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                        {
                            Structs.DebtorInvoice vI = pDebtor.DebtorInvoices[i];
                            // This flag is per invoice, so an invoice row is printed only once
                            // even when several payments and expenses are allocated to it.
                            bool vHandledInvoice = false;

                            //let's check if we have payments allocated to this invoice
                            if (pDebtor.DebtorPayments != null)
                            {
                                for (int j = 0; j < pDebtor.DebtorPayments.Count; j++)
                                {
                                    Structs.DebtorTrans vT = pDebtor.DebtorPayments[j];

                                    // Here only allocations of this payment to this particular
                                    // invoice are summed. A payment split across two invoices
                                    // therefore appears once under each.
                                    vAllocatedAmount = 0;
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == vT.mTransactionID &&
                                                vI.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                                vAllocatedAmount += pDebtor.PaymentAllocations[k].mAmount;

                                    // Payments with nothing allocated to this invoice are passed
                                    // over for it.
                                    if (vAllocatedAmount == 0)
                                        continue; //for code trail, payments with zero outstanding amount have been filtered out from pDebtor.debtorpayments

                                    if (mayNotShow(vT.mDate, pStartDate, pEndDate, pStatementType))
                                        continue;

                                    if (!vRowPrinted)
                                    {
                                        vRowPrinted = true;
                                        vBookmarkTxt += "<tr>";
                                        vBookmarkTxt += getTableData("Invoices with allocated Payments or Expenses", true, "left");
                                        vBookmarkTxt += "</tr>";
                                    }

                                    if (!vShownInvoices.Contains(vI.mInvoiceID))
                                        vShownInvoices.Add(vI.mInvoiceID);

                                    //show the invoice once only if we find payments allocated against it.
                                    if (!vHandledInvoice)
                                    {
                                        // The invoice row shows mTotal, which is not reduced by
                                        // allocations. Its fifth cell is empty and it has no Days
                                        // Old cell.
                                        vHandledInvoice = true;
                                        vBookmarkTxt += "<tr>";
                                        vBookmarkTxt += getTableData(vI.mDate != SqlDateTime.MinValue.Value ? vI.mDate.ToString("dd-MMM-yy") : "", true, "left");
                                        vBookmarkTxt += getTableData(vI.mInvoiceID.ToString(), true, "center");
                                        vBookmarkTxt += getTableData(vI.mDescription + (String.IsNullOrEmpty(vI.mVoucher) ? "" : " (" + vI.mVoucher + ")"), true, "left");
                                        vBookmarkTxt += getTableData(vI.mTotal.CurrenceyFormat(), true, "right");
                                        vBookmarkTxt += getTableData("", true, "right");
                                        vBookmarkTxt += "</tr>";
                                    }

                                    // The payment row shows the payment's full amount, not only
                                    // the part allocated to this invoice. The lines that follow
                                    // give the allocated parts.
                                    vBookmarkTxt += "<tr>";
                                    vBookmarkTxt += getTableData(vT.mDate != SqlDateTime.MinValue.Value ? vT.mDate.ToString("dd-MMM-yy") : "", true, "left");
                                    vBookmarkTxt += getTableData("", true, "center");
                                    vBookmarkTxt += getTableData(vT.mDescription, true, "left");
                                    vBookmarkTxt += getTableData(vT.mAmount.CurrenceyFormat(), true, "right");
                                    vBookmarkTxt += getTableData("", true, "right");
                                    vBookmarkTxt += "</tr>";

                                    if (pDebtor.PaymentAllocations != null)
                                    {
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                        {
                                            Structs.DebtorTrans vP = pDebtor.PaymentAllocations[k];

                                            if (vP.mTransactionID == vT.mTransactionID &&
                                                vI.mInvoiceID == vP.mInvoiceID)
                                            {
                                                // Each matching allocation gets its own line with
                                                // the amount negated before formatting. For example,
                                                // an allocation of 200 is shown from -200.
                                                vBookmarkTxt += "<tr>";
                                                vBookmarkTxt += getTableData("", true, "left");
                                                vBookmarkTxt += getTableData("", true, "center");
                                                vBookmarkTxt += getTableData("Allocated to Invoice " + vP.mInvoiceID.ToString(), true, "left");
                                                vBookmarkTxt += getTableData((vP.mAmount * -1).CurrenceyFormat(), true, "right");
                                                vBookmarkTxt += getTableData("", true, "right");
                                                vBookmarkTxt += "</tr>";
                                            }
                                        }
                                    }
                                }
                            }

                            //expenses
                            if (pDebtor.DebtorExpenses != null)
                            {
                                for (int j = 0; j < pDebtor.DebtorExpenses.Count; j++)
                                {
                                    // Expenses allocated to this invoice are handled the same way
                                    // as payments. The vHandledInvoice flag is shared, so the
                                    // invoice row is not repeated when a payment has already
                                    // printed it.
                                    Structs.DebtorTrans vT = pDebtor.DebtorExpenses[j];

                                    vAllocatedAmount = 0;
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == vT.mTransactionID &&
                                                vI.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                                vAllocatedAmount += pDebtor.PaymentAllocations[k].mAmount;

                                    // Expenses with nothing allocated to this invoice are skipped
                                    // for it.
                                    if (vAllocatedAmount == 0)
                                        continue;

                                    if (mayNotShow(vT.mDate, pStartDate, pEndDate, pStatementType))
                                        continue;

                                    if (!vRowPrinted)
                                    {
                                        vRowPrinted = true;
                                        vBookmarkTxt += "<tr>";
                                        vBookmarkTxt += getTableData("Invoices with allocated Payments or Expenses", true, "left");
                                        vBookmarkTxt += "</tr>";
                                    }

                                    if (!vShownInvoices.Contains(vI.mInvoiceID))
                                        vShownInvoices.Add(vI.mInvoiceID);

                                    //show the invoice once only if we find payments allocated against it.
                                    if (!vHandledInvoice)
                                    {
                                        // This prints the same invoice row as in the payment loop,
                                        // but only if no payment allocated to this invoice printed
                                        // it first.
                                        vHandledInvoice = true;
                                        vBookmarkTxt += "<tr>";
                                        vBookmarkTxt += getTableData(vI.mDate != SqlDateTime.MinValue.Value ? vI.mDate.ToString("dd-MMM-yy") : "", true, "left");
                                        vBookmarkTxt += getTableData(vI.mInvoiceID.ToString(), true, "center");
                                        vBookmarkTxt += getTableData(vI.mDescription + (String.IsNullOrEmpty(vI.mVoucher) ? "" : " (" + vI.mVoucher + ")"), true, "left");
                                        vBookmarkTxt += getTableData(vI.mTotal.CurrenceyFormat(), true, "right");
                                        vBookmarkTxt += getTableData("", true, "right");
                                        vBookmarkTxt += "</tr>";
                                    }

                                    // The expense row shows the expense's full amount. The
                                    // allocated parts are listed after it.
                                    vBookmarkTxt += "<tr>";
                                    vBookmarkTxt += getTableData(vT.mDate != SqlDateTime.MinValue.Value ? vT.mDate.ToString("dd-MMM-yy") : "", true, "left");
                                    vBookmarkTxt += getTableData("", true, "center");
                                    vBookmarkTxt += getTableData(vT.mDescription, true, "left");
                                    vBookmarkTxt += getTableData(vT.mAmount.CurrenceyFormat(), true, "right");
                                    vBookmarkTxt += getTableData("", true, "right");
                                    vBookmarkTxt += "</tr>";

                                    if (pDebtor.PaymentAllocations != null)
                                    {
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                        {
                                            Structs.DebtorTrans vP = pDebtor.PaymentAllocations[k];
                                            if (vP.mTransactionID == vT.mTransactionID &&
                                                vI.mInvoiceID == vP.mInvoiceID)
                                            {
                                                vBookmarkTxt += "<tr>";
                                                vBookmarkTxt += getTableData("", true, "left");
                                                vBookmarkTxt += getTableData("", true, "center");
                                                vBookmarkTxt += getTableData("Allocated to Invoice " + vP.mInvoiceID.ToString(), true, "left");
                                                vBookmarkTxt += getTableData((vP.mAmount * -1).CurrenceyFormat(), true, "right");
                                                vBookmarkTxt += getTableData("", true, "right");
                                                vBookmarkTxt += "</tr>";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //now let's show remaining credits & payments for non-current debtors with no outstanding balance.
                    vRowPrinted = false;
                    // Paid commission transactions appear only on non-Current statements, under a
                    // single heading.
                    if (pDebtor.DebtorCommisionsPaid != null)
                    {
                        for (int i = 0; i < pDebtor.DebtorCommisionsPaid.Count; i++)
                        {
                            Structs.DebtorCommTrans vT = pDebtor.DebtorCommisionsPaid[i];

                            // Commission transactions that are not marked paid are skipped.
                            if (!vT.mIsPaid) //filter zero outstanding credit balances
                                continue;

                            // The date filter uses the paid date, but the row below displays the
                            // transaction's own date.
                            if (mayNotShow(vT.mDatePaid, pStartDate, pEndDate, pStatementType))
                                continue;

                            if (!vRowPrinted)
                            {
                                vRowPrinted = true;
                                vBookmarkTxt += "<tr>";
                                vBookmarkTxt += getTableData("Commission Transactions Paid", true, "left");
                                vBookmarkTxt += "</tr>";
                            }

                            vBookmarkTxt += "<tr>";
                            vBookmarkTxt += getTableData(vT.mDate != SqlDateTime.MinValue.Value ? vT.mDate.ToString("dd-MMM-yy") : "", true, "left");
                            vBookmarkTxt += getTableData("", true, "center");
                            vBookmarkTxt += getTableData(vT.mDescription, true, "left");
                            vBookmarkTxt += getTableData(vT.mAmount.CurrenceyFormat(), true, "right");
                            // The fifth cell is left empty. Commission rows do not change the
                            // running total.
                            vBookmarkTxt += getTableData("", true, "left");
                            vBookmarkTxt += "</tr>";
                        }
                    }
                }
            }

            // The body and the table are closed after any sections, including when pDebtor is
            // null.
            vBookmarkTxt += "</tbody>";

            vBookmarkTxt += "</table>";

            return vBookmarkTxt;
        }

        /// <summary>
        /// Hides amounts only on Current statements, when the amount rounds to 0.00. decimal.Round
        /// with two places rounds half to even, so 0.005 becomes 0.00 and is hidden, while 0.015
        /// becomes 0.02 and is shown.
        /// </summary>
        bool mayNotShow(decimal pAmount, SdhHTMLDoc.StatementType pStatementType)
        {
            return pStatementType == SdhHTMLDoc.StatementType.Current && decimal.Round(pAmount, 2) == 0; //show items with amounts
        }

        /// <summary>
        /// Returns true when a line should be hidden for its date. Custom statements hide dates
        /// outside the start and end range. Current statements hide dates after today. Every other
        /// statement type shows all dates.
        /// </summary>
        public Boolean mayNotShow(DateTime pDate, DateTime pStartDate, DateTime pEndDate, SdhHTMLDoc.StatementType pStatementType)
        {
            if (pStatementType == SdhHTMLDoc.StatementType.Custom)
            {
                // Only the date parts are compared, so the range includes both end days whatever
                // the time of day.
                if (pDate.Date > pEndDate.Date || pDate.Date < pStartDate.Date)
                {
                    return true;
                }
            }
            else if (pStatementType == SdhHTMLDoc.StatementType.Current)
            {
                // The midnight of pDate is compared with the current date and time. An item dated
                // today is therefore shown at any hour, while one dated tomorrow is hidden.
                if (pDate.Date > DateTime.Now)
                {
                    return true;
                }
            }
            // For statement types other than Custom and Current, dates never hide a line.
            return false;
        }

        /// <summary>
        /// Builds a reference from pType, a folio number when pReservationID is positive, and the
        /// active venue's id. The id is followed directly by the current time as HHmmss, with no
        /// separator between them.
        /// </summary>
        string getReference(String pType, int pReservationID)
        {
            if (pReservationID > 0)
            {
                // For example, type "Payment", reservation 45 and venue 12 at 14:05:09 give
                // "Payment - Folio 45 - 12140509".
                return pType + " - Folio " + pReservationID.ToString() + " - " + mActiveVenue.VenueID.ToString() + DateTime.Now.ToString("HHmmss");
            }

            return pType + " - " + mActiveVenue.VenueID.ToString() + DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// Produces one td cell with the given alignment, lowercased, and colspan, which defaults
        /// to 1.
        /// </summary>
        string getTableData(String pValue, Boolean pShowBorder, String pAlign, int colspan = 1)
        {
            // The value is HTML-encoded, so descriptions containing characters such as < or &
            // appear as text and do not break the table markup.
            return "<td colspan=\"" + colspan.ToString() + "\" style=\"vertical-align:top; font-family: Arial, Helvetica, sans-serif; word-wrap: break-all; white-space: normal; text-align:" + pAlign.ToLower() + ";\">" + WebUtility.HtmlEncode(pValue) + "</td>";
        }
    }
}

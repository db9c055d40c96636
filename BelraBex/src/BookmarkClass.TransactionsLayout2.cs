/*
 * Builds the HTML table for the second statement layout. The table lists sales rows, then expense
 * and payment rows, each block with an optional subtotal, followed by a balance row and an
 * optional summary block. The summary covers excl sales, excl expenses, levies, tax, subtotal,
 * payments and final balance. The single method walks the transaction list once for sales and then
 * twice more for expenses and payments, concatenating markup through getTableData and keeping
 * decimal totals that later rows reuse. It shares member state with the rest of the partial class:
 * mPDFLayout, mResCurrencyInfo, mShowLocalRates and mShowForeignRates, the last two deciding which
 * amount cells every row carries.
 */
using BaseClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Windows.Forms;
using System.Net.WebSockets;
namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Returns the statement table as one HTML string. pTrans may be null: the header, a zero
        /// balance row and, when ShowSummary is on, a summary of zeros are still produced. pRes may
        /// be null: it then counts as not excluding either price column, uses currency id -1 and is
        /// not treated as a package. The document type changes which currency info is loaded and,
        /// through mayShowPackageDetails, whether package breakdowns are appended to descriptions.
        /// </summary>
        private string getTransactionsPDF2(Enums.HTMLDocType pHTMLDocType, List<SdhTransaction.sTransDispInfo> pTrans
                                   , SdhReservation pRes)
        {
            //Statement Format 2 (subtotals for each section)
            mPDFLayout = 2;
            // One value serves as both the background and the text colour of every header cell
            // built below, so header text and cell share one colour.
            string lFontColor = "##000000";
            //Set Exchange rate info
            if (mActiveVenue.ActivateForeignCurrency)
            {
                // Invoices, receipts and quick quotes ignore the reservation and ask for currency
                // info under id -1.
                if (pHTMLDocType == Enums.HTMLDocType.Invoice
                    || pHTMLDocType == Enums.HTMLDocType.Receipt
                    || pHTMLDocType == Enums.HTMLDocType.QuickQuote)
                {
                    mResCurrencyInfo = SdhReservation.ApplyExchangeRate.GetExchangeCurrencyInfo(-1); //get default                                        
                }
                else
                {
                    // Other document types use the reservation's id, falling back to -1 when pRes
                    // is null. The result goes into mResCurrencyInfo, whose CurrencyNumber later
                    // heads the foreign column; it is only refreshed, and only read, when foreign
                    // currency is active.
                    mResCurrencyInfo = SdhReservation.ApplyExchangeRate.GetExchangeCurrencyInfo(pRes == null ? -1 : pRes.ReservationID); //Foreign Currency info
                }
            }
            string lValue = "";
            decimal Total = 0;
            decimal TransVals = 0;
            decimal ExpExclVals = 0;
            decimal TaxAmount = 0;
            decimal TransTotalAmount = 0;
            decimal TransActVals = 0;
            decimal SubTotal = 0;
            decimal TransActTotals = 0;
            decimal ExpVals = 0;
            decimal ExpTaxs = 0;
            decimal ExpTotals = 0;
            decimal PayVals = 0;
            decimal PayTaxs = 0;
            decimal PayTotals = 0;
            decimal RunningBalance = 0;
            decimal FinalBalance = 0;
            bool lTransHasAmount = false;
            bool lPayHasAmount = false;
            // True when the venue does not summarise packages. Together with lPkgExclToGuest it
            // sends rows into the branch that looks up per-product rate descriptions instead of
            // whole-package details.
            bool lHidAllocations = !mActiveVenue.InvoiceSummarisePackages; //hide allocations
            // Local columns show unless foreign currency is active and the reservation opts out.
            // With foreign currency off they always show, even if the reservation's exclude flag
            // is set.
            mShowLocalRates = !mActiveVenue.ActivateForeignCurrency || pRes == null || !pRes.ExcludeLocalPricePDF;
            // This flag only records whether the reservation excludes foreign prices; each use
            // below also requires ActivateForeignCurrency before a foreign cell gets a value.
            mShowForeignRates = pRes == null || !pRes.ExcludeForeignPricePDF;
            // Every row below keeps one shape: date, description, then either excl and incl amount
            // cells or a single filler cell, then a foreign cell that stays empty when foreign
            // amounts are not shown.
            lValue = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            lValue += "<tbody>";
            lValue += "<tr>";
            // With local rates there are four headers: Date, Description, Price(Excl) and Price
            // (Incl). Without them the description widens and a blank header takes the place of
            // the amount columns.
            if (mShowLocalRates)
            {
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:12%\"><span style=\"color:" + lFontColor + "\">Date</span></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:40%\"><span style=\"color:" + lFontColor + "\">Description</span></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:20%\"><span style=\"color:" + lFontColor + "\">Price(Excl)</span></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:20%\"><span style=\"color:" + lFontColor + "\">Price (Incl)</span></th>";
            }
            else
            {
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:12%\"><span style=\"color:" + lFontColor + "\">Date</span></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:60%\"><span style=\"color:" + lFontColor + "\">Description</span></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:18%\"><span style=\"color:" + lFontColor + "\">&nbsp</span></th>";
            }

            //Foreign currency header
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                // The column heading is the code for the currency held in mResCurrencyInfo, which
                // was loaded above under the same ActivateForeignCurrency condition.
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:20%\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber) + "</span></th>";
            }
            else
            {
                // A zero-width empty header keeps the column count the same when no foreign amount
                // is shown.
                lValue += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:0%\"><span style=\"color:" + lFontColor + "\"></span></th>";
            }
            //space Table sales expenses payments
            lValue += "</tr>";
            //date, description, Amounts,Foreign
            TransVals = 0;
            // All section totals start from zero before the three passes over the transactions.
            ExpExclVals = 0;
            TaxAmount = 0;
            TransTotalAmount = 0;
            PayVals = 0;
            PayTaxs = 0;
            PayTotals = 0;
            TransActVals = 0;
            SubTotal = 0;
            TransActTotals = 0;
            ExpVals = 0;
            ExpTaxs = 0;
            ExpTotals = 0;
            Total = 0;
            PayVals = 0;
            PayTaxs = 0;
            PayTotals = 0;
            RunningBalance = 0;
            // lLevyVals and lLevyTaxs collect levies carried on sales rows; lTransLevyVals and
            // lTransLevyTaxs collect the separate summary levy rows written later.
            decimal lLevyVals = 0;
            decimal lLevyTaxs = 0;
            decimal lTransLevyVals = 0;
            decimal lTransLevyTaxs = 0;
            // A null invoice setup counts as false; otherwise a negative ConfPackagesSummariseBy
            // turns this on.
            bool lPkgExclToGuest = mActiveVenue.ConfInvoiceSetup != null && mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0;
            // lLevies will hold the net (amount less levy tax) of the summary levy list.
            // lPkgLevyAmount holds the net levy carried on sales rows, and whether it ends at zero
            // decides if summary levies join the tax and subtotal.
            decimal lLevies = 0;
            decimal lPkgLevyAmount = 0;
            List<Levy> lPackageLevies = new List<Levy>();
            if (pTrans != null)
            {
                // Caches one package's rates for one month. It is reloaded only when the package
                // or the month/year changes, so consecutive rows of the same package and month
                // share one load.
                SdhMonthRates lRatesHandler = new SdhMonthRates();
                lPkgLevyAmount = 0;
                // Sales pass: only rows with a positive product ID are listed here. Expenses and
                // payments are picked from the same list by their own IDs in later passes.
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    if (T.mProductID > 0)
                    {
                        lValue += "<tr>";
                        lValue += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        string lDescription = "";

                        // Taken for rows with a negative package ID, or whenever allocations are
                        // hidden or packages are excluded to the guest. The single | evaluates
                        // every operand, which gives the same result as || for these plain bools.
                        if (T.mPackageID < 0 | lHidAllocations
                            | lPkgExclToGuest)
                        {
                            // A positive package ID reaches this point only when lHidAllocations
                            // or lPkgExclToGuest is set; the row may then carry the package's rate
                            // text for its own product.
                            if (T.mPackageID > 0)
                            {
                                int TransProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);
                                // Reload when nothing is loaded yet, when the first loaded rate
                                // belongs to another package, or when the month or year differs
                                // from the row's effective date. Two rows of one package dated in
                                // March reuse one load; a third dated in April triggers a new
                                // Load.
                                if (lRatesHandler.mRateVals == null
                                        || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                        || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                // Stays empty unless details may be shown for this document type
                                // and the package ID is above 1; an empty string leaves the plain
                                // description.
                                string lRateString = "";
                                //Guest will see all the items that make up a package
                                if (T.mPackageID > 1 &&
                                    (mayShowPackageDetails(pHTMLDocType)))
                                {
                                    if (GarletorCache.IsTypeNonAccommodation(TransProductTypeID))
                                    {
                                        // Non-accommodation rows take the invoice description of
                                        // the loaded rate with the same product ID.
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        // Accommodation rows match by product type, so all
                                        // products of one type get the first matching rate's
                                        // invoice description.
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == TransProductTypeID).mInvoiceDescription;
                                    }
                                }
                                // When rate text exists, the transaction description is bolded and
                                // the rate text follows on a new line.
                                if (!String.IsNullOrEmpty(lRateString))
                                {
                                    lDescription += "<b>" + T.mDescription + "</b><br>";
                                    lDescription += lRateString;
                                }
                                else
                                {
                                    lDescription += T.mDescription;
                                }
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }
                        else
                        {
                            // Rows shown as package allocations take their text from the cached
                            // rate names instead.
                            string lRateString = "";
                            if (mayShowPackageDetails(pHTMLDocType) && GarletorCache.RateNames != null)
                            {
                                // The first rate name whose ID equals the row's rate name ID, that
                                // is a package and that has non-empty PackageDetails supplies the
                                // text. The loop stops there, so later matches are ignored.
                                foreach (SdhRateName lValNames in GarletorCache.RateNames)
                                {
                                    if (lValNames.RateNameID == T.mRateNameID && lValNames.IsPackage && !string.IsNullOrEmpty(lValNames.PackageDetails))
                                    {
                                        lRateString = lValNames.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            // The same bold-plus-details format is used as in the branch above.
                            if (lRateString.Length > 0)
                            {
                                lDescription += "<b>" + T.mDescription + "</b><br>";
                                lDescription += lRateString;
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }

                        // Excl shows amount less tax; incl adds the row's levies to the amount. A
                        // row with amount 115, tax 15 and levies 10 shows 100 and 125.
                        if (mShowLocalRates)
                        {
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount + T.mLevies), true, "right", 1);
                        }
                        else
                        {
                            // Without local rates only the description and a filler cell are
                            // written, so no local amount appears on the row.
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData("&nbsp;", false, "left", 1);

                        }
                        //Foreign rates

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            // The foreign figure is converted from the same levy-inclusive amount
                            // as the local incl cell.
                            lValue += getTableData(getExchangeValue(T.mAmount + T.mLevies), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData("", false, "right", 1);
                        }
                        // TransActVals gathers net sales plus net levies. With amount 115, tax 15,
                        // levies 10 and levy tax 1 it grows by 100 + 9 = 109, lLevyTaxs by 15 + 1
                        // = 16, TransActTotals by 125 and lPkgLevyAmount by 9.
                        TransActVals += T.mAmount - T.mTax;
                        TransActVals += T.mLevies - T.mLevyTaxes; //fix up sub totals at bottom
                        lLevyVals += T.mLevies - T.mLevyTaxes;
                        lLevyTaxs += T.mTax + T.mLevyTaxes;
                        TransActTotals += T.mAmount + T.mLevies;
                        lPkgLevyAmount += T.mLevies - T.mLevyTaxes;
                        // At least one sales row now exists, which enables the sales subtotal and
                        // the spacer row after it.
                        lTransHasAmount = true;
                        lValue += "</tr>";
                    }
                }
                // Summary levies come from a helper over the whole list. Their net sum lLevies is
                // subtracted from TransActVals wherever sales are shown excl; a null or empty
                // result leaves lLevies at zero.
                lPackageLevies = getLeviesForSummarySection(pTrans);
                if (lPackageLevies != null && lPackageLevies.Count > 0)
                {
                    // Net per levy: a levy with Amount 10 and LevyTax 1 adds 9.
                    lLevies = lPackageLevies.Select(T => T.Amount - T.LevyTax).Sum();
                }

                // The sales subtotal needs at least one sales row and ShowSubTotals; otherwise an
                // empty row is emitted in its place.
                if (lTransHasAmount && mActiveVenue.ShowSubTotals)
                {
                    lValue += "<tr>";
                    if (mShowLocalRates)
                    {
                        lValue += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        lValue += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                        // Excl subtotal is TransActVals less lLevies. With the row above and
                        // lLevies 9 it shows 109 - 9 = 100, beside an incl subtotal of 125.
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(TransActVals - lLevies) + "</span></th>";
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(TransActTotals) + "</span></th>";
                    }
                    else
                    {
                        // Without local rates two blank positions and the label fill the row; no
                        // local amount is printed.
                        lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                        lValue += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                    }
                    //Foreign rates

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        // The foreign subtotal converts the gross sales total, not the excl
                        // figure.
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(TransActTotals) + "</span></th>";
                    }
                    else
                    {
                        lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                    }
                    lValue += "</tr>";

                }
                else
                {
                    lValue += "<tr>";
                    lValue += "</tr>";
                }

                // A spacer row follows the sales block only when that block had rows.
                if (lTransHasAmount)
                {
                    lValue += "<tr>";
                    lValue += getTableData("&nbsp;", false, "left", 5);
                    lValue += "</tr>";
                }
            }

            if (pTrans != null)
            {
                // A fresh rates cache is created here and used by both the expense and the payment
                // passes.
                SdhMonthRates lRatesHandler = new SdhMonthRates();
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    // Expense pass: rows with a positive expense type ID.
                    if (T.mExpenseTypeID > 0)
                    {
                        lValue += "<tr>";
                        if (T.mExpenseTypeID > 0)
                        {
                            lValue += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        }
                        string lDescription = "";

                        // Same description rules as the sales pass, with two differences: package
                        // text is looked up only for rows without a levy ID, and the package ID
                        // need not exceed 1.
                        if (T.mPackageID < 0 || lHidAllocations
                            || lPkgExclToGuest)
                        {
                            if (T.mPackageID > 0)
                            {
                                int TransProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);
                                if (lRatesHandler.mRateVals == null
                                        || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                        || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                string lRateString = "";
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    if (GarletorCache.IsTypeNonAccommodation(TransProductTypeID))
                                    {
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == TransProductTypeID).mInvoiceDescription;
                                    }
                                }
                                if (!String.IsNullOrEmpty(lRateString))
                                {
                                    lDescription += "<b>" + T.mDescription + "</b><br>";
                                    lDescription += lRateString;
                                }
                                else
                                {
                                    lDescription += T.mDescription;
                                }
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }
                        else
                        {
                            string lRateString = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0
                                && GarletorCache.RateNames != null)
                            {
                                foreach (SdhRateName lValNames in GarletorCache.RateNames)
                                {
                                    if (lValNames.RateNameID == T.mRateNameID && lValNames.IsPackage && !string.IsNullOrEmpty(lValNames.PackageDetails))
                                    {
                                        lRateString = lValNames.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            if (lRateString.Length > 0)
                            {
                                lDescription += "<b>" + T.mDescription + "</b><br>";
                                lDescription += lRateString;
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }
                        // Expenses use the stored amount as the incl figure; no levies are added
                        // on these rows.
                        if (mShowLocalRates)
                        {
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData("&nbsp;", false, "left", 1);
                        }
                        //Foreign rates
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            // The foreign value converts the stored amount, matching the local
                            // incl cell.
                            lValue += getTableData(getExchangeValue(T.mAmount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData("", false, "right", 1);
                        }
                        // ExpVals and ExpExclVals receive the same net figure. ExpExclVals feeds
                        // the summary and SubTotal; ExpVals feeds the combined expense-and-payment
                        // subtotal.
                        ExpVals += T.mAmount - T.mTax;
                        ExpTaxs += T.mTax;
                        ExpTotals += T.mAmount;
                        ExpExclVals += T.mAmount - T.mTax;
                        // Expenses set the payment flag because expenses and payments share one
                        // subtotal row.
                        lPayHasAmount = true;
                        lValue += "</tr>";
                    }
                }
                // Payment pass over the same list, reusing the rates cache from the expense pass.
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    if (T.mPaymentTypeID > 0)
                    {
                        lValue += "<tr>";
                        if (T.mPaymentTypeID > 0)
                        {
                            // Payment rows are dated by bank date rather than by effective date.
                            lValue += getTableData(T.mBankDateShort, true, "left", 1);
                        }
                        else
                        {
                            lValue += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        }
                        string lDescription = "";

                        // Description rules match the expense pass, including the levy ID test on
                        // package text.
                        if (T.mPackageID < 0 || lHidAllocations
                        || lPkgExclToGuest)
                        {
                            if (T.mPackageID > 0)
                            {
                                int TransProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);
                                if (lRatesHandler.mRateVals == null
                                        || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                        || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                string lRateString = "";
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    if (GarletorCache.IsTypeNonAccommodation(TransProductTypeID))
                                    {
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        lRateString = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == TransProductTypeID).mInvoiceDescription;
                                    }

                                }
                                if (!String.IsNullOrEmpty(lRateString))
                                {
                                    lDescription += "<b>" + T.mDescription + "</b><br>";
                                    lDescription += lRateString;
                                }
                                else
                                {
                                    lDescription += T.mDescription;
                                }
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }
                        else
                        {
                            string lRateString = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0
                            && GarletorCache.RateNames != null)
                            {
                                foreach (SdhRateName lValNames in GarletorCache.RateNames)
                                {
                                    if (lValNames.RateNameID == T.mRateNameID && lValNames.IsPackage && !string.IsNullOrEmpty(lValNames.PackageDetails))
                                    {
                                        lRateString = lValNames.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            if (lRateString.Length > 0)
                            {
                                lDescription += "<b>" + T.mDescription + "</b><br>";
                                lDescription += lRateString;
                            }
                            else
                            {
                                lDescription += T.mDescription;
                            }
                        }

                        if (mShowLocalRates)
                        {
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount - T.mTax), true, "right", 1);
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.mAmount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData(lDescription, true, "left", 1);
                            lValue += getTableData("&nbsp;", false, "left", 1);
                        }
                        //Foreign rates
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            lValue += getTableData(getExchangeValue(T.mAmount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData("", false, "right", 1);
                        }
                        // Payments keep their own excl, tax and gross totals. PayTotals is printed
                        // alone in the summary and is added to FinalBalance.
                        PayVals += T.mAmount - T.mTax;
                        PayTaxs += T.mTax;
                        PayTotals += T.mAmount;
                        lPayHasAmount = true;
                        lValue += "</tr>";
                    }
                }

                // Combined excl, tax and gross of expenses and payments. An expense of 57.50 with
                // tax 7.50 plus a payment of 20 with no tax gives Total 70 and TransTotalAmount
                // 77.50.
                Total = (ExpVals + PayVals);
                TransVals = (ExpTaxs + PayTaxs);
                TransTotalAmount = (PayTotals + ExpTotals);
                // The shared subtotal row needs at least one expense or payment row and
                // ShowSubTotals; otherwise an empty row is written.
                if (lPayHasAmount && mActiveVenue.ShowSubTotals)
                {
                    lValue += "<tr>";
                    if (mShowLocalRates)
                    {
                        lValue += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        lValue += "<th colspan=\"1\" style=\"font-style: bold; text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                        // Excl subtotal of expenses and payments, then their gross in the next
                        // cell.
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(Total) + "</span></th>";
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(TransTotalAmount) + "</span></th>";
                    }
                    else
                    {
                        lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                        lValue += "<th style=\"font-style: bold; text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                    }
                    //Foreign rates

                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        // The foreign subtotal converts the combined gross figure.
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(TransTotalAmount) + "</span></th>";
                    }
                    else
                    {
                        lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                    }
                    lValue += "</tr>";
                }
                else
                {
                    lValue += "<tr>";
                    lValue += "</tr>";
                }
            }
            // Adds gross sales and the gross expense-and-payment total exactly as stored, so
            // payments lower the balance only if their amounts are negative. With pTrans null both
            // terms are zero.
            RunningBalance += TransActTotals + TransTotalAmount;
            // The balance row is written in every case, even when there are no transactions.
            lValue += "<tr>";
            if (mShowLocalRates)
            {
                lValue += "<th colspan=\"2\" style=\"border-top:solid; background-color:" + lFontColor + "\"></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Balance</span></th>";
                // Local balance cell; without local rates only the label is written.
                lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(RunningBalance) + "</span></th>";
            }
            else
            {
                lValue += "<th colspan=\"2\" style=\"border-top:solid; background-color:" + lFontColor + "\"></th>";
                lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Balance</span></th>";
            }

            //Foreign rates
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                // The balance is converted as a whole rather than summed from converted row
                // figures.
                lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(RunningBalance) + "</span></th>";
            }
            else
            {
                lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
            }
            lValue += "</tr>";

            //Show Totals in summary section
            if (mActiveVenue.ShowSummary)
            {
                // Summary block, written only when ShowSummary is on: sales excl, expenses excl,
                // each summary levy, tax, subtotal, payments and final balance.
                lValue += "<tr>";
                if (mShowLocalRates)
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">Sales Excl</span></th>";
                    // The same excl sales figure as the sales subtotal, TransActVals less lLevies.
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(TransActVals - lLevies) + "</span></th>";
                }
                else
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">Sales Excl</span></th>";
                }
                //Foreign rates
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(TransActVals - lLevies) + "</span></th>";
                }
                else
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                }
                lValue += "</tr>";

                lValue += "<tr>";
                if (mShowLocalRates)
                {
                    // One blank cell followed by a label spanning two gives the same four local
                    // positions as the neighbouring rows.
                    lValue += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">Expenses Excl</span></th>";
                    // ExpExclVals is the net of expenses only; payments are not part of this
                    // figure.
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(ExpExclVals) + "</span></th>";
                }
                else
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">Expenses Excl</span></th>";
                }
                //Foreign rates
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(ExpExclVals) + "</span></th>";
                }
                else
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                }
                lValue += "</tr>";
                // One bold row per summary levy. The pTrans check keeps this out when no list was
                // given; lPackageLevies is then still the empty list created earlier.
                if (pTrans != null && lPackageLevies.Count > 0)
                {
                    foreach (Levy T in lPackageLevies)
                    {
                        lValue += "<tr style=\"font-weight: bold;\">";
                        if (mShowLocalRates)
                        {
                            lValue += getTableData("&nbsp;", false, "right", 1);
                            lValue += getTableData(SdhLevies.GetLevyName(T.LevyID), false, "right", 2);
                            // The local cell shows the gross levy Amount, not the net used for
                            // lLevies.
                            lValue += getTableData(GarletorCache.FormatToCurrencyString(T.Amount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData("&nbsp;", false, "right", 2);
                            lValue += getTableData(SdhLevies.GetLevyName(T.LevyID), false, "right", 1);
                        }
                        //Foreign rates
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            lValue += getTableData(getExchangeValue(T.Amount), true, "right", 1);
                        }
                        else
                        {
                            lValue += getTableData("", false, "right", 1);
                        }
                        // Gross levy amounts and their taxes are totalled here for the decision
                        // below. They reach TaxAmount and SubTotal only in the case chosen there.
                        lTransLevyVals += T.Amount;
                        lTransLevyTaxs += T.LevyTax;
                        lTransHasAmount = true;
                        lValue += "</tr>";
                    }
                }

                // Summary levy amount and tax to count, if any; both stay zero unless the tests
                // below pass.
                decimal lTaxesVal = 0;
                decimal lTaxesTmp = 0;
                // False when there is no reservation, which makes the next test pass.
                bool PkgIsPackage = pRes != null && SdhRateNames.IsPackage(pRes.RateNameID, pRes.CustomRateID);
                // Summary levies are eligible unless the venue summarises packages without
                // excluding levies from them and the reservation's rate is a package. The venue is
                // read from GarletorCache.ActiveVenue here rather than from mActiveVenue.
                if (!(GarletorCache.ActiveVenue.InvoiceSummarisePackages && !GarletorCache.ActiveVenue.InvoiceExclLevyFromPackage) || !PkgIsPackage)
                {
                    // They are counted only when no sales row carried net levies of its own; any
                    // such levies are already inside TransActVals and lLevyTaxs.
                    if (lPkgLevyAmount == 0)
                    {
                        lTaxesVal = lTransLevyVals;
                        lTaxesTmp = lTransLevyTaxs;
                    }
                }
                // Sales tax with row levy tax, expense tax and any eligible summary levy tax.
                // Continuing the examples: 16 + 7.50 + 0 = 23.50.
                TaxAmount += lLevyTaxs + ExpTaxs + lTaxesTmp;
                // Net sales with their net levies, net expenses, all tax and any eligible summary
                // levy amount. Here 109 + 50 + 23.50 + 0 = 182.50, the same as gross sales 125
                // plus gross expense 57.50.
                SubTotal += TransActVals + ExpExclVals + TaxAmount + lTaxesVal;
                // Payments are added as stored, so the 20 payment in the example gives a final
                // balance of 202.50.
                FinalBalance += SubTotal + PayTotals;
                // The tax row appears only for a positive tax total; zero or negative tax yields
                // an empty row.
                if (TaxAmount > 0)
                {
                    lValue += "<tr>";
                    if (mShowLocalRates)
                    {

                        lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                        // The row label is the default tax name from the cache rather than fixed
                        // text.
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.GetDefaultTaxName() + "</span></th>";
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(TaxAmount) + "</span></th>";
                    }
                    else
                    {
                        lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.GetDefaultTaxName() + "</span></th>";
                    }
                    //Foreign rates
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(TaxAmount) + "</span></th>";
                    }
                    else
                    {
                        lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                    }
                    lValue += "</tr>";
                }
                else
                {
                    lValue += "<tr>";
                    lValue += "</tr>";
                }

                lValue += "<tr>";
                if (mShowLocalRates)
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">Sub-Total </span></th>";
                    // SubTotal as computed above, with a top border separating it from the tax
                    // row.
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(SubTotal) + "</span></th>";
                }
                else
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">Sub-Total </span></th>";
                }
                //Foreign rates
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(SubTotal) + "</span></th>";
                }
                else
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                }
                lValue += "</tr>";
                lValue += "<tr>";
                if (mShowLocalRates)
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Payments</span></th>";
                    // Payments are shown as stored, with no tax split.
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(PayTotals) + "</span></th>";
                }
                else
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Payments</span></th>";
                }
                //Foreign rates
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(PayTotals) + "</span></th>";
                }
                else
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                }

                lValue += "</tr>";
                lValue += "<tr>";
                if (mShowLocalRates)
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Balance</span></th>";
                    // FinalBalance, which sums net figures plus tax, unlike the earlier balance
                    // row, which sums gross row totals.
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.FormatToCurrencyString(FinalBalance) + "</span></th>";
                }
                else
                {
                    lValue += "<th colspan=\"2\" style=\"background-color:" + lFontColor + "\"></th>";
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">Balance</span></th>";
                }
                //Foreign rates
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(FinalBalance) + "</span></th>";
                }
                else
                {
                    lValue += "<th style=\"background-color:" + lFontColor + "\"></th>";
                }
                lValue += "</tr>";
            }
            lValue += "</tbody>";
            lValue += "</table>";
            // Cleared before the markup is returned, pairing with the assignment at the start of
            // the method.
            mPDFLayout = 0;
            return lValue;
        }
    }
}

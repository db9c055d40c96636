/*
 * Builds one HTML table for a PDF document from a reservation's transaction list, making three
 * passes over that list: product lines first, then expense lines, then payment lines. Each pass
 * writes one row per matching transaction and adds its amounts into local running totals. Those
 * totals then feed the sub-total and balance rows and the optional summary block at the bottom.
 * Which columns appear depends on the venue's foreign-currency switch and the reservation's two
 * exclude-price flags, and footer rows pad their leading cells to line up with the columns in use.
 * The instance fields mPDFLayout, mResCurrencyInfo, mShowLocalRates and mShowForeignRates are set
 * before the first row is formatted, and mPDFLayout is set back to 0 just before the finished
 * string is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// This version does away with the individual tables
        /// </summary>
        string getTransactionsPDF3(Enums.HTMLDocType pHTMLDocType, List<SdhTransaction.sTransDispInfo> pTrans, SdhReservation pRes)
        {
            // Records layout 3 on the instance for the whole time the table is being built; it is
            // set back to 0 right before the return at the end of the method.
            mPDFLayout = 3;
            // This one value is used as both the background colour and the text colour of every
            // header and footer cell below, so changing it here changes all of them at once.
            string lFontColor = "##000000";
            // The currency info is refreshed only when the venue uses a foreign currency;
            // otherwise mResCurrencyInfo keeps whatever value it already held when this method was
            // called.
            if (this.mActiveVenue.ActivateForeignCurrency)
            {
                // Customer invoices, customer statements and quick quotes request the exchange
                // info with -1 instead of a reservation ID.
                if (pHTMLDocType == Enums.HTMLDocType.CustomerInvoice ||
                    pHTMLDocType == Enums.HTMLDocType.CustomerStatement ||
                    pHTMLDocType == Enums.HTMLDocType.QuickQuote)
                {
                    this.mResCurrencyInfo = SdhReservation.ApplyExchangeRate.GetExchangeCurrencyInfo(-1);
                }
                else
                {
                    // Every other document type passes the reservation's ID, and falls back to -1
                    // when no reservation was given.
                    this.mResCurrencyInfo = SdhReservation.ApplyExchangeRate.GetExchangeCurrencyInfo(pRes != null ? pRes.ReservationID : -1);
                }
            }
            // All of these accumulators are zeroed further down before the loops add into them.
            // Each pass feeds its own subset, and the footer rows combine those subsets into the
            // figures they show.
            decimal myTotBalance, myTotAmount, myTotSalesAmt, myTotSalesTax, myTotExpensesAmt, myTotAmt, myTotTax, myTotPayAmt, myTotPayTax;
            decimal myTotSubExcl, myTotSubTax, myTotSubAmt, myTotGrandAmt, myTotExpenseExcl, myTotTaxAll, myTotSubTotal, myTotPayments, myTotDue, myTotLevyAmt;
            bool found, foundExpense, myIncPackageAmtEx;
            decimal myTotLevy, myTotLevyTax, myTotSalesLevy, myTotUnitAmt;
            List<Levy> myLevyList = new List<Levy>();
            // Local price columns are hidden only when the venue has foreign currency switched on
            // and the reservation excludes local prices. With foreign currency off,
            // ExcludeLocalPricePDF has no effect here: for example, ActivateForeignCurrency false
            // with ExcludeLocalPricePDF true still gives true.
            mShowLocalRates = !mActiveVenue.ActivateForeignCurrency || !pRes.ExcludeLocalPricePDF;
            // This flag alone does not add a foreign column: every foreign cell below also checks
            // that foreign currency is activated for the venue.
            mShowForeignRates = !pRes.ExcludeForeignPricePDF;
            // Will hold the summary levies net of their tax. It is subtracted from the net product
            // total in the product Sub-Total row and in the Sales Excl row.
            decimal lLevies = 0;
            string LocalLine;

            // Fixed table layout makes the percentage widths given in the header cells below
            // decide the column widths.
            LocalLine = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/ width:100%\">";
            LocalLine += "<tbody>";
            LocalLine += "<tr>";
            LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:12%\"><span style=\"color:" + lFontColor + "\">Date</span></th>";
            // A Unit column appears when either exclude flag is set. Product rows then fill it
            // with the quantity, expense and payment rows fill it with a blank, and footer rows
            // add one extra blank cell under the same condition so their cells stay under the
            // right headers.
            if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
            {
                // When the Unit column is present, Description keeps its 30% width and Unit takes
                // another 10%.
                LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:30%\"><span style=\"color:" + lFontColor + "\">Description</span></th>";
                LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:10%\"><span style=\"color:" + lFontColor + "\">Unit</span></th>";
            }
            else
            {
                LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; border-bottom:solid; width:30%\"><span style=\"color:" + lFontColor + "\">Description</span></th>";
            }
            // A narrow blank column sits between the description and the prices. Each transaction
            // row fills it with a non-breaking space, and in footer rows it holds the row label.
            LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:5%\"><span style=\"color:" + lFontColor + "\">&nbsp</span></th>";
            LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:18%\"><span style=\"color:" + lFontColor + "\">Price</span></th>";
            // Local line totals get their own column only when local rates are shown; the Price
            // column itself is always present.
            if (mShowLocalRates)
            {
                LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:18%\"><span style=\"color:" + lFontColor + "\">Line Total</span></th>";
            }
            // The foreign column is labelled "Line Total" when it is the only total column. When
            // both are shown, it carries the currency code looked up from mResCurrencyInfo, which
            // tells the two total columns apart.
            if (mShowForeignRates && GarletorCache.ActiveVenue.ActivateForeignCurrency)
            {
                if (!mShowLocalRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:18%\"><span style=\"color:" + lFontColor + "\">Line Total</span></th>";
                }
                else
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; border-bottom:solid; width:18%\"><span style=\"color:" + lFontColor + "\">" + GarletorCache.CurrencyCodes.GetCode(this.mResCurrencyInfo.CurrencyNumber) + "</span></th>";
                }
            }
            LocalLine += "</tr>";

            // Every total starts at zero, so a pass that finds no matching transactions adds
            // nothing to the footer figures.
            myTotBalance = 0;
            myTotAmount = 0;
            myTotSalesAmt = 0;
            myTotSalesTax = 0;
            myTotExpensesAmt = 0;
            myTotAmt = 0;
            myTotTax = 0;
            myTotPayAmt = 0;
            myTotPayTax = 0;
            myTotSubExcl = 0;
            myTotSubTax = 0;
            myTotSubAmt = 0;
            myTotGrandAmt = 0;
            myTotExpenseExcl = 0;
            myTotTaxAll = 0;
            myTotSubTotal = 0;
            myTotPayments = 0;
            myTotDue = 0;
            myTotLevyAmt = 0;
            found = false;
            foundExpense = false;
            // When InvoiceSummarisePackages is on, package amounts count as included only if an
            // invoice setup exists and its ConfPackagesSummariseBy is negative.
            myIncPackageAmtEx = (mActiveVenue.ConfInvoiceSetup != null && mActiveVenue.ConfInvoiceSetup.ConfPackagesSummariseBy < 0);
            // With summarising off, the flag is forced to true. Example: summarising on and
            // ConfPackagesSummariseBy = 2 gives false, so package lines take the rate-name branch
            // in each pass.
            myIncPackageAmtEx = mActiveVenue.InvoiceSummarisePackages ? myIncPackageAmtEx : true;
            myTotLevy = 0;
            myTotLevyTax = 0;
            myTotSalesLevy = 0;
            myTotUnitAmt = 0;
            // Replaced with the levy list from getLeviesForSummarySection once the product pass is
            // done.
            myLevyList = new List<Levy>();
            // With a null list, all three passes and their sub-totals are skipped. The table then
            // holds the header, a Balance row of zero and, when ShowSummary is on, summary rows of
            // zero with no levy rows and an empty tax row.
            if (pTrans != null)
            {
                // The handler holds one package's rates for one month and year at a time, and it
                // is reloaded only when one of those changes. Consecutive lines for the same
                // package in the same month therefore share a single load.
                SdhMonthRates lRatesHandler = new SdhMonthRates();
                myTotSalesLevy = 0;
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    // A transaction is listed in this pass when its product ID is positive. The
                    // expense and payment passes test their own IDs, so a transaction with more
                    // than one of these IDs positive is listed once in each matching pass.
                    if (T.mProductID > 0)
                    {
                        string Description = "";
                        // The non-short-circuit | evaluates both operands. This path is taken when
                        // the line has a negative package ID or when package amounts are included.
                        // A package ID of 0 or more with myIncPackageAmtEx false goes to the
                        // rate-name branch instead.
                        if (T.mPackageID < 0 | myIncPackageAmtEx)
                        {
                            // Only positive package IDs look up month rates; all other lines on
                            // this path just use their description.
                            if (T.mPackageID > 0)
                            {
                                int tProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);

                                // Reload happens when nothing is loaded yet, when the first loaded
                                // value belongs to another rate name, or when the effective date's
                                // month or year differs. Example: two January lines for package 7
                                // share one load, and a February line for package 7 triggers a new
                                // one.
                                if (lRatesHandler.mRateVals == null || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                    || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                string details = "";
                                // Package details are fetched only for package IDs above 1, and
                                // only when mayShowPackageDetails allows them for this document
                                // type.
                                if (T.mPackageID > 1 && mayShowPackageDetails(pHTMLDocType))
                                {
                                    // Non-accommodation products find their rate value by product
                                    // ID. Accommodation products find it by product type, so all
                                    // lines of one room type get the same invoice description.
                                    if (GarletorCache.IsTypeNonAccommodation(tProductTypeID))
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == tProductTypeID).mInvoiceDescription;
                                    }
                                }
                                // With details, the line's description is put in bold with a line
                                // break and the details follow it. Without details, the plain
                                // description is used.
                                if (!String.IsNullOrEmpty(details))
                                {
                                    string temp = "";
                                    // When local rates are hidden, the description is cut at the
                                    // first " @ " followed by the venue's currency symbol.
                                    // Example: with symbol "$", "Dinner @ $25" becomes "Dinner". A
                                    // description without that marker is kept whole.
                                    if (!mShowLocalRates)
                                    {
                                        if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                        {
                                            temp += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));

                                        }
                                        else
                                        {
                                            temp += T.mDescription;
                                        }
                                    }
                                    else
                                    {
                                        temp += T.mDescription;
                                    }
                                    Description = Description + "<b>" + temp + "</b><br>";

                                    Description += details;
                                }
                                else
                                {
                                    // The same cut is applied when no package details were found.
                                    if (!mShowLocalRates)
                                    {
                                        if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                        {
                                            Description += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                        }
                                        else
                                        {
                                            Description += T.mDescription;
                                        }
                                    }
                                    else
                                    {
                                        Description += T.mDescription;
                                    }
                                }
                            }
                            else
                            {
                                // Lines on this path whose package ID is not positive get only the
                                // currency-symbol cut, with no details added.
                                if (!mShowLocalRates)
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        Description += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        Description += T.mDescription;
                                    }
                                }
                                else
                                {
                                    Description += T.mDescription;
                                }
                            }
                        }
                        else
                        {
                            // Searches the cached rate names for the first one matching this
                            // line's rate name ID that is a package and has non-empty package
                            // details, and stops at that match.
                            string rateDetails = "";
                            if (mayShowPackageDetails(pHTMLDocType) && GarletorCache.RateNames != null)
                            {
                                foreach (SdhRateName R in GarletorCache.RateNames)
                                {
                                    if (R.RateNameID == T.mRateNameID && R.IsPackage && !String.IsNullOrEmpty(R.PackageDetails))
                                    {
                                        rateDetails = R.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            // If rate names are not loaded, the document type disallows details,
                            // or nothing matched, rateDetails stays empty and the plain (possibly
                            // cut) description is used.
                            if (rateDetails.Length > 0)
                            {
                                string temp = "";
                                if (!mShowLocalRates)
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        temp += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        temp += T.mDescription;
                                    }
                                }
                                else
                                {
                                    temp += T.mDescription;
                                }

                                Description = Description + "<b>" + temp + "</b><br>";
                                Description += rateDetails;
                            }
                            else
                            {
                                if (!mShowLocalRates)
                                {
                                    if (T.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                    {
                                        Description += T.mDescription.Substring(0, T.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                    }
                                    else
                                    {
                                        Description += T.mDescription;
                                    }
                                }
                                else
                                {
                                    Description += T.mDescription;
                                }
                            }
                        }
                        // Each product row holds, in order: date, description, the quantity when
                        // the Unit column exists, a blank cell, the unit price, and then the local
                        // and/or foreign line totals.
                        LocalLine += "<tr>";
                        LocalLine += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        LocalLine += getTableData(Description, true, "left", 1);
                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            LocalLine += getTableData(T.mQuantity.ToString(), true, "right", 1);
                        }
                        LocalLine += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            // The unit price is (amount + levies) / quantity, and a quantity of 0
                            // or less divides by 1. Example: amount 115, levies 10, quantity 5
                            // gives 25; the same line with quantity 0 gives 125.
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false, false), true, "right", 1);
                        }
                        else
                        {
                            // When local rates are hidden, the Price column shows the same unit
                            // figure as an exchange value.
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false), true, "right", 1);

                        }
                        if (mShowLocalRates)
                        {
                            // Line totals include levies: for the line above, 125 is shown.
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies), false, false), true, "right", 1);
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies), false), true, "right", 1);
                        }
                        LocalLine += "</tr>";

                        // Example line with amount 115, tax 15, levies 10 and levy taxes 1.3:
                        // myTotBalance gains 100 + 8.7 = 108.7, myTotTax gains 16.3, myTotAmt
                        // gains 125, and myTotSalesLevy gains 8.7. myTotBalance is thus net of all
                        // tax, while myTotAmt is gross.
                        myTotBalance += (T.mAmount - T.mTax);
                        myTotBalance += T.mLevies - T.mLevyTaxes;
                        myTotAmount += (T.mLevies - T.mLevyTaxes);
                        myTotTax += T.mTax + T.mLevyTaxes;
                        myTotAmt += T.mAmount + T.mLevies;
                        myTotSalesLevy += T.mLevies - T.mLevyTaxes;
                        // Marks that at least one product row was written; this gates the product
                        // Sub-Total row and the spacer row after it.
                        found = true;
                    }
                }

                // Built from the whole transaction list. lLevies sums amount minus levy tax over
                // it: for example, levies of 10 (tax 1.3) and 5 (tax 0.65) give 13.05. A null or
                // empty list leaves lLevies at 0.
                myLevyList = getLeviesForSummarySection(pTrans);
                if (myLevyList != null && myLevyList.Count > 0)
                {
                    lLevies = myLevyList.Select(T => T.Amount - T.LevyTax).Sum();
                }

                // Net product levies plus all product and levy tax. Example: 8.7 + 16.3 = 25. It
                // is shown only in the Sub-Total row used when an exclude flag is set.
                myTotLevy = myTotSalesLevy + myTotTax;
                // Requires product rows, sub-totals turned on for the venue, and neither exclude
                // flag set. No Unit column exists in that case, so two blank cells put the label
                // under the narrow blank column. Otherwise an empty row is added.
                if (found == true && mActiveVenue.ShowSubTotals == true && !pRes.ExcludeForeignPricePDF && !pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<tr>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                    // The Price cell shows net products less the summary levies. Example: 108.7 -
                    // 8.7 = 100. The line-total cells show the gross myTotAmt.
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotBalance - lLevies, false, false) + "</span></th>";

                    if (mShowLocalRates)
                    {
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotAmt, false, false) + "</span></th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotAmt, false) + "</span></th>";
                    }
                    LocalLine += "</tr>";

                }
                else
                {
                    LocalLine += "<tr></tr>";
                }
                // A spacer row follows the product rows whenever any were written, whether or not
                // the sub-total row appeared.
                if (found == true)
                {
                    LocalLine += "<tr>";
                    LocalLine += getTableData("&nbsp;", false, "left", 5);
                    LocalLine += "</tr>";
                }
            }

            if (pTrans != null)
            {
                // One handler serves both the expense and payment passes, so rates loaded for the
                // last expense line can be reused by the first payment line.
                SdhMonthRates lRatesHandler = new SdhMonthRates();
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    // A transaction is listed in this pass when its expense type ID is positive.
                    if (T.mExpenseTypeID > 0)
                    {
                        string Description = "";

                        // The branching matches the product pass with these differences: details
                        // also need a levy ID of 0 or less, package ID 1 qualifies, and
                        // descriptions are never cut at the currency symbol.
                        if (T.mPackageID < 0 | myIncPackageAmtEx)
                        {
                            if (T.mPackageID > 0)
                            {
                                // The product type still comes from the line's product ID, which
                                // decides whether rate values are matched by product or by type.
                                int tProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);

                                if (lRatesHandler.mRateVals == null || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                    || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                string details = "";
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    if (GarletorCache.IsTypeNonAccommodation(tProductTypeID))
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == tProductTypeID).mInvoiceDescription;
                                    }
                                }
                                if (!String.IsNullOrEmpty(details))
                                {
                                    Description = Description + "<b>" + T.mDescription + "</b><br>";
                                    Description += details;
                                }
                                else
                                {
                                    Description += T.mDescription;
                                }
                            }
                            else
                            {
                                Description += T.mDescription;
                            }
                        }
                        else
                        {
                            string rateDetails = "";
                            // Rate-name package details are likewise skipped for lines with a
                            // positive levy ID.
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (SdhRateName R in GarletorCache.RateNames)
                                {
                                    if (R.RateNameID == T.mRateNameID && R.IsPackage && !String.IsNullOrEmpty(R.PackageDetails))
                                    {
                                        rateDetails = R.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            if (rateDetails.Length > 0)
                            {
                                Description = Description + "<b>" + T.mDescription + "</b><br>";
                                Description += rateDetails;
                            }
                            else
                            {
                                Description += T.mDescription;
                            }
                        }
                        // Same cell order as product rows, except the Unit column (when present)
                        // gets a blank instead of the quantity.
                        LocalLine += "<tr>";
                        LocalLine += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        LocalLine += getTableData(Description, true, "left", 1);
                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            LocalLine += getTableData("&nbsp;", false, "left", 1);
                        }
                        LocalLine += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            // Unit price uses the same quantity rule as the product pass: a
                            // quantity of 0 or less divides by 1.
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false, false), true, "right", 1);
                        }
                        else
                        {
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false), true, "right", 1);
                        }
                        if (mShowLocalRates)
                        {
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies), false, false), true, "right", 1);
                        }

                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies), false), true, "right", 1);
                        }
                        LocalLine += "</tr>";

                        // Example expense with amount 57.5 and tax 7.5: myTotSalesAmt and
                        // myTotExpenseExcl each gain 50, myTotSalesTax gains 7.5, and
                        // myTotExpensesAmt gains 57.5.
                        myTotSalesAmt += T.mAmount - T.mTax;
                        myTotSalesTax += T.mTax;
                        myTotExpensesAmt += T.mAmount;
                        myTotExpenseExcl += T.mAmount - T.mTax;
                        // The unit price of each expense and payment row is summed here; this sum
                        // is what the combined Sub-Total row shows in its Price column.
                        myTotUnitAmt += (T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1);
                        // Expense rows and payment rows both set this flag, which gates the
                        // combined Sub-Total row.
                        foundExpense = true;
                    }
                }

                // Third pass over the same list: a transaction is listed here when its payment
                // type ID is positive. It reuses the rate handler from the expense pass.
                foreach (SdhTransaction.sTransDispInfo T in pTrans)
                {
                    if (T.mPaymentTypeID > 0)
                    {
                        string Description = "";

                        // Description rules are the same as in the expense pass, including the
                        // levy-ID condition on details.
                        if (T.mPackageID < 0 | myIncPackageAmtEx)
                        {
                            if (T.mPackageID > 0)
                            {
                                int tProductTypeID = GarletorCache.GetProductTypeID(T.mProductID);

                                if (lRatesHandler.mRateVals == null || lRatesHandler.mRateVals[0].mRateNameID != T.mPackageID
                                    || lRatesHandler.mMonth != T.mDateEffective.Month || lRatesHandler.mYear != T.mDateEffective.Year)
                                {
                                    lRatesHandler.Load(T.mPackageID, T.mDateEffective.Month, T.mDateEffective.Year);
                                }
                                string details = "";
                                if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0)
                                {
                                    if (GarletorCache.IsTypeNonAccommodation(tProductTypeID))
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductID == T.mProductID).mInvoiceDescription;
                                    }
                                    else
                                    {
                                        details = lRatesHandler.mRateVals.FirstOrDefault(p => p.mProductTypeID == tProductTypeID).mInvoiceDescription;
                                    }
                                }
                                if (!String.IsNullOrEmpty(details))
                                {
                                    Description = Description + "<b>" + T.mDescription + "</b><br>";
                                    Description += details;
                                }
                                else
                                {
                                    Description += T.mDescription;
                                }
                            }
                            else
                            {
                                Description += T.mDescription;
                            }
                        }
                        else
                        {
                            string rateDetails = "";
                            if (mayShowPackageDetails(pHTMLDocType) && T.mLevyID <= 0 && GarletorCache.RateNames != null)
                            {
                                foreach (SdhRateName R in GarletorCache.RateNames)
                                {
                                    if (R.RateNameID == T.mRateNameID && R.IsPackage && !String.IsNullOrEmpty(R.PackageDetails))
                                    {
                                        rateDetails = R.PackageDetails;
                                        break;
                                    }
                                }
                            }
                            if (rateDetails.Length > 0)
                            {
                                Description = Description + "<b>" + T.mDescription + "</b><br>";
                                Description += rateDetails;
                            }
                            else
                            {
                                Description += T.mDescription;
                            }
                        }

                        LocalLine += "<tr>";
                        if (T.mPaymentTypeID > 0)
                        {
                            // Payment rows show the bank date in the Date column.
                            LocalLine += getTableData(T.mBankDateShort, true, "left", 1);
                        }
                        else
                        {
                            LocalLine += getTableData(T.mDateEffectiveShort, true, "left", 1);
                        }
                        LocalLine += getTableData(Description, true, "left", 1);
                        if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                        {
                            LocalLine += getTableData("&nbsp;", false, "left", 1);
                        }
                        LocalLine += getTableData("&nbsp;", false, "left", 1);
                        if (mShowLocalRates)
                        {
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false, false), true, "right", 1);
                        }
                        else
                        {
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1), false), true, "right", 1);
                        }
                        if (mShowLocalRates)
                        {
                            LocalLine += getTableData(getAmountString((T.mAmount + T.mLevies), false, false), true, "right", 1);
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            LocalLine += getTableData(getExchangeValue((T.mAmount + T.mLevies), false), true, "right", 1);
                        }
                        LocalLine += "</tr>";

                        // Example payment with amount 200 and tax 0: myTotPayAmt and myTotPayments
                        // each gain 200. Payment amounts are added as stored, with no sign change.
                        myTotPayAmt += (T.mAmount - T.mTax);
                        myTotPayTax += T.mTax;
                        myTotPayments += T.mAmount;
                        myTotUnitAmt += (T.mAmount + T.mLevies) / ((T.mQuantity > 0) ? T.mQuantity : 1);
                        foundExpense = true;
                    }
                }

                // myTotSubTax carries only the expense tax into the tax line below. myTotSubAmt
                // combines payments with gross expenses: for example, 200 + 57.5 = 257.5.
                myTotSubExcl += myTotSalesAmt + myTotPayAmt;
                myTotSubTax += myTotSalesTax;
                myTotSubAmt += myTotPayments + myTotExpensesAmt;
                // Uses the same conditions as the product sub-total, but is driven by expense or
                // payment rows. Price shows the summed unit prices, and the total columns show
                // myTotSubAmt.
                if (foundExpense == true && (mActiveVenue.ShowSubTotals == true && !pRes.ExcludeLocalPricePDF && !pRes.ExcludeForeignPricePDF))
                {
                    LocalLine += "<tr>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                    {
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    }
                    LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotUnitAmt, false, false) + "</span></th>";
                    if (mShowLocalRates)
                    {
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotSubAmt, false, false) + "</span></th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotSubAmt, false) + "</span></th>";
                    }
                    LocalLine += "</tr>";
                }
                else
                {
                    LocalLine += "<tr></tr>";
                }
                // When sub-totals are on and an exclude flag is set, both earlier sub-total rows
                // are empty and this single Sub-Total row shows myTotLevy. Its four blank cells
                // cover date, description, Unit and the blank column, so the label sits under
                // Price.
                if (mActiveVenue.ShowSubTotals == true)
                {
                    if (pRes.ExcludeLocalPricePDF || pRes.ExcludeForeignPricePDF)
                    {
                        LocalLine += "<tr>";
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                        LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sub-Total</th>";
                        if (mShowLocalRates)
                        {
                            LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotLevy, false, false) + "</span></th>";
                        }
                        if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                        {
                            LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotLevy, false) + "</span></th>";
                        }
                        LocalLine += "</tr>";
                    }
                }
            }

            // Gross products plus payments plus gross expenses. Example: 125 + 257.5 = 382.5. This
            // Balance row is written whether or not there were transactions or a summary.
            myTotGrandAmt += myTotAmt + myTotSubAmt;
            LocalLine += "<tr style=\"border-top:solid;\">";
            LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
            LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
            if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
            {
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
            }
            // The blank cells push the label into the Price column, so the amounts fall under the
            // line-total columns.
            LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
            LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\">Balance</th>";
            if (mShowLocalRates)
            {
                LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotGrandAmt, false, false) + "</span></th>";
            }
            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
            {
                LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotGrandAmt, false) + "</span></th>";
            }
            LocalLine += "</tr>";

            // The summary block, including the levy, tax, sub-total, payments and balance-due
            // rows, is written only when ShowSummary is on; the figures from here on are computed
            // only inside it.
            if (mActiveVenue.ShowSummary == true)
            {

                LocalLine += "<tr>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                }
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Sales Excl</th>";
                if (mShowLocalRates)
                {
                    // Same figure as the Price cell of the product Sub-Total row: net products
                    // less the summary levies.
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotBalance - lLevies, false, false) + "</span></th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotBalance - lLevies, false) + "</span></th>";
                }
                LocalLine += "</tr>";

                LocalLine += "<tr>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                }
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">Expenses Excl</th>";
                if (mShowLocalRates)
                {
                    // Expenses net of tax, built only from the expense pass.
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotExpenseExcl, false, false) + "</span></th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotExpenseExcl, false) + "</span></th>";
                }
                LocalLine += "</tr>";

                // transaction total lines - begin

                if (pTrans != null)
                {
                    // One bold row per summary levy, with the levy's name in the label position
                    // and its amount in the total columns. These amounts and their tax are summed
                    // for the sub-total below.
                    if (myLevyList.Count > 0)
                    {
                        foreach (Levy myLevy in myLevyList)
                        {
                            LocalLine += "<tr style=\"font-weight: bold;\">";
                            LocalLine += getTableData("&nbsp;", false, "right", 1);
                            LocalLine += getTableData("&nbsp;", false, "right", 1);
                            if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                            {
                                LocalLine += getTableData("&nbsp;", false, "right", 1);
                            }
                            LocalLine += getTableData("&nbsp;", true, "right", 1);
                            // The levy name is looked up by the levy's ID.
                            LocalLine += getTableData(SdhLevies.GetLevyName(myLevy.LevyID), false, "right", 1);
                            if (mShowLocalRates)
                            {
                                LocalLine += getTableData(getAmountString(myLevy.Amount, false, false), true, "right", 1);
                            }
                            if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                            {
                                LocalLine += getTableData(getExchangeValue(myLevy.Amount, false), true, "right", 1);
                            }
                            LocalLine += "</tr>";
                            myTotLevyAmt += myLevy.Amount;
                            myTotLevyTax += myLevy.LevyTax;
                            found = true;
                        }
                    }
                }

                decimal xAmount = 0; decimal xLevyTax = 0;
                // Whether the reservation counts as a package is decided from its rate name and
                // custom rate.
                bool myIsPackage = SdhRateNames.IsPackage(pRes.RateNameID, pRes.CustomRateID);

                // Summary levies enter the totals only when product rows carried no net levies,
                // and either the reservation is not a package or packages are not being summarised
                // with levies kept inside them. Example: a non-package reservation with
                // myTotSalesLevy 0 and one levy of 10 (tax 1.3) gives xAmount 10 and xLevyTax 1.3.
                if (!(GarletorCache.ActiveVenue.InvoiceSummarisePackages && !GarletorCache.ActiveVenue.InvoiceExclLevyFromPackage) || !myIsPackage)
                {
                    if (myTotSalesLevy == 0)
                    {
                        xAmount = myTotLevyAmt;
                        xLevyTax = myTotLevyTax;
                    }
                }
                // The accumulators start at zero, so these += act as plain assignments. Example:
                // tax 16.3 + 7.5 + 0 = 23.8; sub-total 108.7 + 50 + 23.8 + 0 = 182.5; due 182.5 +
                // 200 = 382.5.
                myTotTaxAll += myTotTax + myTotSubTax + xLevyTax;
                myTotSubTotal += myTotBalance + myTotExpenseExcl + myTotTaxAll + xAmount;
                myTotDue += myTotSubTotal + myTotPayments;

                // A tax row, labelled with the default tax name, is written only when total tax is
                // positive. Zero or negative tax leaves an empty row in its place.
                if (myTotTaxAll > 0)
                {
                    LocalLine += "<tr>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                    {
                        LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    }
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                    LocalLine += "<th style=\"text-align:right; background-color:" + lFontColor + "\">" + GarletorCache.GetDefaultTaxName() + "</th>";
                    if (mShowLocalRates)
                    {
                        // The true argument is passed to both the local and exchange formatters
                        // for the tax and sub-total figures, unlike the other summary rows, which
                        // pass false.
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotTaxAll, true, false) + "</span></th>";
                    }
                    if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                    {
                        LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotTaxAll, true) + "</span></th>";
                    }
                    LocalLine += "</tr>";
                }
                else
                {
                    LocalLine += "<tr>";
                    LocalLine += "</tr>";
                }
                LocalLine += "<tr>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                }
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                // The label reads "Total" when an exclude flag is set and "Sub - Total" otherwise.
                // The amount is the same myTotSubTotal in both cases.
                LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\">" + ((pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF) ? "Total" : "Sub - Total") + "</th>";
                if (mShowLocalRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotSubTotal, true, false) + "</span></th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-top:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotSubTotal, true) + "</span></th>";
                }
                LocalLine += "</tr>";
                LocalLine += "<tr>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                }
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\">Payments</th>";
                if (mShowLocalRates)
                {
                    // Shows the payment total exactly as accumulated in the payment pass.
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotPayments, false, false) + "</span></th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotPayments, false) + "</span></th>";
                }
                LocalLine += "</tr>";
                LocalLine += "<tr>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                if (pRes.ExcludeForeignPricePDF || pRes.ExcludeLocalPricePDF)
                {
                    LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                }
                LocalLine += "<th colspan=\"1\" style=\"background-color:" + lFontColor + "\"></th>";
                LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid; \">Balance</th>";
                if (mShowLocalRates)
                {
                    // Balance due is the sub-total plus the payment total, as computed above.
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getAmountString(myTotDue, false, false) + "</span></th>";
                }
                if (mActiveVenue.ActivateForeignCurrency && mShowForeignRates)
                {
                    LocalLine += "<th style=\"background-color:" + lFontColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle; border-bottom:solid;\"><span style=\"color:" + lFontColor + "\">" + getExchangeValue(myTotDue, false) + "</span></th>";
                }
                LocalLine += "</tr>";
                // transaction total lines - end

            }
            // The table is closed whether or not the summary block was written.
            LocalLine += "</tbody>";
            LocalLine += "</table>";

            // Resets the layout marker set at the start, before handing back the finished HTML
            // string.
            mPDFLayout = 0;

            return LocalLine;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SBase;

namespace BelraBex
{
    /// <summary>
    /// What the document code calls (the transactions table of a document, the statement table of a debtor)
    /// and what the renderers of the statement (BookmarkClass.Statement.cs) and of the transactions in layouts 2 and 3 share.
    /// </summary>
    public partial class BookmarkClass
    {
        /// <summary>
        /// These are read by the partial renderers and are not set anywhere in this file.
        /// </summary>
        int mPDFLayout;
        ExchangeCurrencyInfo mResCurrencyInfo;
        bool mShowLocalRates;
        bool mShowForeignRates;

        public BookmarkClass()
        {
            // The venue is taken once, when the object is built, so an instance keeps the venue
            // that was active at that moment.
            mActiveVenue = GarletorCache.ActiveVenue;
        }

        /// <summary>The transactions table of a document: layout 3 when the venue's PDF template is 3, else layout 2.</summary>
        public string GetTransactionsTable(Enums.HTMLDocType pHTMLDocType, List<SdhTransaction.sTransDispInfo> pTrans, SdhReservation pRes)
        {
            // Any template number other than 3 gets layout 2.
            return GarletorCache.PDFTemplate == 3 ? getTransactionsPDF3(pHTMLDocType, pTrans, pRes) : getTransactionsPDF2(pHTMLDocType, pTrans, pRes);
        }

        /// <summary>The statement transactions table of a debtor for the statement type and period.</summary>
        public string GetStatementTable(Enums.HTMLDocType pHTMLDocType, SdhDebtor pDebtor, SdhHTMLDoc.StatementType pStatementType, DateTime pStartDate, DateTime pEndDate)
        {
            // The statement path passes no transaction list and zeros for the two numeric
            // arguments after it.
            return getStatementTransactions2(pHTMLDocType, null, 0, 0, pDebtor, pStartDate, pEndDate, pStatementType);
        }

        /// <summary>An amount in the foreign currency (mResCurrencyInfo), with its code when asked.</summary>
        string getExchangeValue(decimal pAmount, bool pWithCode = false)
        {
            // The amount is divided by the rate, so the rate is venue currency per foreign unit:
            // 150 at a rate of 15 shows 10.00. A rate of 0 throws DivideByZeroException.
            string value = (pAmount / mResCurrencyInfo.ExchangeRate).CurrenceyFormat();
            // GetCode gives an empty code for an unknown number, leaving only the leading space
            // before the value.
            return pWithCode ? GarletorCache.CurrencyCodes.GetCode(mResCurrencyInfo.CurrencyNumber) + " " + value : value;
        }

        /// <summary>An amount in the venue's currency, with its symbol when asked; blank for zero when asked.</summary>
        string getAmountString(decimal pAmount, bool pWithSymbol, bool pBlankIfZero)
        {
            // Only an exact zero is blanked, and only when asked; negative amounts still show.
            if (pBlankIfZero && pAmount == 0)
                return string.Empty;
            return pWithSymbol ? GarletorCache.FormatToCurrencyString(pAmount) : pAmount.CurrenceyFormat();
        }

        /// <summary>The levies charged on the transactions, summed per levy.</summary>
        List<Levy> getLeviesForSummarySection(List<SdhTransaction.sTransDispInfo> pTrans)
        {
            // Lines without a levy (ID 0 or less) are left out, and there is one entry per levy ID
            // in ascending order. For example, two lines of levy 3 with 5.00 and 2.50 give one
            // Levy 3 of 7.50. Empty input gives an empty list.
            return pTrans.Where(T => T.mLevyID > 0).GroupBy(T => T.mLevyID).OrderBy(G => G.Key)
                .Select(G => new Levy { LevyID = G.Key, Amount = G.Sum(T => T.mLevies), LevyTax = G.Sum(T => T.mLevyTaxes) }).ToList();
        }

        /// <summary>Invoices and quotes say what a package holds; receipts and statements do not.</summary>
        bool mayShowPackageDetails(Enums.HTMLDocType pHTMLDocType)
        {
            return pHTMLDocType == Enums.HTMLDocType.Invoice || pHTMLDocType == Enums.HTMLDocType.CustomerInvoice || pHTMLDocType == Enums.HTMLDocType.QuickQuote;
        }
    }
}

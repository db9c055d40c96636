/*
 * Checks the HTML tables that BookmarkClass builds for invoices, receipts, quotes and statements.
 * Each scenario makes its own database with newDatabase, which also clears the caches, then passes
 * BookmarkClass hand-built transactions or a debtor. The rows method flattens the returned HTML
 * into one string per table row, so the expected layout can be written as pipe-joined text. The
 * venue's PDFTemplate picks layout 2 or 3, and ActivateForeignCurrency adds a column converted at
 * the rates that newDatabase inserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

[Collection("Database")]
public class BookmarkClassTests
{
    static readonly DateTime mDay = new DateTime(2024, 3, 1);

    /// <summary>A new database: venue (symbol R), VAT, one levy, currencies, the default rate (EUR 25) and reservation 5's (USD 5).</summary>
    static void newDatabase(int pTemplate, bool pForeign, bool pSummarise = false)
    {
        DatabaseHandler.DefaultConnection = "Data Source=" + Path.GetTempFileName();
        // "Data Source=" is 12 characters long, so this deletes the empty file that
        // GetTempFileName made and leaves a unique path with no file behind it.
        File.Delete(DatabaseHandler.DefaultConnection.Substring(12));
        // The rates act as divisors: the folio balance of 776.50 shows as 155.30 at USD 5 and as
        // 31.06 at EUR 25.
        exec($"INSERT INTO Venue (VenueID, CurrencyNumber, CurrencySymbol, ActivateForeignCurrency, InvoiceSummarisePackages, ShowSubTotals, ShowSummary, PDFTemplate) VALUES (1, 710, 'R', {(pForeign ? 1 : 0)}, {(pSummarise ? 1 : 0)}, 1, 1, {pTemplate});" +
             "INSERT INTO Taxes (TaxID, Name, IsDefault) VALUES (1, 'VAT', 1); INSERT INTO Levies (LevyID, Name) VALUES (1, 'Tourism Levy'); INSERT INTO Levies (LevyID, Name) VALUES (2, 'Bed Levy');" +
             "INSERT INTO CurrencyCodes VALUES (840, 'USD'); INSERT INTO CurrencyCodes VALUES (978, 'EUR');" +
             "INSERT INTO ExchangeRates VALUES (-1, 978, 25); INSERT INTO ExchangeRates VALUES (5, 840, 5);");
        // Cleared so that nothing read from the previous scenario's database is reused.
        GarletorCache.ActiveVenue = null;
        GarletorCache.RateNames = null;
        GarletorCache.CurrencyCodes = null;
        GarletorCache.Products = null;
        GarletorCache.ProductTypes = null;
    }

    static void exec(string pSql)
    {
        using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
        {
            iDB.CreateCommand(pSql);
            iDB.ExecuteNonQuery();
        }
    }

    /// <summary>Each table row as its non-blank texts joined by '|'.</summary>
    static List<string> rows(string pHtml)
    {
        // Splitting on opening tr tags and skipping the text before the first row gives one piece
        // per row; its cell texts are split on any tag, HTML-decoded and stripped of leftover
        // &nbsp text and blanks, so a spacer row becomes "".
        return Regex.Split(pHtml, "<tr[^>]*>").Skip(1)
            .Select(R => string.Join("|", Regex.Split(R, "<[^>]*>").Select(T => WebUtility.HtmlDecode(T).Replace("&nbsp;", "").Replace("&nbsp", "").Trim()).Where(T => T.Length > 0)))
            .ToList();
    }

    /// <summary>
    /// A sale of product 10 on rate name 7, dated mDay, quantity 1; the amounts include tax, while
    /// levies are passed separately along with the tax they carry.
    /// </summary>
    static SdhTransaction.sTransDispInfo sale(string pDescription, decimal pAmount, decimal pTax, int pLevyID, decimal pLevies, decimal pLevyTaxes, int pPackageID = -1)
    {
        return new SdhTransaction.sTransDispInfo { mProductID = 10, mPackageID = pPackageID, mRateNameID = 7, mDateEffective = mDay, mDescription = pDescription, mQuantity = 1,
            mAmount = pAmount, mTax = pTax, mLevyID = pLevyID, mLevies = pLevies, mLevyTaxes = pLevyTaxes };
    }

    /// <summary>A room with a levy, laundry and a card payment that carries tax.</summary>
    static List<SdhTransaction.sTransDispInfo> folio()
    {
        // The payment's -65 tax gives it an excl amount of -435, yet only its -500 total reaches
        // Payments, and the VAT row counts only the sale, expense and levy taxes.
        return new List<SdhTransaction.sTransDispInfo>
        {
            sale("Room", 1150, 150, 1, 11.5m, 1.5m),
            new SdhTransaction.sTransDispInfo { mExpenseTypeID = 3, mPackageID = -1, mDateEffective = mDay, mDescription = "Laundry", mQuantity = 1, mAmount = 115, mTax = 15 },
            new SdhTransaction.sTransDispInfo { mPaymentTypeID = 2, mPackageID = -1, mBankDate = mDay.AddDays(1), mDescription = "Card payment", mQuantity = 1, mAmount = -500, mTax = -65 }
        };
    }

    [Fact]
    public void TransactionsTableInLayout2And3WithAndWithoutForeignCurrency()
    {
        // Reservation 5 is the one with the USD rate, so documents that take the reservation's
        // rate convert at 5.
        SdhReservation res = new SdhReservation { ReservationID = 5 };

        newDatabase(2, false);
        string html2 = new BookmarkClass().GetTransactionsTable(HTMLDocType.Invoice, folio(), res);
        Assert.DoesNotMatch("style=\"[^\"]*<", html2);   // every style attribute is closed
        List<string> l2 = rows(html2);
        // The room's incl price of 1,161.50 is 1,150 plus its 11.50 levy, and the VAT of 166.50 is
        // 150 + 15 + 1.50. The sub-total of 1,276.50 adds 1,000 sales, 100 expenses, 166.50 VAT
        // and the levy's 10.00 net of its tax. Less the 500 payment, the balance is 776.50, which
        // also equals 1,161.50 + 115 − 500.
        Assert.Equal(new[] { "Date|Description|Price(Excl)|Price (Incl)", "01-Mar-24|Room|R 1,000.00|R 1,161.50", "Sub-Total|R 1,000.00|R 1,161.50", "",
            "01-Mar-24|Laundry|R 100.00|R 115.00", "02-Mar-24|Card payment|R -435.00|R -500.00", "Sub-Total|R -335.00|R -385.00", "Balance|R 776.50",
            "Sales Excl|R 1,000.00", "Expenses Excl|R 100.00", "Tourism Levy|R 11.50", "VAT|R 166.50", "Sub-Total|R 1,276.50", "Payments|R -500.00", "Balance|R 776.50" }, l2);

        // Layout 3 with foreign currency drops the excl column and the R symbol from most rows and
        // adds a USD column, for example 1,161.50 / 5 = 232.30; only the VAT and Sub - Total rows
        // keep the symbols.
        newDatabase(3, true);
        string html3 = new BookmarkClass().GetTransactionsTable(HTMLDocType.Invoice, folio(), res);
        Assert.DoesNotMatch("style=\"[^\"]*<", html3);
        List<string> l3 = rows(html3);
        Assert.Equal(new[] { "Date|Description|Price|Line Total|USD", "01-Mar-24|Room|1,161.50|1,161.50|232.30", "Sub-Total|1,000.00|1,161.50|232.30", "",
            "01-Mar-24|Laundry|115.00|115.00|23.00", "02-Mar-24|Card payment|-500.00|-500.00|-100.00", "Sub-Total|-385.00|-385.00|-77.00", "Balance|776.50|155.30",
            "Sales Excl|1,000.00|200.00", "Expenses Excl|100.00|20.00", "Tourism Levy|11.50|2.30", "VAT|R 166.50|USD 33.30", "Sub - Total|R 1,276.50|USD 255.30",
            "Payments|-500.00|-100.00", "Balance|776.50|155.30" }, l3);
    }

    [Fact]
    public void StatementTableOfCurrentAndCustomPeriod()
    {
        newDatabase(2, false);
        DateTime today = DateTime.Today;
        // Payment 201 is both among DebtorPayments and allocated to invoice 101, while expense 301
        // is allocated to invoice 999, which matches none of the debtor's invoices.
        SdhDebtor debtor = new SdhDebtor
        {
            AccountID = 1,
            DebtorInvoices = new List<DebtorInvoice>
            {
                new DebtorInvoice { mInvoiceID = 101, mDate = today.AddDays(-10), mDescription = "Stay", mVoucher = "V1", mTotal = 1000, balance = 400 },
                new DebtorInvoice { mInvoiceID = 102, mDate = today.AddDays(-5), mDescription = "Dinner", mTotal = 200, balance = 0 },
                new DebtorInvoice { mInvoiceID = 103, mDate = today.AddDays(-60), mDescription = "Old stay", mTotal = 300, balance = 300 }
            },
            PaymentAllocations = new List<DebtorTrans>
            {
                new DebtorTrans { mTransactionID = 201, mInvoiceID = 101, mDate = today.AddDays(-8), mDescription = "Card", mAmount = -600 },
                new DebtorTrans { mTransactionID = 202, mInvoiceID = 102, mDate = today.AddDays(-4), mDescription = "Cash", mAmount = -200 },
                new DebtorTrans { mTransactionID = 301, mInvoiceID = 999, mDate = today.AddDays(-2), mDescription = "Laundry", mAmount = 20 }
            },
            DebtorPayments = new List<DebtorTrans>
            {
                new DebtorTrans { mTransactionID = 201, mDate = today.AddDays(-8), mDescription = "Card", mAmount = -600 },
                new DebtorTrans { mTransactionID = 202, mDate = today.AddDays(-4), mDescription = "Cash", mAmount = -200 },
                new DebtorTrans { mTransactionID = 203, mDate = today.AddDays(-3), mDescription = "EFT", mAmount = -150 }
            },
            DebtorExpenses = new List<DebtorTrans> { new DebtorTrans { mTransactionID = 301, mDate = today.AddDays(-2), mDescription = "Laundry", mAmount = 50 },
                new DebtorTrans { mTransactionID = 302, mDate = today.AddDays(-1), mDescription = "Minibar", mAmount = 30 } },
            DebtorCommisionsPaid = new List<DebtorCommTrans>
            {
                new DebtorCommTrans { mIsPaid = true, mDatePaid = today.AddDays(-1), mDate = today.AddDays(-9), mDescription = "Agent commission", mAmount = -80 },
                new DebtorCommTrans { mIsPaid = false, mDatePaid = today.AddDays(-1), mDate = today.AddDays(-9), mDescription = "Unpaid commission", mAmount = -20 }
            }
        };
        // Formats a date that many days back the way the table shows dates, since the test data is
        // placed relative to today.
        Func<int, string> d = (days) => today.AddDays(-days).ToString("dd-MMM-yy");

        // current: the settled invoice 102 is left out, the old 103 is still owed
        List<string> current = rows(new BookmarkClass().GetStatementTable(HTMLDocType.CustomerStatement, debtor, SdhHTMLDoc.StatementType.Current, today.AddDays(-30), today));
        // Payment 203 has no allocation, so it is listed as unallocated and lowers the running
        // total from 1,300 to 1,150; the laundry's 50, less the 20 allocated through 301, shows as
        // 30.
        Assert.Equal(new[] { "Date|Invoice|Number|Description|Invoice|Amount|Cumulative|Outstanding|Days|Old",
            $"{d(10)}|101|Stay (V1)|1,600.00", $"{d(8)}|Card|-600.00|1,000.00|10", $"{d(60)}|103|Old stay|300.00|1,300.00|60",
            "", "Unallocated Payments", $"{d(3)}|EFT|-150.00|1,150.00", "", "Uninvoiced Expenses", $"{d(2)}|Laundry|30.00|1,180.00", $"{d(1)}|Minibar|30.00|1,210.00" }, current);

        // custom: 103 lies outside the period; allocated payments and paid commissions are shown
        List<string> custom = rows(new BookmarkClass().GetStatementTable(HTMLDocType.CustomerStatement, debtor, SdhHTMLDoc.StatementType.Custom, today.AddDays(-30), today));
        // In the custom period, invoice 102 and its cash payment give 1,000 + 400 − 200 = 1,200
        // before the EFT takes it to 1,050, and only the commission marked paid is listed.
        Assert.Equal(new[] { "Date|Invoice|Number|Description|Invoice|Amount|Cumulative|Outstanding|Days|Old",
            $"{d(10)}|101|Stay (V1)|1,600.00", $"{d(8)}|Card|-600.00|1,000.00|10", $"{d(5)}|102|Dinner|400.00", $"{d(4)}|Cash|-200.00|1,200.00|5",
            "", "Unallocated Payments", $"{d(3)}|EFT|-150.00|1,050.00", "", "Uninvoiced Expenses", $"{d(2)}|Laundry|30.00|1,080.00", $"{d(1)}|Minibar|30.00|1,110.00",
            "Invoices with allocated Payments or Expenses", $"{d(10)}|101|Stay (V1)|1,000.00", $"{d(8)}|Card|-600.00", "Allocated to Invoice 101|600.00",
            $"{d(5)}|102|Dinner|200.00", $"{d(4)}|Cash|-200.00", "Allocated to Invoice 102|200.00",
            "Commission Transactions Paid", $"{d(9)}|Agent commission|-80.00" }, custom);
    }

    // Invoice/Receipt (layout 2) and CustomerInvoice/CustomerStatement (layout 3) are shown in the default foreign currency,
    // other documents in the reservation's
    [Theory]
    [InlineData(2, HTMLDocType.Invoice, "EUR", "31.06")]
    [InlineData(2, HTMLDocType.CustomerInvoice, "USD", "155.30")]
    [InlineData(3, HTMLDocType.CustomerStatement, "EUR", "31.06")]
    [InlineData(3, HTMLDocType.Receipt, "USD", "155.30")]
    public void ForeignAmountsUseTheRateOfTheDocument(int pTemplate, HTMLDocType pDocType, string pCode, string pBalance)
    {
        newDatabase(pTemplate, true);
        List<string> table = rows(new BookmarkClass().GetTransactionsTable(pDocType, folio(), new SdhReservation { ReservationID = 5 }));
        // The header row ends with the code of whichever rate applies to the document.
        Assert.EndsWith(pCode, table[0]);
        // Stripping "R " lets both layouts compare alike: 776.50 / 25 = 31.06 for EUR and 776.50 /
        // 5 = 155.30 for USD.
        Assert.Equal("Balance|776.50|" + pBalance, table.Last().Replace("R ", ""));
    }

    [Fact]
    public void LeviesAreSummedPerLevy()
    {
        newDatabase(2, false);
        // Rooms 1 and 3 carry levy 1 and room 2 carries levy 2, so levy 1 adds up to 11.50 +
        // 11.50.
        List<SdhTransaction.sTransDispInfo> trans = new List<SdhTransaction.sTransDispInfo>
            { sale("Room 1", 1150, 150, 1, 11.5m, 1.5m), sale("Room 2", 575, 75, 2, 5, 0), sale("Room 3", 1150, 150, 1, 11.5m, 1.5m) };
        List<string> table = rows(new BookmarkClass().GetTransactionsTable(HTMLDocType.Invoice, trans, new SdhReservation { ReservationID = 5 }));
        Assert.Contains("Tourism Levy|R 23.00", table);
        Assert.Contains("Bed Levy|R 5.00", table);
        // Both balance rows must read 1,161.50 + 580.00 + 1,161.50 = 2,903.00, which is each
        // room's price plus its levy.
        Assert.Equal(new[] { "Balance|R 2,903.00", "Balance|R 2,903.00" }, table.Where(R => R.StartsWith("Balance|")));
    }

    // what a package holds: from the month's rates when allocations are hidden, else from the rate name; only on invoices and quotes
    [Theory]
    [InlineData(false, HTMLDocType.Invoice, "<b>Room</b><br>Room only, March")]
    [InlineData(false, HTMLDocType.Receipt, "Room")]
    [InlineData(true, HTMLDocType.QuickQuote, "<b>Room</b><br>Dinner, bed and breakfast")]
    [InlineData(true, HTMLDocType.CustomerStatement, "Room")]
    public void PackageDetailsOnTheDocumentsThatShowThem(bool pSummarise, HTMLDocType pDocType, string pDescription)
    {
        // pSummarise sets InvoiceSummarisePackages, which, going by the cases, decides whether the
        // month rate text or the rate name becomes the package detail.
        newDatabase(2, false, pSummarise);
        // The rate name 7 and the month rate's month and year match the sale's rate and date, and
        // product 10 is the sale's product.
        exec("INSERT INTO ProductTypes VALUES (4, 'Rooms', 0); INSERT INTO Products (ProductID, Name, ProductTypeID) VALUES (10, 'Room', 4);" +
             "INSERT INTO MonthRates VALUES (7, 3, 2024, 10, 4, 'Room only, March'); INSERT INTO RateNames VALUES (7, 1, 'Dinner, bed and breakfast');");
        // Package 7 with levy 0, so the incl column is the plain 1,150.
        List<string> table = rows(new BookmarkClass().GetTransactionsTable(pDocType, new List<SdhTransaction.sTransDispInfo> { sale("Room", 1150, 150, 0, 0, 0, 7) }, new SdhReservation()));
        // table[1] is the first row after the header; the detail appears only for Invoice and
        // QuickQuote.
        Assert.Equal("01-Mar-24|" + pDescription + "|R 1,000.00|R 1,150.00", table[1]);
    }
}

/*
 * A console driver that points the database handler at a file and runs one named job against the
 * BelraBex code. Main checks for a file and a job name, sets the default connection, passes the
 * remaining arguments to the job, and returns 1 for a usage error or an unknown job, otherwise 0.
 * Setup jobs (venue, stock-setup, DocSetup) write the rows the other jobs read. The stock jobs
 * save orders, vouchers and returns for supplier 7, storage area 1 and user 2, then print stock on
 * hand. The document jobs write HTML tables to a file, and efris stores device settings before
 * calling the device interface.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBexExample
{
    /// <summary>
    /// Runs the jobs of BelraBex on a database file: BelraBexExample.exe &lt;database file&gt; &lt;job&gt; [arguments].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the database file and the job name are required before anything else runs.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: BelraBexExample.exe <database file> venue|price|areas|export|guest ...");
                Console.WriteLine("       stock-setup|po|grv|grvs|return|grv-delete|doc-transactions|statement|efris ...");
                return 1;
            }
            // Set before any job runs, so the handlers the jobs open use this file.
            DatabaseHandler.DefaultConnection = "Data Source=" + args[0];
            // a holds only the job's own arguments: for "venue 3 out", a[0] is "3" and a[1] is
            // "out".
            string[] a = args.Skip(2).ToArray();
            switch (args[1])
            {
                case "venue":
                    // The export path is optional and becomes an empty string when it is not
                    // given.
                    SetVenue(int.Parse(a[0]), a.Length > 1 ? a[1] : "");
                    break;
                case "price":
                    Price(a);
                    break;
                case "areas":
                    Areas(a);
                    break;
                case "export":
                    Export(a[0]);
                    break;
                case "guest":
                    Guest(a);
                    break;
                // stock and documents
                case "stock-setup":
                    StockSetup();
                    break;
                case "po":
                    PurchaseOrder(a);
                    break;
                case "grv":
                    Grv(a);
                    break;
                case "grvs":
                    // Dates are parsed with the invariant culture, so yyyy-mm-dd reads the same on
                    // any machine.
                    GrvList(DateTime.Parse(a[0], CultureInfo.InvariantCulture), DateTime.Parse(a[1], CultureInfo.InvariantCulture));
                    break;
                case "return":
                    // For example, "return 100 2" returns 2 units of the first line of voucher
                    // 100.
                    Return(a[0], decimal.Parse(a[1], CultureInfo.InvariantCulture));
                    break;
                case "grv-delete":
                    Console.WriteLine("deleted: " + GoodsReceived.DeleteGoodsReceived(a[0], 2));
                    PrintStockOnHand();
                    break;
                case "doc-transactions":
                    // The optional second argument is a layout number unless it is the word
                    // foreign. "out.html foreign" uses layout 2 with foreign currency, and
                    // "out.html 3 foreign" uses layout 3 with foreign currency.
                    DocTransactions(a[0], a.Length > 1 && a[1] != "foreign" ? int.Parse(a[1]) : 2, a.Contains("foreign"));
                    break;
                case "statement":
                    Statement(a);
                    break;
                case "efris":
                    Efris(a);
                    break;
                default:
                    Console.WriteLine("unknown job " + args[1]);
                    return 1;
            }
            return 0;
        }

        /// <summary>venue &lt;id&gt; [export path]: the venue the server runs for (the host's setup).</summary>
        static void SetVenue(int pVenueID, string pExportPath)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // Replaces every venue row with a single one, so the read below finds exactly the
                // venue just written.
                iDB.CreateCommand("DELETE FROM Venue; INSERT INTO Venue (VenueID, Name, ExportPath) VALUES (@VenueID, 'Venue', @ExportPath)");
                iDB.AddParameter("@VenueID", DbType.Int32, pVenueID);
                iDB.AddParameter("@ExportPath", DbType.String, pExportPath);
                iDB.ExecuteNonQuery();
            }
            // Reads the venue back through GarletorCache to show what was stored.
            Console.WriteLine("venue " + GarletorCache.ActiveVenueFromDB.VenueID + " export path '" + GarletorCache.ActiveVenue.ExportPath + "'");
        }

        /// <summary>price gpamount|priceexcl|priceincl|gppercent &lt;cost&gt; &lt;value&gt; &lt;tax %&gt; [untaxed]</summary>
        static void Price(string[] a)
        {
            decimal cost = decimal.Parse(a[1], CultureInfo.InvariantCulture);
            decimal value = decimal.Parse(a[2], CultureInfo.InvariantCulture);
            decimal tax = decimal.Parse(a[3], CultureInfo.InvariantCulture);
            // Tax applies unless a fifth argument is exactly "untaxed".
            bool taxable = !(a.Length > 4 && a[4] == "untaxed");
            ProductCalculationType.CalculationType c;
            // The first argument picks which of the four values was given. The library returns all
            // four, and all four are printed.
            switch (a[0])
            {
                case "gpamount": c = ProductCalculationType.CalculateAmountsFromGpAmount(value, cost, tax, taxable); break;
                case "priceexcl": c = ProductCalculationType.CalculateAmountsFromPriceExcl(value, cost, tax, taxable); break;
                case "priceincl": c = ProductCalculationType.CalculateAmountsFromPriceIncl(value, cost, tax, taxable); break;
                case "gppercent": c = ProductCalculationType.CalculateAmountsFromGpPercent(value, cost, tax, taxable); break;
                default: Console.WriteLine("unknown calculation " + a[0]); return;
            }
            // Each amount prints with up to four decimals and no trailing zeros.
            Console.WriteLine($"price incl {c.mPriceIncl:0.####}  price excl {c.mPriceExcl:0.####}  GP {c.mGpAmount:0.####} ({c.mGpPercentage:0.####} %)");
        }

        /// <summary>areas save &lt;countries&gt; &lt;provinces&gt; &lt;cities&gt; &lt;suburbs&gt; (comma lists) | areas load</summary>
        static void Areas(string[] a)
        {
            OnlineOrderingSupportedAreas areas = new OnlineOrderingSupportedAreas();
            if (a[0] == "save")
            {
                areas.Countries = split(a, 1);
                areas.Provinces = split(a, 2);
                areas.Cities = split(a, 3);
                areas.Suburbs = split(a, 4);
                Console.WriteLine("saved: " + areas.Save());
                // A fresh object is loaded after the save, so the output shows what was stored,
                // not what was just set.
                areas = new OnlineOrderingSupportedAreas();
            }
            areas.Load();
            Console.WriteLine("countries: " + string.Join(" | ", areas.Countries));
            Console.WriteLine("provinces: " + string.Join(" | ", areas.Provinces));
            Console.WriteLine("cities:    " + string.Join(" | ", areas.Cities));
            Console.WriteLine("suburbs:   " + string.Join(" | ", areas.Suburbs));
        }

        static List<string> split(string[] a, int pIndex)
        {
            // A missing or empty argument gives an empty list, and "a,b" gives two items.
            return a.Length > pIndex && a[pIndex] != "" ? a[pIndex].Split(',').ToList() : new List<string>();
        }

        /// <summary>export &lt;zip name&gt;: the files waiting in the venue's export folder, as a zip (the folder is then cleared).</summary>
        static void Export(string pZipName)
        {
            PastelSageFileHandler handler = new PastelSageFileHandler();
            Console.WriteLine("export folder: " + handler.GetExportPath());
            try
            {
                byte[] zip = handler.GetExportAsZipFileBytes(pZipName);
                // The zip bytes are opened in memory only to list each entry's name and size.
                using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                    foreach (ZipArchiveEntry entry in archive.Entries)
                        Console.WriteLine($"  {entry.FullName} ({entry.Length} bytes)");
                // Counts the files still in the export folder after the zip was built.
                Console.WriteLine($"zip {pZipName}: {zip.Length} bytes; files left in the folder: {Directory.GetFiles(handler.GetExportPath()).Length}");
            }
            catch (Exception ex)
            {
                // Any failure while building the zip is printed instead of being thrown.
                Console.WriteLine("refused: " + ex.Message);
            }
        }

        /// <summary>guest save &lt;url&gt; &lt;field[*]&gt;... (* = mandatory) | guest load &lt;url&gt;</summary>
        static void Guest(string[] a)
        {
            // Set before both save and load, so both go to the given URL.
            GuestAPIClient.DefaultUrl = a[1];
            if (a[0] == "save")
            {
                SPMS2CRS.GuestRegistrationSetup setup = new SPMS2CRS.GuestRegistrationSetup();
                foreach (string field in a.Skip(2))
                    setup.Fields.Add(new SPMS2CRS.GuestRegistrationField { Name = field.TrimEnd('*'), Mandatory = field.EndsWith("*") });
                Console.WriteLine("saved: " + GuestRegistrationSetup.SaveSetupInfo(setup));
            }
            // Read back after any save, so the output shows the stored setup.
            SPMS2CRS.GuestRegistrationSetup info = new GuestRegistrationSetup().RegistrationSetupInfo;
            if (info == null)
                Console.WriteLine("no setup for venue " + GarletorCache.ActiveVenue.VenueID);
            else
                foreach (SPMS2CRS.GuestRegistrationField field in info.Fields)
                    Console.WriteLine($"  {field.Name}{(field.Mandatory ? " (mandatory)" : "")}");
        }

        // ---- stock: product, supplier 7, user 2 and storage area 1 are set up by stock-setup ----

        /// <summary>stock-setup: the product 1 (Soap, counted in units), supplier 7, user 2 and storage area 1 the stock jobs use (the host's part).</summary>
        static void StockSetup()
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // INSERT OR REPLACE lets the job run again: the same keys overwrite their rows
                // instead of clashing. The statements without column lists depend on each table's
                // column order.
                iDB.CreateCommand("INSERT OR REPLACE INTO ProductTypes VALUES (1000, 'Household', 1);" +
                    "INSERT OR REPLACE INTO Products (ProductID, Name, Description, ProductTypeID, SubCategoryID, MeasurementTypeID, MeasurementID, SalesQuantity, CostPrice, IsActive, CanBePurchased, IsSmallProduct, IsRecipe, IsStockItem, IsBulkProduct) VALUES (1, 'Soap', 'Bar', 1000, 8, 0, 0, 0, 2, 1, 1, 0, 0, 1, 0);" +
                    "INSERT OR REPLACE INTO Accounts VALUES (7, 'Fresh Foods', 0, 'VAT7'); INSERT OR REPLACE INTO Users VALUES (2, 'Ann', 'Lee');" +
                    "INSERT OR REPLACE INTO StorageAreas VALUES (1, 'Main Store');");
                iDB.ExecuteNonQuery();
            }
            // Reads the product and the supplier back through the library to show that they load.
            Console.WriteLine("product 1 " + SdhProducts.GetProductName(1) + ", supplier 7 " + new SdlAccount(7).name + ", user 2, storage area 1");
        }

        /// <summary>po &lt;order number&gt; &lt;product id&gt; &lt;units&gt; &lt;price incl&gt;: saves a purchase order of one line.</summary>
        static void PurchaseOrder(string[] a)
        {
            // The same order number goes on the request, the header and the line. Supplier 7 and
            // storage area 1 are the rows stock-setup creates.
            PrintResponse(PurchaseOrderHandler.SavePurchaseOrderData(new PurchaseOrderHandler.PurchaseOrderData
            {
                OrderNumber = a[0],
                Header = new GarletorPurchaseOrderHeader { OrderNumber = a[0], InternalOrderNumber = GoodsReceived.GoodsReceivedHeader.GenerateNewInternalOrderNumber(), SupplierID = 7, StorageAreaID = 1 },
                Details = new List<PurchaseOrderDetailsStruct> { new PurchaseOrderDetailsStruct { OrderNumber = a[0], ProductID = int.Parse(a[1]), UnitsOrdered = number(a[2]), PriceIncl = number(a[3]), DateTimeRecieved = DateTime.Now } }
            }));
        }

        /// <summary>grv &lt;order number&gt; &lt;product id&gt; &lt;units&gt; &lt;unit price&gt; [po]: captures goods received (po: converted from that purchase order).</summary>
        static void Grv(string[] a)
        {
            // One line where units received, total units and goods on hand all equal the given
            // units, at a fixed 15 % tax.
            List<DetailsStruct> lines = new List<DetailsStruct> { new DetailsStruct { OrderNumber = a[0], ProductID = int.Parse(a[1]), UnitsReceived = number(a[2]), UnitPrice = number(a[3]), TaxPercentage = 15, TotalUnits = number(a[2]), TotalGoodsOnHand = number(a[2]) } };
            // The invoice number is the order number with F in front, so order 100 gets invoice
            // F100. ConvertedFromPurchaseOrder is set only when the fifth argument is "po".
            PrintResponse(GoodsReceivedHandler.SaveGoodsReceivedOnHand(new GoodsReceivedHandler.GoodsReceivedOnHandData
            {
                OrderNumber = "",
                Header = new GoodsReceived.GoodsReceivedHeader { OrderNumber = a[0], InvoiceNumber = "F" + a[0], Supplier = new SdlAccount(7), StorageAreaID = 1, UserID = 2, TaxPercentage = 15, DeliveryDate = DateTime.Today },
                Details = lines,
                GoodsOnHand = lines.Select(l => new GoodsOnHand { ProductID = l.ProductID, OrderNumber = a[0], StorageAreaID = 1, UnitsReceived = l.UnitsReceived, UnitPrice = l.UnitPrice, ReceivingUserID = 2 }).ToList(),
                SaveProdCostPrice = true,
                ActiveUserID = 2,
                ConvertedFromPurchaseOrder = a.Length > 4 && a[4] == "po"
            }));
            // Prints stock on hand after the save to show what the voucher changed.
            PrintStockOnHand();
        }

        /// <summary>grvs &lt;from&gt; &lt;to&gt; (yyyy-mm-dd): the goods received vouchers of all suppliers delivered in the period.</summary>
        static void GrvList(DateTime pFrom, DateTime pTo)
        {
            // Prints one line per voucher and adds "(returns)" when its IsReturned flag is set.
            foreach (GoodsReceived.GoodsReceivedListDetails grv in GoodsReceived.GetGoodsReceivedList(0, pFrom, pTo, false))
                Console.WriteLine($"  {grv.OrderNumber}  {grv.DateReceived:yyyy-MM-dd}  {grv.AccountName}  invoice {grv.InvoiceNumber} {grv.InvoiceAmount:0.00}  by {grv.UserName}{(grv.IsReturned ? "  (returns)" : "")}");
        }

        /// <summary>return &lt;order number&gt; &lt;units&gt;: returns units of the voucher's first line to the supplier.</summary>
        static void Return(string pOrderNumber, decimal pUnits)
        {
            List<DetailsStruct> lines = GoodsReceived.GoodsReceivedDetails.GetGoodsReceivedDetails(pOrderNumber);
            // An unknown order number has no lines, so the job stops here.
            if (lines.Count == 0)
            {
                Console.WriteLine("no goods received voucher " + pOrderNumber);
                return;
            }
            // Only the voucher's first line is returned against, at that line's unit price and
            // goods ID, from storage area 1.
            DetailsStruct line = lines[0];
            Console.WriteLine("returned: " + GoodsReceived.GoodsReturnedDetails.Save(new List<GoodsReturnDetailsStruct> { new GoodsReturnDetailsStruct { GoodsID = line.GoodsID, OrderNumber = pOrderNumber, ProductID = line.ProductID, UnitsReturned = pUnits, UnitPrice = line.UnitPrice, StorageAreaID = 1 } }, 2));
            PrintStockOnHand();
        }

        static decimal number(string pText)
        {
            // The invariant culture reads "12.50" the same whatever the machine's decimal
            // separator is.
            return decimal.Parse(pText, CultureInfo.InvariantCulture);
        }

        static void PrintResponse(ResponseStruct pResponse)
        {
            // Result picks the prefix, and the library's message text follows in either case.
            Console.WriteLine((pResponse.Result ? "saved: " : "refused: ") + pResponse.MessageText);
        }

        static void PrintStockOnHand()
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // Every product and storage area row, ordered by product.
                iDB.CreateCommand("SELECT ProductID, StorageAreaID, UnitsOnHand FROM StockOnHand ORDER BY ProductID");
                using (var reader = iDB.ExecuteReader())
                    while (reader.Read())
                        Console.WriteLine($"  stock on hand: product {reader.GetInt32(0)} area {reader.GetInt32(1)}: {reader.GetDecimal(2):0.##}");
            }
        }

        // ---- documents ----

        /// <summary>The venue (symbol R, the PDF layout, foreign currency or not) and the tax, levy, currencies and exchange rates the renderer reads (the host's part).</summary>
        static void DocSetup(int pLayout, bool pForeign)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // Adds venue 1 only when Venue is empty, then updates every venue row. Taxes,
                // levies, currency codes and exchange rates are cleared and rewritten, so repeated
                // runs give the same setup. The codes 840 and 978 are inserted here as USD and
                // EUR.
                iDB.CreateCommand("INSERT INTO Venue (VenueID, Name) SELECT 1, 'Venue' WHERE NOT EXISTS (SELECT 1 FROM Venue);" +
                    "UPDATE Venue SET CurrencyNumber = 710, CurrencySymbol = 'R', ShowSubTotals = 1, ShowSummary = 1, ActivateForeignCurrency = @Foreign, PDFTemplate = @Layout;" +
                    "DELETE FROM Taxes; DELETE FROM Levies; DELETE FROM CurrencyCodes; DELETE FROM ExchangeRates;" +
                    "INSERT INTO Taxes (TaxID, Name, IsDefault) VALUES (1, 'VAT', 1); INSERT INTO Levies (LevyID, Name) VALUES (1, 'Tourism Levy'); INSERT INTO CurrencyCodes VALUES (840, 'USD'), (978, 'EUR');" +
                    "INSERT INTO ExchangeRates VALUES (-1, 978, 25), (5, 840, 5);");
                // Carries the job's foreign flag and layout number into the UPDATE above.
                iDB.AddParameter("@Foreign", DbType.Boolean, pForeign);
                iDB.AddParameter("@Layout", DbType.Int32, pLayout);
                iDB.ExecuteNonQuery();
            }
        }

        /// <summary>doc-transactions &lt;html file&gt; [layout 2|3] [foreign]: the invoice table of reservation 5 (a room with a levy, laundry, a card payment).</summary>
        static void DocTransactions(string pFile, int pLayout, bool pForeign)
        {
            // Runs before the table is built, because the renderer reads the rows that DocSetup
            // writes.
            DocSetup(pLayout, pForeign);
            DateTime day = DateTime.Today;
            // Three lines whose amounts sum to 1150 + 115 - 500 = 765: a room with tax and a levy,
            // laundry with tax, and a card payment entered as a negative amount.
            List<SdhTransaction.sTransDispInfo> trans = new List<SdhTransaction.sTransDispInfo>
            {
                new SdhTransaction.sTransDispInfo { mProductID = 10, mPackageID = -1, mDateEffective = day, mDescription = "Room", mQuantity = 1, mAmount = 1150, mTax = 150, mLevyID = 1, mLevies = 11.5m, mLevyTaxes = 1.5m },
                new SdhTransaction.sTransDispInfo { mExpenseTypeID = 3, mPackageID = -1, mDateEffective = day, mDescription = "Laundry", mQuantity = 1, mAmount = 115, mTax = 15 },
                new SdhTransaction.sTransDispInfo { mPaymentTypeID = 2, mPackageID = -1, mBankDate = day, mDescription = "Card payment", mQuantity = 1, mAmount = -500 }
            };
            // Writes the HTML that BookmarkClass returns for an invoice table of reservation 5.
            writeHtml(pFile, new BookmarkClass().GetTransactionsTable(HTMLDocType.Invoice, trans, new SdhReservation { ReservationID = 5 }));
        }

        /// <summary>statement &lt;html file&gt; current|custom [from to]: the statement table of a debtor (default period: the last 30 days).</summary>
        static void Statement(string[] a)
        {
            // Statements always use layout 2 without foreign currency.
            DocSetup(2, false);
            DateTime today = DateTime.Today;
            // Invoice 101 (1000, 400 open) and invoice 102 (200, settled) match their allocations:
            // 1000 - 600 = 400 and 200 - 200 = 0. Payment 203 of 150 is allocated to no invoice.
            SdhDebtor debtor = new SdhDebtor
            {
                AccountID = 1,
                DebtorInvoices = new List<DebtorInvoice>
                {
                    new DebtorInvoice { mInvoiceID = 101, mDate = today.AddDays(-10), mDescription = "Stay", mTotal = 1000, balance = 400 },
                    new DebtorInvoice { mInvoiceID = 102, mDate = today.AddDays(-5), mDescription = "Dinner", mTotal = 200, balance = 0 }
                },
                PaymentAllocations = new List<DebtorTrans>
                {
                    new DebtorTrans { mTransactionID = 201, mInvoiceID = 101, mDate = today.AddDays(-8), mDescription = "Card", mAmount = -600 },
                    new DebtorTrans { mTransactionID = 202, mInvoiceID = 102, mDate = today.AddDays(-4), mDescription = "Cash", mAmount = -200 }
                },
                DebtorPayments = new List<DebtorTrans>
                {
                    new DebtorTrans { mTransactionID = 201, mDate = today.AddDays(-8), mDescription = "Card", mAmount = -600 },
                    new DebtorTrans { mTransactionID = 202, mDate = today.AddDays(-4), mDescription = "Cash", mAmount = -200 },
                    new DebtorTrans { mTransactionID = 203, mDate = today.AddDays(-3), mDescription = "EFT", mAmount = -150 }
                },
                DebtorExpenses = new List<DebtorTrans> { new DebtorTrans { mTransactionID = 301, mDate = today.AddDays(-2), mDescription = "Laundry", mAmount = 50 } },
                DebtorCommisionsPaid = new List<DebtorCommTrans> { new DebtorCommTrans { mIsPaid = true, mDatePaid = today.AddDays(-1), mDate = today.AddDays(-9), mDescription = "Agent commission", mAmount = -80 } }
            };
            // A custom period needs both dates. With fewer than four arguments, the last 30 days
            // up to today are used, whatever type was asked for.
            DateTime from = a.Length > 3 ? DateTime.Parse(a[2], CultureInfo.InvariantCulture) : today.AddDays(-30);
            DateTime to = a.Length > 3 ? DateTime.Parse(a[3], CultureInfo.InvariantCulture) : today;
            // Any second argument other than "custom" gives the current statement.
            SdhHTMLDoc.StatementType type = a[1] == "custom" ? SdhHTMLDoc.StatementType.Custom : SdhHTMLDoc.StatementType.Current;
            writeHtml(a[0], new BookmarkClass().GetStatementTable(HTMLDocType.CustomerStatement, debtor, type, from, to));
        }

        static void writeHtml(string pFile, string pHtml)
        {
            File.WriteAllText(pFile, pHtml);
            // Rows are counted as occurrences of "<tr": splitting a text with 3 of them gives 4
            // parts, which reports 3.
            Console.WriteLine($"{pFile}: {pHtml.Length} characters, {pHtml.Split(new[] { "<tr" }, StringSplitOptions.None).Length - 1} rows");
        }

        /// <summary>
        /// efris &lt;host:port&gt; setup &lt;venue TIN&gt; &lt;device no&gt; &lt;currency value&gt; &lt;start date&gt; | sign | goods [code] | categories [code] |
        /// post | map | stock &lt;GRV order number&gt; | taxpayer &lt;TIN&gt; | units | currencies | key: the venue's EFRIS device at host:port.
        /// </summary>
        static void Efris(string[] a)
        {
            // Splits "host:port" into the host name, host[0], and the port, host[1].
            string[] host = a[0].Split(':');
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // setup first stores the venue TIN and replaces the interface row with the device
                // number, currency and start date.
                if (a[1] == "setup")
                {
                    iDB.CreateCommand("UPDATE Venue SET VATRegNo=@TIN; DELETE FROM Interfaces; INSERT INTO Interfaces (ESDPosSerialNumber, ESDCurrency, ESDStartDate) VALUES (@Device, @Currency, @Start)");
                    iDB.AddParameter("@TIN", DbType.String, a[2]);
                    iDB.AddParameter("@Device", DbType.String, a[3]);
                    iDB.AddParameter("@Currency", DbType.String, a[4]);
                    iDB.AddParameter("@Start", DbType.DateTime, DateTime.Parse(a[5], CultureInfo.InvariantCulture));
                    iDB.ExecuteNonQuery();
                }
                // Runs for every efris job, after setup, so the stored host and port always match
                // the first argument.
                iDB.CreateCommand("UPDATE Interfaces SET ESDHostName=@Host, ESDPort=@Port");
                iDB.AddParameter("@Host", DbType.String, host[0]);
                iDB.AddParameter("@Port", DbType.Int32, int.Parse(host[1]));
                iDB.ExecuteNonQuery();
            }
            // Venue and interface settings are read through GarletorCache only after the writes
            // above.
            GarletorVenueInfo venue = GarletorCache.ActiveVenue;
            GarletorInterfaces settings = GarletorCache.Interfaces;
            // For most jobs the third argument is a code, left empty when absent. setup returns
            // before code is used.
            string code = a.Length > 2 ? a[2] : "", message = "";
            bool result = true;
            switch (a[1])
            {
                case "setup":
                    Console.WriteLine($"venue TIN {venue.VATRegNo}, device {settings.ESDPosSerialNumber} at {settings.ESDHostName}:{settings.ESDPort}, currency {settings.ESDCurrency}, since {settings.ESDStartDate:yyyy-MM-dd}");
                    return;
                case "sign":
                    // Signs at most one invoice per run: the first one returned as unsigned since
                    // the ESD start date.
                    List<SdhInvoice> unsigned = SdhInvoice.getUnsignedESDInvoices(settings.ESDStartDate);
                    if (unsigned.Count > 0)
                        EfrisESDInterface.SignInvoice(unsigned[0], -1, null, venue, venue.InterfaceUserID, "");
                    using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // Then lists every invoice. Signed ones show their ESD number and
                        // reference run together, followed by the anti-fake code and the QR code.
                        iDB.CreateCommand("SELECT InvoiceID, IsCreditNote, ESDPrinted, ESDInvoiceNumber, ESDAntifakeCode, ESDReferenceNo, ESDQRCode FROM Invoices ORDER BY InvoiceID");
                        using (var reader = iDB.ExecuteReader())
                            while (reader.Read())
                                Console.WriteLine($"{(iDB.SQLGetBoolean(reader, 1) ? "credit note" : "invoice")} {iDB.SQLGetId(reader, 0)}: " +
                                    (iDB.SQLGetBoolean(reader, 2) ? $"signed {iDB.SQLGetString(reader, 3)}{iDB.SQLGetString(reader, 5)} {iDB.SQLGetString(reader, 4)} {iDB.SQLGetString(reader, 6)}" : "unsigned"));
                    }
                    return;
                case "goods":
                    foreach (JObject goods in EfrisESDInterface.GetGoods(venue, settings, code))
                        Console.WriteLine($"{goods["goodsCode"]}  {goods["goodsName"]}  {goods["measureUnit"]}  {goods["commodityCategoryCode"]}  price {goods["unitPrice"]}  stock {goods["stock"]}");
                    return;
                case "categories":
                    foreach (JObject category in EfrisESDInterface.GetCommodityCategories(venue, settings, code))
                        Console.WriteLine($"{category["commodityCategoryCode"]}  {category["commodityCategoryName"]}");
                    return;
                case "post":
                    // The goods already known to the device are fetched once and passed to both
                    // posts.
                    JArray known = EfrisESDInterface.GetGoods(venue, settings);
                    // && skips the expense-type post when the product post fails, and message then
                    // holds the text of the last post that ran.
                    result = EfrisESDInterface.PostGoods(GarletorCache.Products, known, out message) && EfrisESDInterface.PostGoods(GarletorCache.ExpenseTypes, known, out message);
                    break;
                case "map":
                    result = EfrisESDInterface.DoMapping(settings, out message);
                    break;
                case "stock":
                    result = EfrisESDInterface.UpdateStock(code, out message);
                    break;
                case "taxpayer":
                    GarletorContact contact = EfrisESDInterface.ValidateTaxPayer(code);
                    // A null registered name is reported as an unknown TIN.
                    Console.WriteLine(contact.BuyerRegName == null ? "unknown TIN " + code : $"{contact.BuyerRegName}, {contact.BuyerAddress} ({contact.BuyerType})");
                    return;
                case "units":
                case "currencies":
                    // units and currencies share one loop, and each entry prints its Value before
                    // its Key.
                    foreach (KeyValuePair<string, string> entry in a[1] == "units" ? EfrisESDInterface.GetMeasurementUnits(venue) : EfrisESDInterface.GetCurrencies(venue))
                        Console.WriteLine($"{entry.Value}  {entry.Key}");
                    return;
                case "key":
                    Console.WriteLine("key requested: '" + EfrisESDInterface.GetPrivateKey(venue) + "'");
                    return;
                default:
                    Console.WriteLine("unknown efris job " + a[1]);
                    return;
            }
            // Reached only by post, map and stock, because every other job returns inside the
            // switch. An empty message prints just done or failed.
            Console.WriteLine((result ? "done" : "failed") + (message == "" ? "" : ": " + message));
        }
    }
}

/*
 * Runs EfrisESDInterface against TcsServer, which the constructor starts with a JSON registry of
 * taxpayers, commodity categories, units and a currency, next to a new database whose Interfaces
 * row holds the server's port. The tests cover invoice signing, goods upload and paged reads,
 * mapping products to device codes, stock posts from goods received, taxpayer lookup, dictionary
 * data, and what each call returns with the server stopped. Sql and Rows come from StockTests;
 * Rows joins columns with commas and rows with semicolons, as the expected strings show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using EfrisTcs;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Stock.StockTests;

namespace Tests.Efris
{
    /// <summary>EfrisESDInterface against the EFRIS stand-in (stubs/EfrisTcs) on a free port of 127.0.0.1.</summary>
    [Collection("Database")]
    public class EfrisTests : IDisposable
    {
        /// <summary>
        /// A new database path for each test instance; xUnit creates the class anew for each test,
        /// so every test starts from an empty file.
        /// </summary>
        readonly string mFile = Path.Combine(Path.GetTempPath(), "efris-" + Guid.NewGuid() + ".db");
        /// <summary>
        /// GetTempFileName makes an empty file, which the constructor overwrites with the registry.
        /// </summary>
        readonly string mSeed = Path.GetTempFileName();
        /// <summary>
        /// Start date for finding unsigned invoices; invoice 5 is dated before it.
        /// </summary>
        static readonly DateTime cStart = new DateTime(2024, 1, 1);

        public EfrisTests()
        {
            // the registry: 150 commodity categories (two pages of 99), units, a currency, two taxpayers
            File.WriteAllText(mSeed, new JObject {
                { "taxpayers", JArray.Parse("[{tin:'1000000001',legalName:'Belra Hotel Ltd',address:'Kampala Road',taxpayerType:'201'},{tin:'1000000003',legalName:'Sarah Namutebi',address:'Ntinda',taxpayerType:'202'}]") },
                { "commodityCategories", new JArray(Enumerable.Range(0, 150).Select(i => new JObject { { "commodityCategoryCode", (50000000 + i).ToString() }, { "commodityCategoryName", "Category " + i } })) },
                { "measurementUnits", JArray.Parse("[{name:'Piece',value:'PP'},{name:'Unit',value:'UN'}]") },
                { "currencies", JArray.Parse("[{name:'UGX',value:'101'}]") } }.ToString());
            // Port 0 lets the server pick one, and the port it returns goes into the Interfaces
            // row so the interface calls reach it.
            int port = TcsServer.Start(0, mSeed);
            DatabaseHandler.DefaultConnection = "Data Source=" + mFile;
            // The venue's VAT number matches the first seeded taxpayer, and supplier 7's TIN
            // matches the second; cake has a category but no goods code, unit or name, and expense
            // type 10 is the service fee that the device later lists as FEE.
            Sql("INSERT INTO Venue (VenueID, Name, InterfaceUserID, VATRegNo, EmailManager, CurrencyNumber) VALUES (1, 'Belra Hotel', 2, '1000000001', 'm@belra.example', 800);" +
                $"INSERT INTO Interfaces VALUES ('2024-01-01 00:00:00', '101', 'DEV-1', '127.0.0.1', {port});" +
                "INSERT INTO Users VALUES (2, 'Ann', 'Lee'); INSERT INTO CurrencyCodes VALUES (800, 'UGX'); INSERT INTO Taxes VALUES (1, 'VAT', 1, 18, '01');" +
                "INSERT INTO Accounts VALUES (7, 'Lake Suppliers', 0, '1000000003');" +
                "INSERT INTO Products (ProductID, Name, MeasurementTypeID, Price, NeverSold, ESDGoodsCode, ESDMeasureUnit, ESDCategoryCode, ESDName) VALUES " +
                "(1, 'Soda', 0, 2000, 0, 'SODA', 'PP', '50000001', 'Soda 300ml'), (2, 'Beer', 0, 5000, 0, 'BEER', 'PP', '50000002', 'Beer'), (3, 'Cake', 0, 9000, 0, '', '', '50000003', '');" +
                "INSERT INTO ExpenseTypes VALUES (10, 'Service fee', 1, 'FEE', 'UN', '50000100', 'Service fee');");
            // Cleared so the cached venue, interfaces, products, expense types and levies load
            // from this database.
            GarletorCache.ActiveVenue = null;
            GarletorCache.Interfaces = null;
            GarletorCache.Products = null;
            GarletorCache.ExpenseTypes = null;
            GarletorCache.Levies = null;
        }

        public void Dispose()
        {
            TcsServer.Stop();
            File.Delete(mSeed);
            // The two suffixes are SQLite's write-ahead log files; File.Delete doesn't throw when
            // a file is missing.
            foreach (string suffix in new[] { "", "-wal", "-shm" })
                File.Delete(mFile + suffix);
        }

        static bool UploadProducts()
        {
            // Posts every cached product; the message is dropped and only success is returned.
            return EfrisESDInterface.PostGoods(GarletorCache.Products, new JArray(), out string message);
        }

        static JArray Goods(string pCode = "")
        {
            // An empty code asks for all goods, while a code returns just that good.
            return EfrisESDInterface.GetGoods(GarletorCache.ActiveVenue, GarletorCache.Interfaces, pCode);
        }

        /// <summary>Invoices (id, date, credit note of) with transactions (invoice, product, quantity, amount); a payment has product 0.</summary>
        static void Invoices(string pInvoices, string pTransactions)
        {
            // The VALUES rows are read as column1, column2 and so on. An invoice's third value is
            // both the credited invoice and, when above 0, the credit-note flag. A transaction
            // with product 0 gets PaymentTypeID 1, since column2 = 0 is true, and every
            // transaction carries tax 1 at 18 %.
            Sql("INSERT INTO Invoices (InvoiceID, UserID, IssueDate, IsCreditNote, OriginalInvoiceID, BuyerTPIN, BuyerType) SELECT column1, 2, column2, column3 > 0, column3, '1000000003', 1 FROM (VALUES " + pInvoices + ");" +
                "INSERT INTO Transactions (InvoiceID, ProductID, PaymentTypeID, Quantity, Amount, Tax1ID, Tax1Perc) SELECT column1, column2, column2 = 0, column3, column4, 1, 18 FROM (VALUES " + pTransactions + ");");
        }

        [Fact]
        public void SignInvoiceSignsItThenTheOtherUnsignedInvoicesAndCreditNotes()
        {
            Assert.True(UploadProducts());
            // 1, 2 and 7 unsigned since the start (7 sells cake, unknown to the device), 3 without transactions, 5 before the start;
            // 4 credits invoice 1, 6 credits invoice 5 that has no ESD number
            Invoices("(1, '2024-03-01', 0), (2, '2024-03-02', 0), (3, '2024-03-02', 0), (4, '2024-03-05', 1), (5, '2023-12-01', 0), (6, '2024-03-05', 5), (7, '2024-03-06', 0)",
                     "(1, 1, 2, 4000), (1, 0, 1, -4000), (2, 2, 1, 5000), (4, 1, 1, -2000), (5, 1, 1, 2000), (6, 1, 1, -2000), (7, 3, 1, 9000)");

            // An invoice with no transactions marks nothing as printed.
            EfrisESDInterface.SignInvoice(new SdhInvoice { InvoiceID = 3, Transactions = new List<SdhTransaction>() }, -1, null, GarletorCache.ActiveVenue, 2, "");
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM Invoices WHERE ESDPrinted=1"));

            // The first unsigned invoice since the start is invoice 1, which holds a sale of two
            // sodas for 4,000 and the -4,000 payment.
            SdhInvoice first = SdhInvoice.getUnsignedESDInvoices(cStart)[0];
            Assert.Equal(2, first.Transactions.Count);
            EfrisESDInterface.SignInvoice(first, -1, null, GarletorCache.ActiveVenue, 2, "");

            // Signing invoice 1 also signs 2 and credit note 4, which gets a reference number; 3
            // is only marked printed, while 5 (before the start), 6 (crediting 5, which has no ESD
            // number) and 7 (cake, unknown to the device) stay unsigned.
            Assert.Equal("1,1,320000000001,;2,1,320000000002,;3,1,,;4,1,,24000000001;5,,,;6,,,;7,,,",
                Rows("SELECT InvoiceID, ESDPrinted=1, ESDInvoiceNumber, ESDReferenceNo FROM Invoices ORDER BY InvoiceID"));
            string[] signed = Rows("SELECT ESDAntifakeCode, ESDQRCode FROM Invoices WHERE InvoiceID=1").Split(',');
            Assert.Matches("^[0-9]{20}$", signed[0]);
            // The QR text joins EFRIS, the invoice number, the antifake code, the seller's and
            // buyer's TINs and the 4,000 amount, separated by ~.
            Assert.StartsWith("EFRIS~320000000001~" + signed[0] + "~1000000001~1000000003~4000", signed[1]);
        }

        [Fact]
        public void GoodsAndCategoriesAreReadAcrossPagesOrByCode()
        {
            List<SdhProduct> many = Enumerable.Range(1, 120).Select(i => new SdhProduct { ProductID = 100 + i, Name = "G" + i, ESDGoodsCode = "G" + i, ESDName = "G" + i, ESDMeasureUnit = "PP", ESDCategoryCode = "50000001", Price = i }).ToList();
            Assert.True(EfrisESDInterface.PostGoods(many, new JArray(), out string message));

            // The whole list of 120 must come back in posting order, so the goods read has to
            // gather every page; good i shows price i as i.00.
            Assert.Equal(many.Select(p => p.ESDGoodsCode), Goods().Select(g => (string)g["goodsCode"]));
            Assert.Equal("G7,7.00", string.Join(",", Goods("G7").Select(g => g["goodsName"] + "," + g["unitPrice"])));
            Assert.Equal(150, EfrisESDInterface.GetCommodityCategories(GarletorCache.ActiveVenue, GarletorCache.Interfaces).Count);
            // Looking up one category code returns just that entry, the last of the 150.
            Assert.Equal("Category 149", (string)Assert.Single(EfrisESDInterface.GetCommodityCategories(GarletorCache.ActiveVenue, GarletorCache.Interfaces, "50000149"))["commodityCategoryName"]);
        }

        [Fact]
        public void PostGoodsAddsAndModifiesAndDoMappingFillsFromTheDeviceAndReportsTheUnmapped()
        {
            // the device knows beer by another name and price; cake has a category but no unit
            SdhProduct beer = new SdhProduct { ProductID = 2, ESDGoodsCode = "BEER", ESDName = "Lager", ESDMeasureUnit = "PP", ESDCategoryCode = "50000002", Price = 4000 };
            // Beer goes to the device as Lager at 4000, while the database holds it as Beer at
            // 5000.
            Assert.True(EfrisESDInterface.PostGoods(new List<SdhProduct> { beer }, new JArray(), out string message));
            // Clears beer's name and unit and soda's goods code, so DoMapping has to fill them.
            Sql("UPDATE Products SET ESDName='', ESDMeasureUnit='' WHERE ProductID=2; UPDATE Products SET ESDGoodsCode='' WHERE ProductID=1");
            GarletorCache.Products = null;

            // Returns false because cake has no goods code, and cake's name is the one reported.
            Assert.False(EfrisESDInterface.DoMapping(GarletorCache.Interfaces, out message));
            Assert.Equal("The following Products/ExpenseTypes do not have an ESD Code set up:\nCake", message);
            // soda got its id as code; beer its name and unit from the device
            Assert.Equal("1,1,Soda 300ml,PP;2,BEER,Lager,PP;3,,,", Rows("SELECT ProductID, ESDGoodsCode, ESDName, ESDMeasureUnit FROM Products ORDER BY ProductID"));
            // After mapping, the device lists soda under code 1, beer at the database price of
            // 5,000, and the service fee.
            Assert.Equal("BEER,Lager,5000.00;1,Soda 300ml,2000.00;FEE,Service fee,1",
                string.Join(";", Goods().Select(g => g["goodsCode"] + "," + g["goodsName"] + "," + g["unitPrice"])));
        }

        [Fact]
        public void UpdateStockSendsTheGrvsEsdItemsOnce()
        {
            // Soda has to be on the device before its stock can be raised.
            Assert.True(UploadProducts());
            // GRV1 receives 24 sodas and 5 cakes, while GRV2 receives only cakes, which have no
            // goods code.
            Sql("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID, DateTimeReceived) VALUES ('GRV1', 7, '2024-03-10'), ('GRV2', 7, '2024-03-11');" +
                "INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, TotUnitsReceived, UnitPrice) VALUES ('GRV1', 1, 24, 1500), ('GRV1', 3, 5, 100), ('GRV2', 3, 5, 100)");

            Assert.True(EfrisESDInterface.UpdateStock("GRV1", out string message));
            // Posting GRV1 again still succeeds but sends nothing more, since the stock stays at
            // 24 rather than 48.
            Assert.True(EfrisESDInterface.UpdateStock("GRV1", out message));
            // GRV2 has no item that the device knows, so it fails and gets no posted date.
            Assert.False(EfrisESDInterface.UpdateStock("GRV2", out message));
            Assert.Equal("24.00", (string)Goods("SODA")[0]["stock"]);
            Assert.Equal("GRV1,1;GRV2,0", Rows("SELECT OrderNumber, ESDDatePosted IS NOT NULL FROM SdlGoodsReceivedHeader ORDER BY OrderNumber"));
        }

        [Theory]
        [InlineData("1000000001", "Belra Hotel Ltd", "Kampala Road", SdhContact.BuyerType.Corporate)]
        [InlineData("1000000003", "Sarah Namutebi", "Ntinda", SdhContact.BuyerType.Individual)]
        [InlineData("1999999999", null, null, SdhContact.BuyerType.Corporate)]
        public void ValidateTaxPayerFillsTheContactOfAKnownTin(string pTIN, string pName, string pAddress, SdhContact.BuyerType pType)
        {
            // Taxpayer type 201 maps to Corporate and 202 to Individual; an unknown TIN leaves the
            // name and address null.
            GarletorContact contact = EfrisESDInterface.ValidateTaxPayer(pTIN);
            Assert.Equal(pName + "|" + pAddress + "|" + pType, contact.BuyerRegName + "|" + contact.BuyerAddress + "|" + contact.BuyerType);
        }

        [Fact]
        public void DictionaryListsUnitsAndCurrenciesAndTheKeyIsAsked()
        {
            Assert.Equal("Piece=PP,Unit=UN", string.Join(",", EfrisESDInterface.GetMeasurementUnits(GarletorCache.ActiveVenue).Select(u => u.Key + "=" + u.Value)));
            Assert.Equal("UGX=101", string.Join(",", EfrisESDInterface.GetCurrencies(GarletorCache.ActiveVenue).Select(u => u.Key + "=" + u.Value)));
            // GetPrivateKey returns the raw JSON answer; its data.content is Base64 text that,
            // once decoded, holds a field named passowrdDes.
            JObject answer = JObject.Parse(EfrisESDInterface.GetPrivateKey(GarletorCache.ActiveVenue));
            Assert.Contains("passowrdDes", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["data"]["content"])));
        }

        [Fact]
        public void WithTheDeviceStoppedEveryCallReturnsEmptyOrFalse()
        {
            // Gives the calls made with the server stopped an invoice and a goods-received note to
            // work on.
            Invoices("(1, '2024-03-01', 0)", "(1, 1, 1, 2000)");
            Sql("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID) VALUES ('GRV1', 7); INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, TotUnitsReceived, UnitPrice) VALUES ('GRV1', 1, 2, 10)");
            // Every call below meets a closed port.
            TcsServer.Stop();

            EfrisESDInterface.SignInvoice(SdhInvoice.getUnsignedESDInvoices(cStart)[0], -1, null, GarletorCache.ActiveVenue, 2, "");
            Assert.Single(SdhInvoice.getUnsignedESDInvoices(cStart));
            Assert.Empty(Goods());
            Assert.Empty(EfrisESDInterface.GetCommodityCategories(GarletorCache.ActiveVenue, GarletorCache.Interfaces));
            Assert.False(UploadProducts());
            Assert.False(EfrisESDInterface.DoMapping(GarletorCache.Interfaces, out string message));
            Assert.False(EfrisESDInterface.UpdateStock("GRV1", out message));
            // No posting date is written when the stock post fails.
            Assert.Equal("", Rows("SELECT ESDDatePosted FROM SdlGoodsReceivedHeader"));
            Assert.Null(EfrisESDInterface.ValidateTaxPayer("1000000001").BuyerRegName);
            Assert.Empty(EfrisESDInterface.GetMeasurementUnits(GarletorCache.ActiveVenue));
            Assert.Empty(EfrisESDInterface.GetCurrencies(GarletorCache.ActiveVenue));
            Assert.Equal("", EfrisESDInterface.GetPrivateKey(GarletorCache.ActiveVenue));
        }
    }
}

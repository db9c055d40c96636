/*
 * Tests purchase orders and goods received vouchers against a fresh SQLite database per test.
 * Orders are saved and saved again through PurchaseOrderHandler. Vouchers are captured through
 * GoodsReceivedHandler or written piece by piece through GoodsReceived's header, detail and return
 * classes, and results are read back with raw SQL through Rows. Capture is the path that also puts
 * stock on hand, converting units by each product's measurement, and removes a converted purchase
 * order; deleting or returning goods takes stock back off, and a failing capture leaves no rows.
 * The constructor's seed rows are what every expected value is built from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

namespace Tests.Stock
{
    /// <summary>
    /// Shares the Database collection, so these tests never run at the same time as others that
    /// change DatabaseHandler.DefaultConnection.
    /// </summary>
    [Collection("Database")]
    public class StockTests : IDisposable
    {
        /// <summary>
        /// A new file name per instance; xUnit makes one instance per test, so no two tests share
        /// rows.
        /// </summary>
        readonly string mFile = Path.Combine(Path.GetTempPath(), "stock-" + Guid.NewGuid() + ".db");

        public StockTests()
        {
            DatabaseHandler.DefaultConnection = "Data Source=" + mFile;
            // The caches are static fields shared across tests; they are cleared before seeding so
            // each test starts with none filled.
            GarletorCache.Products = null;
            GarletorCache.ProductTypes = null;
            GarletorCache.ProductVolumes = null;
            GarletorCache.ProductWeights = null;
            // Beer (1) sells in quantities of 340 with measurement type 1, Flour (2) is a bulk
            // product of measurement type 2, Napkins (3) and Room (4) are not stock items, Soap
            // (5) is a plain stock item and Old (6) is inactive; Rooms is the only product type
            // whose last column is 0.
            Sql("INSERT INTO Products (ProductID, Name, Description, ProductTypeID, SubCategoryID, MeasurementTypeID, MeasurementID, SalesQuantity, CostPrice, " +
                "IsActive, CanBePurchased, IsSmallProduct, IsRecipe, IsStockItem, IsBulkProduct) VALUES (1,'Beer','Lager 340ml',1000,5,1,1,340,10,1,1,0,0,1,0), (2,'Flour','Cake flour',1001,6,2,0,0,2,1,1,0,0,1,1), " +
                "(3,'Napkins','Paper',1000,7,0,0,0,1,1,1,0,0,0,0), (4,'Room','Double',1002,0,0,0,0,0,1,1,0,0,0,0), " +
                "(5,'Soap','Bar',1000,8,0,0,0,2,1,1,0,0,1,0), (6,'Old','Gone',1000,0,0,0,0,0,0,1,0,0,1,0);" +
                "INSERT INTO ProductTypes VALUES (1000,'Drinks',1), (1001,'Dry goods',1), (1002,'Rooms',0);" +
                "INSERT INTO ProductVolumes VALUES (1,'340 ml'); INSERT INTO Accounts VALUES (7,'Fresh Foods',3,'VAT7'), (8,'Bakers',0,'');" +
                "INSERT INTO Contacts VALUES (3,'011','082'); INSERT INTO Users VALUES (2,'Ann','Lee'); INSERT INTO StorageAreas VALUES (1,'Main Store');");
        }

        /// <summary>
        /// Removes the database file along with the -wal and -shm files SQLite may leave beside it;
        /// File.Delete does nothing for a file that is not there.
        /// </summary>
        public void Dispose()
        {
            foreach (string suffix in new[] { "", "-wal", "-shm" })
                File.Delete(mFile + suffix);
        }

        /// <summary>
        /// Runs a statement, or several separated by semicolons as the seed does, on a new
        /// connection to the current default database.
        /// </summary>
        internal static void Sql(string pSql)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand(pSql);
                iDB.ExecuteNonQuery();
            }
        }

        /// <summary>The rows of a query: columns joined by ',', rows by ';'.</summary>
        internal static string Rows(string pSql)
        {
            // Each row's fields are read as strings in column order; a null field comes out empty,
            // as the G1 row in the culture test shows.
            List<string> rows = new List<string>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand(pSql);
                using (var reader = iDB.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => iDB.SQLGetString(reader, i))));
            }
            return string.Join(";", rows);
        }

        /// <summary>
        /// Every line carries PriceIncl 11.5 and order PO-1; GoodsID 0 makes a new line, while an
        /// existing GoodsID updates that line.
        /// </summary>
        static PurchaseOrderDetailsStruct PoLine(int pGoodsID, int pProductID, decimal pUnits) =>
            new PurchaseOrderDetailsStruct { GoodsID = pGoodsID, OrderNumber = "PO-1", ProductID = pProductID, UnitsOrdered = pUnits, PriceIncl = 11.5m, DateTimeRecieved = DateTime.Now, Remarks = "r" };

        /// <summary>
        /// Supplier 7, storage area 1 and an order total of 115; the caller's lines become Details.
        /// </summary>
        static PurchaseOrderHandler.PurchaseOrderData Order(params PurchaseOrderDetailsStruct[] pLines) =>
            new PurchaseOrderHandler.PurchaseOrderData
            {
                OrderNumber = "PO-1",
                Header = new GarletorPurchaseOrderHeader { OrderNumber = "PO-1", InternalOrderNumber = "PO1", SupplierID = 7, TotalAmount = 100, TotalOrderAmount = 115, StorageAreaID = 1 },
                Details = pLines.ToList()
            };

        /// <summary>
        /// Supplier 7, user 2, 15 percent tax, a delivery cost of 0.5 and an invoice number of "I"
        /// plus the order number, which the voucher test reads back as "IINV-1".
        /// </summary>
        static GoodsReceived.GoodsReceivedHeader Header(string pOrderNumber) =>
            new GoodsReceived.GoodsReceivedHeader { OrderNumber = pOrderNumber, InvoiceNumber = "I" + pOrderNumber, Supplier = new SdlAccount(7), SupplierContactID = 3, StorageAreaID = 1, UserID = 2, TaxPercentage = 15, DeliveryCost = 0.5m, DeliveryDate = new DateTime(2024, 3, 10) };

        /// <summary>
        /// A negative pOnHand means all received units are still on hand; only Beer gets
        /// measurement 1.
        /// </summary>
        static DetailsStruct Line(string pOrderNumber, int pProductID, decimal pUnits, decimal pPrice, decimal pOnHand = -1) =>
            new DetailsStruct { OrderNumber = pOrderNumber, ProductID = pProductID, UnitsReceived = pUnits, UnitPrice = pPrice, TaxPercentage = 15, TotalUnits = pUnits, TotalGoodsOnHand = pOnHand < 0 ? pUnits : pOnHand, MeasurementID = pProductID == 1 ? 1 : 0 };

        /// <summary>Captures a GRV through the handler; each line goes on hand.</summary>
        static ResponseStruct Capture(string pOrderNumber, bool pFromOrder, params DetailsStruct[] pLines) =>
            GoodsReceivedHandler.SaveGoodsReceivedOnHand(new GoodsReceivedHandler.GoodsReceivedOnHandData
            {
                OrderNumber = "",
                Header = Header(pOrderNumber),
                Details = pLines.ToList(),
                GoodsOnHand = pLines.Select(l => new GoodsOnHand { ProductID = l.ProductID, OrderNumber = pOrderNumber, StorageAreaID = 1, UnitsReceived = l.UnitsReceived, UnitPrice = l.UnitPrice, ReceivingUserID = 2 }).ToList(),
                SaveProdCostPrice = true,
                ActiveUserID = 2,
                ConvertedFromPurchaseOrder = pFromOrder
            });

        [Fact]
        public void OrderIsSavedThenItsLinesUpdatedAddedAndDropped()
        {
            // The first save creates header 1 with both lines.
            Assert.True(PurchaseOrderHandler.SavePurchaseOrderData(Order(PoLine(0, 1, 5), PoLine(0, 2, 3))).Result);
            Assert.Equal("PO-1,PO1,7,1,115", Rows("SELECT OrderNumber, InternalOrderNumber, SupplierID, PurchaseOrderHeaderID, TotalOrderAmount FROM GarletorPurchaseOrderHeader"));
            Assert.Equal("1,5;2,3", Rows("SELECT ProductID, UnitsOrdered FROM GarletorPurchaseOrderDetail ORDER BY ProductID"));

            int beerID = int.Parse(Rows("SELECT GoodsID FROM GarletorPurchaseOrderDetail WHERE ProductID=1"));
            // The second save keeps Beer's GoodsID at 8 units, adds Napkins as a new line and
            // leaves Flour out.
            PurchaseOrderHandler.PurchaseOrderData again = Order(PoLine(beerID, 1, 8), PoLine(0, 3, 2));
            again.Header.TotalOrderAmount = 200;
            Assert.True(PurchaseOrderHandler.SavePurchaseOrderData(again).Result);
            Assert.Equal("200", Rows("SELECT TotalOrderAmount FROM GarletorPurchaseOrderHeader"));
            // Flour's line is dropped because the second save no longer lists it, and the new
            // Napkins line gets GoodsID 3, after the first two.
            Assert.Equal(beerID + ",1,8;3,3,2", Rows("SELECT GoodsID, ProductID, UnitsOrdered FROM GarletorPurchaseOrderDetail ORDER BY ProductID"));
        }

        [Theory]
        [InlineData(0, "No order number specified")]
        [InlineData(1, "No purchase order header to save")]
        [InlineData(2, "No purchase order details to save")]
        public void InvalidOrderIsRefused(int pFault, string pMessage)
        {
            // Each case breaks one part of an otherwise valid order; case 0 clears both order
            // numbers.
            PurchaseOrderHandler.PurchaseOrderData order = Order(PoLine(0, 1, 5));
            if (pFault == 0) order.OrderNumber = order.Header.OrderNumber = null;
            if (pFault == 1) order.Header = null;
            if (pFault == 2) order.Details = null;
            ResponseStruct response = PurchaseOrderHandler.SavePurchaseOrderData(order);
            Assert.False(response.Result);
            Assert.Equal(pMessage, response.MessageText);
            // A refused order writes neither header nor detail rows.
            Assert.Equal("0,0", Rows("SELECT (SELECT COUNT(*) FROM GarletorPurchaseOrderHeader), (SELECT COUNT(*) FROM GarletorPurchaseOrderDetail)"));
        }

        [Fact]
        public void GrvFromOrderGoesOnHandUpdatesTotalsRemovesOrderAndLogs()
        {
            PurchaseOrderHandler.SavePurchaseOrderData(Order(PoLine(0, 1, 2)));
            // Converts PO-1 into a voucher of three lines: 2 Beer at 12, 3 Flour at 4 and 1
            // Napkins at 1.
            ResponseStruct response = Capture("PO-1", true, Line("PO-1", 1, 2, 12), Line("PO-1", 2, 3, 4), Line("PO-1", 3, 1, 1));
            Assert.True(response.Result);
            Assert.Equal("Purchase order converted to goods received successfully", response.MessageText);

            // beer: 2 units of 340 ml; flour in bulk: 3 kg in grams; napkins are no stock item
            Assert.Equal("1,680;2,3000", Rows("SELECT ProductID, BalanceAvail FROM SdlGoodsOnHand ORDER BY ProductID"));
            // StockOnHand gets the same converted units in storage area 1: Beer 2 × 340 = 680 and
            // Flour 3 × 1000 = 3000, with no Napkins row.
            Assert.Equal("1,1,680;2,1,3000", Rows("SELECT ProductID, StorageAreaID, UnitsOnHand FROM StockOnHand ORDER BY ProductID"));
            // With SaveProdCostPrice set, Beer's cost price becomes the received unit price of 12.
            Assert.Equal(12m, SdhProducts.GetProduct(1).CostPrice);
            // The converted purchase order's header and lines are both removed.
            Assert.Equal("0,0", Rows("SELECT (SELECT COUNT(*) FROM GarletorPurchaseOrderHeader), (SELECT COUNT(*) FROM GarletorPurchaseOrderDetail)"));
            Assert.Equal("User Converted Purchase Order 'PO-1' to a Goods Received.,0,-1,2", Rows("SELECT Text, Category, ID, UserID FROM ActivityLog"));

            // the GRV the handler captured is the one GoodsReceived lists and loads
            var grv = Assert.Single(GoodsReceived.GetGoodsReceivedList(7, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), false));
            // 42.55 matches (2 × 12 + 3 × 4 + 1 × 1) × 1.15, the line totals plus 15 percent tax.
            Assert.Equal(("PO-1", 42.55m, "Fresh Foods", "Ann Lee"), (grv.OrderNumber, grv.InvoiceAmount, grv.AccountName, grv.UserName));
            // All three lines are kept as details, Napkins included, though only two went on hand.
            Assert.Equal(3, GoodsReceived.GoodsReceivedDetails.GetGoodsReceivedDetails("PO-1").Count);
        }

        [Theory]
        [InlineData(1, 1, 0, 2, "2000")]     // bulk liquid: litres in millilitres
        [InlineData(0, 0, 12, 2, "2")]       // counted in units: the sales quantity does not apply
        [InlineData(0, 2, 0, 2, "2")]        // weighed, no sales quantity
        public void UnitsGoOnHandConverted(int pBulk, int pMeasurementType, decimal pSalesQuantity, decimal pUnits, string pOnHand)
        {
            // Only Soap's three settings change between the cases; everything else is the same
            // seed.
            Sql($"UPDATE Products SET IsBulkProduct={pBulk}, MeasurementTypeID={pMeasurementType}, SalesQuantity={pSalesQuantity} WHERE ProductID=5");
            Assert.True(Capture("G1", false, Line("G1", 5, pUnits, 1)).Result);
            Assert.Equal(pOnHand, Rows("SELECT UnitsOnHand FROM StockOnHand WHERE ProductID=5"));
            // Deleting the voucher takes exactly the converted units back off, leaving zero in
            // every case.
            Assert.True(GoodsReceived.DeleteGoodsReceived("G1", 2));
            Assert.Equal("0", Rows("SELECT UnitsOnHand FROM StockOnHand WHERE ProductID=5"));
        }

        [Fact]
        public void AFailedStepRollsBackAndReportsItsError()
        {
            // Product 99 is not seeded, so the capture throws a wrapping exception whose inner
            // exception carries the save error.
            Exception error = Assert.Throws<Exception>(() => Capture("G1", false, Line("G1", 5, 1, 1), Line("G1", 99, 1, 1)));
            Assert.Equal("Could not save goods received", error.Message);
            Assert.StartsWith("Could not save GRV", error.InnerException.Message);
            // The valid Soap line is rolled back with the failing one: no header and no on-hand
            // rows remain.
            Assert.Equal("0,0", Rows("SELECT (SELECT COUNT(*) FROM SdlGoodsReceivedHeader), (SELECT COUNT(*) FROM SdlGoodsOnHand)"));
        }

        [Fact]
        public void OrdersVouchersAndReturnsKeepTheirFractionsInACommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma; every save below runs under it, and the
            // values are read back after the culture is restored.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PurchaseOrderHandler.PurchaseOrderData order = Order(PoLine(0, 1, 2.5m));
                order.Header.TaxPercentage = 7.5m;
                Assert.True(PurchaseOrderHandler.SavePurchaseOrderData(order).Result);
                int goodsID = int.Parse(Rows("SELECT GoodsID FROM GarletorPurchaseOrderDetail"));
                // Saving again with the existing GoodsID replaces 2.5 units with 3.5.
                order.Details = new List<PurchaseOrderDetailsStruct> { PoLine(goodsID, 1, 3.5m) };
                Assert.True(PurchaseOrderHandler.SavePurchaseOrderData(order).Result);

                Assert.True(Capture("G1", false, Line("G1", 5, 1.5m, 2.25m)).Result);

                // G2 is written through the header and detail saves without the handler, so its
                // line puts nothing on hand.
                GoodsReceived.GoodsReceivedHeader header = Header("G2");
                header.DeliveryCost = 9.5m;
                Assert.True(header.Save(""));
                Assert.True(GoodsReceived.GoodsReceivedDetails.Save(new List<DetailsStruct> { Line("G2", 5, 0.5m, 4.75m) }));
                goodsID = int.Parse(Rows("SELECT GoodsID FROM SdlGoodsReceivedDetail WHERE OrderNumber='G2'"));
                // Returns 0.25 units of G2's line.
                Assert.True(GoodsReceived.GoodsReturnedDetails.Save(new List<GoodsReturnDetailsStruct> { new GoodsReturnDetailsStruct { GoodsID = goodsID, OrderNumber = "G2", ProductID = 5, UnitsReturned = 0.25m, UnitPrice = 4.75m, StorageAreaID = 1 } }, 2));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // Every stored value keeps its fraction, with a point as the separator.
            Assert.Equal("7.5,3.5,11.5", Rows("SELECT TaxPercent, UnitsOrdered, PriceIncl FROM GarletorPurchaseOrderHeader, GarletorPurchaseOrderDetail"));
            // G1 has no returns, so its returned column comes back empty.
            Assert.Equal("G1,1.5,2.25,;G2,0.5,4.75,0.25", Rows("SELECT OrderNumber, NumUnitsReceived, UnitPrice, NumUnitsReturned FROM SdlGoodsReceivedDetail ORDER BY OrderNumber"));
            // Capture put 1.5 on hand and the return adds a row of -0.25; G2's direct detail save
            // added no row.
            Assert.Equal("1.5;-0.25", Rows("SELECT NumUnitsReceived FROM SdlGoodsOnHand ORDER BY rowid"));
            // G1 keeps the default 0.5 and G2 the 9.5 set before saving.
            Assert.Equal("0.5;9.5", Rows("SELECT DeliveryCost FROM SdlGoodsReceivedHeader ORDER BY OrderNumber"));
        }

        [Fact]
        public void GrvWithoutUserIsRefused()
        {
            // ActiveUserID is not set, so the handler refuses before writing anything.
            var data = new GoodsReceivedHandler.GoodsReceivedOnHandData { Header = Header("G1"), Details = new List<DetailsStruct> { Line("G1", 5, 1, 1) }, GoodsOnHand = new List<GoodsOnHand>() };
            ResponseStruct response = GoodsReceivedHandler.SaveGoodsReceivedOnHand(data);
            Assert.False(response.Result);
            Assert.Equal("No active user, please contact Northvale support", response.MessageText);
            // No header is saved.
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM SdlGoodsReceivedHeader"));
        }

        [Fact]
        public void VoucherIsSavedRenumberedAndLoaded()
        {
            GoodsReceived.GoodsReceivedHeader header = Header("INV-1");
            header.ForeignRate = 2.5m;
            header.InvoiceInclTax = false;
            Assert.True(header.Save(""));
            Assert.True(GoodsReceived.GoodsReceivedDetails.Save(new List<DetailsStruct> { Line("INV-1", 1, 4, 10) }));
            // Line sets on hand equal to units received, so all four units remain and nothing
            // counts as consumed.
            Assert.False(GoodsReceived.GoodsReceivedDetails.GRVHasConsumed("INV-1"));
            // The Napkins line received 2 with only 1 on hand, which counts as consumed.
            Assert.True(GoodsReceived.GoodsReceivedDetails.Save(new List<DetailsStruct> { Line("INV-1", 3, 2, 5, 1) }));
            Assert.True(GoodsReceived.GoodsReceivedDetails.GRVHasConsumed("INV-1"));

            header.OrderNumber = "INV-2";
            // Saving with the old number renames the voucher from INV-1 to INV-2.
            Assert.True(header.Save("INV-1"));
            Assert.False(GoodsReceived.GoodsReceivedHeader.IsDupplicateGRVRef("INV-1"));
            Assert.True(GoodsReceived.GoodsReceivedHeader.IsDupplicateGRVRef("INV-2"));
            Assert.True(GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals("INV-2", 57.5, 7.5));

            GoodsReceived.GoodsReceivedHeader loaded = GoodsReceived.GoodsReceivedHeader.GetGRVHeaderDetails("INV-2", false);
            // The loaded header keeps supplier 7, the telephone and cell of contact 3, and the
            // foreign rate and tax flag set before saving.
            Assert.Equal(("INV-2", "IINV-1", 7, 15.0, new DateTime(2024, 3, 10), 3, "011", "082", 2.5m, false),
                (loaded.OrderNumber, loaded.InvoiceNumber, loaded.Supplier.accountID, loaded.TaxPercentage, loaded.DeliveryDate, loaded.SupplierContactID, loaded.ContactTel, loaded.ContactCell, loaded.ForeignRate, loaded.InvoiceInclTax));

            var lines = GoodsReceived.GoodsReceivedDetails.LoadGoodsReceivedDetails(new List<string> { "INV-2" });
            // Both lines take category 1000 from their product type and their subcategory from the
            // product.
            Assert.Equal("1:1000:5:4;3:1000:7:2", string.Join(";", lines.Select(l => $"{l.ProductID}:{l.CategoryID}:{l.SubCategoryID}:{l.UnitsReceived}")));
            var table = GoodsReceived.GoodsReceivedDetails.GetGoodsReceiveTableDetails("INV-2", false, false);
            // TotalIncl adds 15 percent: Beer 4 × 10 × 1.15 = 46, Napkins 2 × 5 × 1.15 = 11.5;
            // Napkins have no measurement and show Units.
            Assert.Equal("Beer:340 ml:ml:46;Napkins:Units:Units:11.5", string.Join(";", table.Select(t => $"{t.ProductName}:{t.Measurement}:{t.MeasurementType}:{t.TotalIncl}")));

            GoodsReceived.GoodsReceivedHeader.UpdateCopyGRVReference("INV-2", "INV-3");
            // The new reference replaces the old one on the header and on both detail rows.
            Assert.Equal("INV-3,INV-3,INV-3", Rows("SELECT OrderNumber FROM SdlGoodsReceivedHeader UNION ALL SELECT OrderNumber FROM SdlGoodsReceivedDetail").Replace(";", ","));
            // Each call gives the next number, PO1 then PO2, where no purchase order has been
            // saved.
            Assert.Equal(new[] { "PO1", "PO2" }, new[] { GoodsReceived.GoodsReceivedHeader.GenerateNewInternalOrderNumber(), GoodsReceived.GoodsReceivedHeader.GenerateNewInternalOrderNumber() });
        }

        [Fact]
        public void ListBySupplierDatesAndReturnsDropsUnfinished()
        {
            // A and C belong to supplier 7; B belongs to supplier 8 and is delivered two days
            // later. C never gets totals.
            foreach (string order in new[] { "A", "B", "C" })
            {
                GoodsReceived.GoodsReceivedHeader header = Header(order);
                if (order == "B") { header.Supplier = new SdlAccount(8); header.DeliveryDate = new DateTime(2024, 3, 12); }
                header.Save("");
                GoodsReceived.GoodsReceivedDetails.Save(new List<DetailsStruct> { Line(order, 5, 3, 2) });
                if (order != "C") GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals(order, 6.9, 0.9);
            }
            var goodsID = int.Parse(Rows("SELECT GoodsID FROM SdlGoodsReceivedDetail WHERE OrderNumber='A'"));
            // Two returns of one unit each against A's line make A the only voucher with returns.
            for (int i = 0; i < 2; i++)
                GoodsReceived.GoodsReturnedDetails.Save(new List<GoodsReturnDetailsStruct> { new GoodsReturnDetailsStruct { GoodsID = goodsID, OrderNumber = "A", ProductID = 5, UnitsReturned = 1, StorageAreaID = 1 } }, 2);

            Func<int, int, bool, string> list = (pSupplier, pFromDay, pReturns) => string.Join(",",
                GoodsReceived.GetGoodsReceivedList(pSupplier, new DateTime(2024, 3, pFromDay), new DateTime(2024, 3, 31), pReturns).Select(g => g.OrderNumber));
            // C, left without totals, is not listed, and the next check shows its header row is
            // gone after the listing.
            Assert.Equal("A,B", list(0, 1, false));
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM SdlGoodsReceivedHeader WHERE OrderNumber='C'"));
            // Filtering on supplier 7 leaves out B.
            Assert.Equal("A", list(7, 1, false));
            // Starting the range a day after A's delivery keeps only B.
            Assert.Equal("B", list(0, 11, false));
            // Asking for returns gives only A.
            Assert.Equal("A", list(0, 1, true));
        }

        [Fact]
        public void ReturnsTakeOffWhatTheReturnedUnitsWereOnHand()
        {
            // 10 Beer units go on hand as 10 × 340 = 3400.
            Capture("R-1", false, Line("R-1", 1, 10, 2));
            Assert.Equal("3400", Rows("SELECT UnitsOnHand FROM StockOnHand"));
            int goodsID = int.Parse(Rows("SELECT GoodsID FROM SdlGoodsReceivedDetail"));
            foreach (decimal units in new[] { 2m, 3m })
                Assert.True(GoodsReceived.GoodsReturnedDetails.Save(new List<GoodsReturnDetailsStruct> { new GoodsReturnDetailsStruct { GoodsID = goodsID, OrderNumber = "R-1", ProductID = 1, UnitsReturned = units, UnitPrice = 2, StorageAreaID = 1 } }, 2));
            // The detail row adds up 2 + 3 = 5 returned units, while each return keeps its own
            // row.
            Assert.Equal("5", Rows("SELECT NumUnitsReturned FROM SdlGoodsReceivedDetail"));
            Assert.Equal("2;3", Rows("SELECT NumUnitsReturned FROM SdlGoodsReturnedDetail ORDER BY ReturnID"));
            // The newest log entry names the latest return of 3 units and its storage area.
            Assert.Equal("Goods Returned for Supplier Ref Number : R-1, Products : Beer (3 units - Main Store),", Rows("SELECT Text FROM ActivityLog ORDER BY rowid DESC LIMIT 1"));
            // 3400 − 5 × 340 = 1700.
            Assert.Equal("1700", Rows("SELECT UnitsOnHand FROM StockOnHand"));
        }

        [Fact]
        public void DeleteTakesOffWhatCapturePutOn()
        {
            Capture("R-1", false, Line("R-1", 2, 1, 2));
            Capture("R-2", false, Line("R-2", 2, 2, 2), Line("R-2", 1, 1, 10), Line("R-2", 3, 2, 1));
            // Beer 1 × 340, and Flour 1 + 2 kg in grams = 3000; Napkins have no row.
            Assert.Equal("1,340;2,3000", Rows("SELECT ProductID, UnitsOnHand FROM StockOnHand ORDER BY ProductID"));
            Assert.True(GoodsReceived.DeleteGoodsReceived("R-2", 2));
            // Deleting R-2 takes off its 340 Beer and 2000 Flour, leaving R-1's 1000.
            Assert.Equal("1,0;2,1000", Rows("SELECT ProductID, UnitsOnHand FROM StockOnHand ORDER BY ProductID"));
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM SdlGoodsOnHand WHERE ProductID=3"));
            // Only R-1's header and details remain.
            Assert.Equal("R-1", Rows("SELECT OrderNumber FROM SdlGoodsReceivedHeader UNION SELECT OrderNumber FROM SdlGoodsReceivedDetail"));
        }

        [Fact]
        public void NewGrvProductsArePurchasableNonAccommodationWithLastPrice()
        {
            // Adds 15 percent tax to each cost price: Beer 10 → 11.5, Flour and Soap 2 → 2.3,
            // Napkins 1 → 1.15. Room, of the Rooms type, and the inactive Old are left out, and
            // Flour asks for kilograms.
            var products = GoodsReceived.GoodsReceivedDetails.GetNewGRVProducts(15);
            Assert.Equal("Beer:340 ml:11.5;Flour:Enter in KG:2.3;Napkins:Units:1.15;Soap:Units:2.3",
                string.Join(";", products.Select(p => $"{p.ProductName}:{p.Measurement}:{p.LastCostPrice}")));

            Header("L1").Save("");
            GoodsReceived.GoodsReceivedDetails.Save(new List<DetailsStruct> { Line("L1", 1, 1, 20) });
            // A received price of 20 now gives Beer's last price: 20 × 1.15 = 23.
            Assert.Equal(23m, GoodsReceived.GoodsReceivedDetails.GetNewGRVProducts(15)[0].LastCostPrice);
        }
    }
}

/*
 * Reads and writes rows of Products, records stock movements and finds a product's last purchase
 * price. Load runs SELECT * with the caller's WHERE clause and maps the columns by position. It
 * then calls the OnLoad hook on the same reader, so other parts of the class can read further
 * columns. Save updates the fixed columns and calls OnSave on the same connection only when a row
 * matched. UpdateStockOnHand reads the product through SdhProducts.GetProduct and converts the
 * units. It then inserts a numbered SdlGoodsOnHand row and runs RecalcStockOnHand for that product
 * and storage area.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// A product of the venue, a row of the table Products. Other parts of this class may read more columns of the
    /// same row in OnLoad and write them in OnSave.
    /// </summary>
    public partial class SdhProduct
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductTypeID { get; set; }
        public int SubCategoryID { get; set; }
        /// <summary>A value of Enums.MeasurementTypes (and of Enums.ProductMeasurementType).</summary>
        public int MeasurementTypeID { get; set; }
        /// <summary>Its ProductVolumes or ProductWeights row (by MeasurementTypeID); 0 when unspecified.</summary>
        public int MeasurementID { get; set; }
        /// <summary>How much of its measure one unit sold holds.</summary>
        public decimal SalesQuantity { get; set; }
        public decimal CostPrice { get; set; }
        public bool IsActive { get; set; }
        public bool CanBePurchased { get; set; }
        public bool IsSmallProduct { get; set; }
        public bool IsRecipe { get; set; }
        public bool IsStockItem { get; set; }
        public bool IsBulkProduct { get; set; }

        /// <summary>
        /// When no other part of the class implements these hooks, the calls to them do nothing.
        /// OnLoad receives the reader positioned on the current row, and OnSave receives the
        /// still-open connection after a successful update.
        /// </summary>
        partial void OnLoad(IDatabase pDB, DbDataReader pReader);
        partial void OnSave(IDatabase pDB);

        /// <summary>The products of the WHERE clause (all when empty; @ID is pID), by name.</summary>
        internal static List<SdhProduct> Load(string pWhere, int pID)
        {
            List<SdhProduct> products = new List<SdhProduct>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // pWhere is inserted ahead of ORDER BY exactly as given, so it must be either
                // empty (all products) or a complete WHERE clause, and it may refer to @ID.
                iDB.CreateCommand("SELECT * FROM Products " + pWhere + " ORDER BY Name");
                // This parameter is added whether or not pWhere uses it.
                iDB.AddParameter("@ID", DbType.Int32, pID);
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The ordinals 0 to 14 assume the table's first fifteen columns come in
                        // this order, because the query selects *. A column added or moved ahead
                        // of them shifts every value read here.
                        SdhProduct product = new SdhProduct
                        {
                            ProductID = iDB.SQLGetId(reader, 0),
                            Name = iDB.SQLGetString(reader, 1),
                            Description = iDB.SQLGetString(reader, 2),
                            ProductTypeID = iDB.SQLGetId(reader, 3),
                            SubCategoryID = iDB.SQLGetId(reader, 4),
                            MeasurementTypeID = iDB.SQLGetId(reader, 5),
                            MeasurementID = iDB.SQLGetId(reader, 6),
                            SalesQuantity = iDB.SQLGetDecimal(reader, 7),
                            CostPrice = iDB.SQLGetDecimal(reader, 8),
                            IsActive = iDB.SQLGetBoolean(reader, 9),
                            CanBePurchased = iDB.SQLGetBoolean(reader, 10),
                            IsSmallProduct = iDB.SQLGetBoolean(reader, 11),
                            IsRecipe = iDB.SQLGetBoolean(reader, 12),
                            IsStockItem = iDB.SQLGetBoolean(reader, 13),
                            IsBulkProduct = iDB.SQLGetBoolean(reader, 14)
                        };
                        // The reader still sits on this row, so a hook can read more columns of
                        // the same product before the next Read.
                        product.OnLoad(iDB, reader);
                        products.Add(product);
                    }
                }
            }
            // The list is empty when nothing matches; SdhProducts.GetProduct then turns that into
            // null.
            return products;
        }

        public bool Save()
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // ProductID is only the key and is never written.
                iDB.CreateCommand("UPDATE Products SET Name=@Name, Description=@Description, ProductTypeID=@ProductTypeID, SubCategoryID=@SubCategoryID, " +
                                  "MeasurementTypeID=@MeasurementTypeID, MeasurementID=@MeasurementID, SalesQuantity=@SalesQuantity, CostPrice=@CostPrice, " +
                                  "IsActive=@IsActive, CanBePurchased=@CanBePurchased, IsSmallProduct=@IsSmallProduct, IsRecipe=@IsRecipe, " +
                                  "IsStockItem=@IsStockItem, IsBulkProduct=@IsBulkProduct WHERE ProductID=@ProductID");
                iDB.AddParameter("@ProductID", DbType.Int32, ProductID);
                iDB.AddParameter("@Name", DbType.String, Name);
                iDB.AddParameter("@Description", DbType.String, Description);
                iDB.AddParameter("@ProductTypeID", DbType.Int32, ProductTypeID);
                iDB.AddParameter("@SubCategoryID", DbType.Int32, SubCategoryID);
                iDB.AddParameter("@MeasurementTypeID", DbType.Int32, MeasurementTypeID);
                iDB.AddParameter("@MeasurementID", DbType.Int32, MeasurementID);
                iDB.AddParameter("@SalesQuantity", DbType.Decimal, SalesQuantity);
                iDB.AddParameter("@CostPrice", DbType.Decimal, CostPrice);
                iDB.AddParameter("@IsActive", DbType.Boolean, IsActive);
                iDB.AddParameter("@CanBePurchased", DbType.Boolean, CanBePurchased);
                iDB.AddParameter("@IsSmallProduct", DbType.Boolean, IsSmallProduct);
                iDB.AddParameter("@IsRecipe", DbType.Boolean, IsRecipe);
                iDB.AddParameter("@IsStockItem", DbType.Boolean, IsStockItem);
                iDB.AddParameter("@IsBulkProduct", DbType.Boolean, IsBulkProduct);
                // When no row has this ProductID, the method returns false and OnSave is not
                // called.
                if (iDB.ExecuteNonQuery() <= 0)
                    return false;
                // This runs inside the using block, so the hook gets the connection that performed
                // the update.
                OnSave(iDB);
            }
            return true;
        }

        /// <summary>
        /// Puts units of the product on hand in the storage area (takes them off when negative): a row of SdlGoodsOnHand
        /// for the order at the unit price by the user; then its stock on hand is recalculated. The other values are not kept.
        /// The units are a voucher's, turned into stock units as goods received capture does; a product that is not a stock item is left alone.
        /// </summary>
        public static void UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pUnits, decimal pUnits2, bool pFlag, int pUserID,
                                             decimal pUnitPrice, string pOrderNumber, string pText, int pID)
        {
            // The product is read fresh from the database rather than from GarletorCache. An
            // unknown product, or one that is not a stock item, returns before anything is
            // written.
            SdhProduct product = SdhProducts.GetProduct(pProductID);
            if (product == null || product.IsStockItem == false)
                return;
            bool weight = product.MeasurementTypeID == (int)Enums.ProductMeasurementType.Weight;
            bool liquid = product.MeasurementTypeID == (int)Enums.ProductMeasurementType.Liquids;
            // Bulk weight or liquid products multiply by 1000, and other bulk products keep their
            // units. A non-bulk weight or liquid product with SalesQuantity above 0 multiplies by
            // SalesQuantity, and everything else keeps pUnits. Examples: a bulk weight product
            // with 2.5 units stores 2500, and a non-bulk liquid with SalesQuantity 750 and 2 units
            // stores 1500.
            if (product.IsBulkProduct)
                pUnits = pUnits * (weight || liquid ? 1000 : 1);
            else if (product.SalesQuantity > 0 && (weight || liquid))
                pUnits = pUnits * product.SalesQuantity;
            // The new GoodsID is taken from GarletorSequence before the insert and apart from this
            // connection.
            int goodsID = GarletorSequence.GetNextValue("SdlGoodsOnHand");
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // NumUnitsReceived and BalanceAvail both receive the converted units, TaxPerc is
                // fixed at 0, and the time comes from the local clock. A negative pUnits therefore
                // writes a row with a negative received amount and balance.
                iDB.CreateCommand("INSERT INTO SdlGoodsOnHand (GoodsID, OrderNumber, ProductID, StorageAreaID, NumUnitsReceived, UnitPrice, TaxPerc, DateTimeReceived, ReceivingUserID, BalanceAvail) " +
                                  "VALUES (@GoodsID, @OrderNumber, @ProductID, @StorageAreaID, @Units, @UnitPrice, 0, @Date, @UserID, @Units)");
                iDB.AddParameter("@GoodsID", DbType.Int32, goodsID);
                iDB.AddParameter("@OrderNumber", DbType.String, pOrderNumber);
                iDB.AddParameter("@ProductID", DbType.Int32, pProductID);
                iDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID);
                iDB.AddParameter("@Units", DbType.Decimal, pUnits);
                iDB.AddParameter("@UnitPrice", DbType.Decimal, pUnitPrice);
                iDB.AddParameter("@Date", DbType.DateTime, DateTime.Now);
                iDB.AddParameter("@UserID", DbType.Int32, pUserID);
                iDB.ExecuteNonQuery();

                // The stored procedure runs on the same connection after the insert, so the new
                // row is already in place when this product and storage area are recalculated.
                iDB.CreateCommand("RecalcStockOnHand");
                iDB.SetCommandType(CommandType.StoredProcedure);
                iDB.AddParameter("@ProductID", DbType.Int32, pProductID);
                iDB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID);
                iDB.ExecuteNonQuery();
            }
        }

        /// <summary>The unit price (excl. tax) of the product's last goods received; its cost price when it was never received.</summary>
        public static decimal GetProductLastPrice(int pProductID)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The latest receipt is chosen by the header's DateTimeReceived, with ties going
                // to the higher GoodsID. IFNULL falls back to Products.CostPrice when there is no
                // receipt, and also when the latest receipt's UnitPrice is NULL.
                iDB.CreateCommand("SELECT IFNULL((SELECT d.UnitPrice FROM SdlGoodsReceivedDetail d INNER JOIN SdlGoodsReceivedHeader h ON d.OrderNumber=h.OrderNumber " +
                                  "WHERE d.ProductID=@ProductID ORDER BY h.DateTimeReceived DESC, d.GoodsID DESC LIMIT 1), " +
                                  "(SELECT CostPrice FROM Products WHERE ProductID=@ProductID))");
                iDB.AddParameter("@ProductID", DbType.Int32, pProductID);
                // The scalar select yields a single row, so the 0 branch only covers a reader that
                // returns no rows.
                using (DbDataReader reader = iDB.ExecuteReader())
                    return reader.Read() ? iDB.SQLGetDecimal(reader, 0) : 0;
            }
        }
    }
}

/*
 * Reads and writes goods received vouchers in a SQL database. Each order number has one header row
 * in SdlGoodsReceivedHeader, line rows in SdlGoodsReceivedDetail and return rows in
 * SdlGoodsReturnedDetail, and the same number is also carried on SdlGoodsOnHand rows. Stock moves
 * go through SdhProduct.UpdateStockOnHand. Because the order number ties all these tables
 * together, renaming it (GoodsReceivedHeader.Save with a changed number, UpdateCopyGRVReference)
 * rewrites it in the header, detail and stock tables. GoodsReceivedHeader.Save does not write
 * InvoiceAmount; UpdateOrderTotals does, and GetGoodsReceivedList first deletes every header whose
 * InvoiceAmount is NULL. Each method opens its own handler from
 * DatabaseHandler.GetDatabaseHandler, and errors are logged with Utils.WriteLog and then either
 * rethrown wrapped or turned into a false or default return.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace BelraBex
{
    /// <summary>
    /// This class holds the info regarding
    /// a goods received voucher
    /// </summary>
    public class GoodsReceived
    {
        /// <summary>
        /// This method returns the list of goods received vouchers
        /// for the given supplier and date range
        /// </summary>
        /// <param name="pSupplierID"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pShowReturns"></param>
        /// <returns>list GoodsReceivedListDetails</returns>
        public static System.Collections.Generic.List<GoodsReceivedListDetails> GetGoodsReceivedList(int pSupplierID, System.DateTime pStartDate, System.DateTime pEndDate, bool pShowReturns)
        {
            // Holds one entry per order number. The join below can return the same order several
            // times, and only the first row for each order is kept.
            List<GoodsReceivedListDetails> rL = new List<GoodsReceivedListDetails>();
            try
            {
                // Runs before the query on its own handler, so headers with no InvoiceAmount are
                // removed from the table before they could be listed. If that delete fails, its
                // wrapped exception is caught below, logged a second time and wrapped again.
                deleteZeroGRVs();

                // The LEFT JOIN matches returns on order number only. An order with N return rows
                // comes back N times with the same ReturnOrder, and an order with none comes back
                // once with ReturnOrder as ''. Every row for one order carries the same header
                // columns and the same IsReturned, so dropping the repeats loses nothing.
                string sql = "SELECT head.OrderNumber,head.DateTimeReceived,head.SupplierID,head.InvoiceNumber,head.InvoiceAmount,head.ReceivingUserID " +
                    ",ISNULL(sdg.OrderNumber,'') AS ReturnOrder " +
                    "FROM SdlGoodsReceivedHeader AS head " +
                    "LEFT JOIN SdlGoodsReturnedDetail sdg ON head.OrderNumber = sdg.OrderNumber " +
                    "WHERE DateTimeReceived>=@StartDate AND DateTimeReceived<=@EndDate";

                // A supplier ID of zero or below leaves this filter off, so every supplier is
                // listed.
                if (pSupplierID > 0)
                {
                    sql += " AND head.SupplierID=" + SBase.Utils.SQLObjectGetId(pSupplierID);
                }

                // Rows are appended as they are read, so rL keeps this receive-time order.
                sql += " ORDER BY head.DateTimeReceived";

                List<Structs.DBParam> DataParams = new List<Structs.DBParam>();
                // The start bound is midnight at the start of the start day, whatever time of day
                // was passed in.
                Structs.DBParam oParam = new Structs.DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date };
                DataParams.Add(oParam);
                // The end bound is one second before the next midnight, so the whole end day is
                // included. For example, an end value of 10:30 on some day becomes 23:59:59 on
                // that same day.
                oParam = new Structs.DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
                DataParams.Add(oParam);


                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    foreach (Structs.DBParam param in DataParams)
                    {
                        DB.AddParameter(param.Name, param.DBType, param.Value, ParameterDirection.Input);
                    }
                    using (DbDataReader SQLdta = DB.ExecuteReader())
                    {
                        while (SQLdta.Read())
                        {
                            GoodsReceivedListDetails ListDetails = new GoodsReceivedListDetails();
                            bool bAlreadyAdded = false;
                            // The order number is read first, so a repeated order can be skipped
                            // before any other column is read.
                            string orderNumber = DB.SQLGetString(SQLdta, 0);

                            // This is a linear scan of the rows already collected. Rows are sorted
                            // by time, not by order number, so repeats of one order need not be
                            // adjacent when two orders share a receive time. Checking only the
                            // last entry would therefore not catch every repeat.
                            for (int i = 0; i < rL.Count; i++)
                            {
                                if (rL[i].OrderNumber == orderNumber)
                                {
                                    bAlreadyAdded = true;
                                    break;
                                }
                            }

                            if (!bAlreadyAdded)
                            {
                                ListDetails.OrderNumber = orderNumber;
                                ListDetails.DateReceived = DB.SQLGetDateTime(SQLdta, 1);
                                ListDetails.AccountID = DB.SQLGetId(SQLdta, 2);
                                // Account and user names come from GarletorCache by ID rather than
                                // from columns of this query.
                                ListDetails.AccountName = GarletorCache.GetAccountName(ListDetails.AccountID);
                                // A stored invoice number of "?" is shown as an empty string.
                                ListDetails.InvoiceNumber = DB.SQLGetString(SQLdta, 3) == "?" ? "" : DB.SQLGetString(SQLdta, 3);
                                ListDetails.InvoiceAmount = DB.SQLGetDecimal(SQLdta, 4);
                                ListDetails.UserID = DB.SQLGetId(SQLdta, 5);
                                ListDetails.UserName = GarletorCache.GetUserFirstLastName(ListDetails.UserID);
                                // ReturnOrder is '' when no return row matched, so any non-empty
                                // value means the order has returns.
                                ListDetails.IsReturned = ((DB.SQLGetString(SQLdta, 6).Length > 0) ? true : false);

                                // When pShowReturns is false, every order is kept. When it is
                                // true, only orders with return rows are kept. The inner repeat of
                                // pShowReturns changes nothing, so the test reduces to
                                // !pShowReturns || IsReturned.
                                if (!pShowReturns || (pShowReturns && ListDetails.IsReturned))
                                {
                                    rL.Add(ListDetails);
                                }
                            }

                        }
                    }

                }

            }
            catch (Exception Ex)
            {
                // Any failure is logged and rethrown wrapped, including one from deleteZeroGRVs or
                // from the name caches. Callers therefore never receive a partial list.
                Utils.WriteLog(Ex, Utils.LogType.db);
                throw new Exception("Could not get goods received list data", Ex);
            }
            return rL;
        }

        /*
         * Delete all GRVs that have no invoice amount.
         * This happens when someone starts a GRV and does not finish it. 
         * */
        private static void deleteZeroGRVs()
        {
            try
            {
                // Removes header rows only. Detail rows that carry those order numbers are not
                // touched by this statement.
                string sql = "DELETE FROM SdlGoodsReceivedHeader WHERE InvoiceAmount IS NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    DB.ExecuteNonQuery();
                }

            }
            catch (Exception e)
            {
                // Logged and rethrown wrapped. GetGoodsReceivedList then logs it and wraps it a
                // second time.
                Utils.WriteLog(e, Utils.LogType.db);
                throw new Exception("Could not delete zero grv's", e);
            }
        }

        /// <summary>
        ///  This method takes an ordernumber
        ///  and delets the goods received from the database and 
        ///  removes the stock on hand that was created 
        /// </summary>
        /// <param name="pOrderNumber"></param>
        /// <returns>bool</returns>
        public static bool DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            try
            {                
                // Stock is reversed first, while the detail rows still exist to show what was
                // received and where. Deleting the details before this read would leave nothing to
                // reverse. Because of the INNER JOIN, detail rows whose header is already gone are
                // not reversed.
                string sqlUpdateStock = "SELECT ProductID,NumUnitsReceived,StorageAreaID " +
                                        "FROM SdlGoodsReceivedDetail " +
                                        "INNER JOIN SdlGoodsReceivedHeader ON SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedHeader.OrderNumber " +
                                        "WHERE SdlGoodsReceivedDetail.OrderNumber=" + Utils.SQLString(pOrderNumber, true);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlUpdateStock);
                    using (DbDataReader SQLdta = DB.ExecuteReader())
                    {
                        while (SQLdta.Read())
                        {                           
                            int productID = DB.SQLGetId(SQLdta, 0);
                            // A NULL unit count is read as 0, so that line reverses nothing.
                            decimal numUnitsReceived = (SQLdta.IsDBNull(1) ? 0 : Convert.ToDecimal(SQLdta[1]));
                            int storageAreaID = DB.SQLGetId(SQLdta, 2);
                            // Both quantity arguments are the received units negated: 12 units
                            // received into area 3 pass -12 and -12 for that product and area. The
                            // remaining arguments are fixed (false, the user, 0, two empty
                            // strings, -1). The return path in GoodsReturnedDetails instead passes
                            // its unit price and order number in those places.
                            SdhProduct.UpdateStockOnHand(productID, storageAreaID, (numUnitsReceived * -1), (numUnitsReceived * -1), false, pActiveUserID, 0, "", "", -1);
                        }
                    }

                }

                //Delete the header
                string sql = "DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    DB.ExecuteNonQuery();
                }

                //Delete details
                sql = "DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, true);
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    DB.ExecuteNonQuery();
                }

            }
            catch (Exception e)
            {
                // Any failure is logged and rethrown with the order number in the message. The
                // method never returns false: it returns true only when the stock reversal and
                // both deletes have all completed.
                Utils.WriteLog(e, Utils.LogType.db);
                throw new Exception("Error deleting Goods received :" + pOrderNumber, e);
            }
            return true;
        }

        /// <summary>
        /// Update grv product cost prices 
        /// with the update price from the grv
        /// </summary>
        /// <param name="pDetails"></param>
        public static void UpdateGRVProductCostPrices(List<Structs.DetailsStruct> pDetails)
        {
            // Null or empty input returns without doing anything.
            if (pDetails == null || pDetails.Count <= 0) return;
            try
            {
                SdhProduct sdlProduct;
                // Each line overwrites its product's CostPrice with that line's UnitPrice and
                // saves straight away. If one product appears on two lines, the later line's price
                // is the one left. A failure partway through leaves the earlier products already
                // saved, and is then logged and rethrown wrapped.
                foreach (Structs.DetailsStruct dets in pDetails)
                {
                    sdlProduct = SdhProducts.GetProduct(dets.ProductID);
                    sdlProduct.CostPrice = dets.UnitPrice;
                    sdlProduct.Save();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.db);
                throw new Exception("Could not update grv product Cost Price", e);
            }
        }

        // -------------------------------
        //  HEADER
        // -------------------------------           
        /// <summary>
        /// This class holds all the information
        /// for the Header of a SdlGoodsReceived 
        /// </summary>
        public class GoodsReceivedHeader
        {
            #region members

            /// <summary>
            /// The key that ties this header to its detail rows, SdlGoodsOnHand rows and return
            /// rows. Save can rename it in all of those.
            /// </summary>
            private string mOrderNumber;
            private string mInvoiceNumber;
            /// <summary>
            /// Written to InvoiceTaxPerc by Save. GetGRVHeaderDetails reads it back rounded to two
            /// decimal places.
            /// </summary>
            private double mTaxPercentage; //Header TaxPerc
            /// <summary>
            /// After a load this holds only the header-level part of the discount, because
            /// GetGRVHeaderDetails subtracts the tax-inclusive sum of the line discounts from the
            /// stored DiscountAmount. Save writes the value as it stands back into DiscountAmount.
            /// </summary>
            private double mSupplierDiscount;
            private string mVenueAccountNumber; //Our account number with supplier
            /// <summary>
            /// Must be set before Save, which reads its accountID for SupplierID and, when
            /// inserting, its defaultContactID. Both reads happen before the try in Save, so a null
            /// supplier throws there and that error is neither logged nor wrapped.
            /// </summary>
            private SdlAccount mSupplier;
            private int mStorageAreaID; //goods entry area
            private int mUserID;
            private bool mDiscountInclTax;
            private decimal mDeliveryCost;
            /// <summary>
            /// Defaults to true, as does mDeliveryInclTax. A new header, or one returned by
            /// GetGRVHeaderDetails for an order number that was not found, reports true for both
            /// until they are set otherwise.
            /// </summary>
            private bool mInvoiceInclTax = true;
            private bool mDeliveryInclTax = true;
            private decimal mDeliveryTaxAmount;
            private DateTime mDeliveryDate;
            /// <summary>
            /// On load this comes from the contact object built from the stored SupplierContactID,
            /// not straight from the column.
            /// </summary>
            private int mSupplierContactID;
            /// <summary>
            /// Save stores exactly this value. On load, an empty stored value is replaced by the
            /// contact's work number (and ContactCell by the contact's cell number), so after a
            /// load and save the contact's number becomes the stored one.
            /// </summary>
            private string mContactTel;
            private string mContactCell;

            #region Multi Currency Members

            /// <summary>
            /// Written to the CurrencyNumber and ForeignRate columns by Save and read back by
            /// GetGRVHeaderDetails. ForeignRate is formatted with the invariant culture, so its
            /// decimal point is always '.' in the SQL.
            /// </summary>
            public int CurrencyNumber { get; set; }
            public decimal ForeignRate { get; set; }

            #endregion

            /// <summary>
            /// Filled only by GetGRVHeaderDetails. Save never writes this column; only the static
            /// SetESDDatePosted does.
            /// </summary>
            public DateTime ESDDatePosted
            {
                get;
                set;
            }
            
            #endregion

            #region properties

            /// <summary>
            /// Whether the delivery cost includes tax
            /// </summary>
            public bool DeliveryIncludeTax
            {
                get { return mDeliveryInclTax; }
                set { mDeliveryInclTax = value; }
            }

            /// <summary>
            /// Tax Amount for Del fee
            /// </summary>
            public decimal DeliveryTaxAmount
            {
                get { return mDeliveryTaxAmount; }
                set { mDeliveryTaxAmount = value; }
            }

            public string OrderNumber
            {
                get { return mOrderNumber; }
                set { mOrderNumber = value; }
            }
            public string InvoiceNumber
            {
                get { return mInvoiceNumber; }
                set { mInvoiceNumber = value; }
            }
            public double TaxPercentage
            {
                get { return mTaxPercentage; }
                set { mTaxPercentage = value; }
            }
            public double SupplierDiscount
            {
                get { return mSupplierDiscount; }
                set { mSupplierDiscount = value; }
            }
            public string VenueAccountNumber
            {
                get { return mVenueAccountNumber; }
                set { mVenueAccountNumber = value; }
            }
            public SdlAccount Supplier
            {
                get { return mSupplier; }
                set { mSupplier = value; }
            }
            public int StorageAreaID
            {
                get { return mStorageAreaID; }
                set { mStorageAreaID = value; }
            }
            public int UserID
            {
                get { return mUserID; }
                set { mUserID = value; }
            }
            public bool DiscountInclTax
            {
                get { return mDiscountInclTax; }
                set { mDiscountInclTax = value; }
            }
            public decimal DeliveryCost
            {
                get { return mDeliveryCost; }
                set { mDeliveryCost = value; }
            }
            public bool InvoiceInclTax
            {
                get { return mInvoiceInclTax; }
                set { mInvoiceInclTax = value; }
            }

            public DateTime DeliveryDate
            {
                get { return mDeliveryDate; }
                set { mDeliveryDate = value; }
            }

            public int SupplierContactID
            {
                get { return mSupplierContactID; }
                set { mSupplierContactID = value; }
            }

            public string ContactTel
            {
                get { return mContactTel; }
                set { mContactTel = value; }
            }

            public string ContactCell
            {
                get { return mContactCell; }
                set { mContactCell = value; }
            }

            #endregion

            #region Functions

            /// <summary>
            /// this method takes in a old order number and a new order number
            /// and inserts a new record int othe database 
            /// if the old number is the same as the new number an update is performed
            /// else a insert is performed
            /// </summary>
            /// <param name="pOldOrderNumber"></param>
            /// <returns>bool</returns>
            public bool Save(string pOldOrderNumber)
            {
                bool bResult;
                string sql;
                // Uses UPDATE when a header with the old number exists or when the old and new
                // numbers are equal, and INSERT otherwise. Example: Save("A1") with OrderNumber
                // "A2" and A1 stored updates the A1 row to A2, then changeOrderNumber below moves
                // SdlGoodsOnHand and detail rows from A1 to A2. If the two numbers are equal but
                // no row is stored, the UPDATE matches nothing and the method returns false.
                if (Utils.CountRows("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false)) > 0 || pOldOrderNumber == mOrderNumber)
                {
                    // The WHERE clause uses the old number, so this one statement renames the key
                    // and rewrites the other columns together. Every number is formatted with the
                    // invariant culture so the SQL always uses '.' as the decimal separator,
                    // whatever the machine's culture. DateTimeReceived is not in the SET list.
                    sql = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + Utils.SQLString(mOrderNumber, false) +
                            ",InvoiceNumber=" + Utils.SQLString(mInvoiceNumber, true) + ",SupplierID=" + Utils.SQLSetIdStr(mSupplier.accountID)
                            + ",VenueAccountNumber=" + Utils.SQLString(mVenueAccountNumber, false) + ",ReceivingUserID=" + Utils.SQLSetIdStr(mUserID)
                            + ",StorageAreaID=" + Utils.SQLSetIdStr(mStorageAreaID) + ",InvoiceTaxPerc=" + mTaxPercentage.ToString(CultureInfo.InvariantCulture) + ",DiscountAmount=" + mSupplierDiscount.ToString(CultureInfo.InvariantCulture)
                            + ",DiscountIncTax=" + DatabaseHandler.SQLBoolean(mDiscountInclTax) + ",DeliveryCost=" + mDeliveryCost.ToString(CultureInfo.InvariantCulture)
                            + ",InvoiceInclTax=" + DatabaseHandler.SQLBoolean(mInvoiceInclTax)
                            + ",DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(mDeliveryInclTax) + ",DeliveryCostTaxAmount=" + mDeliveryTaxAmount.ToString(CultureInfo.InvariantCulture) +
                            ",CurrencyNumber=" + Utils.SQLSetIdStr(CurrencyNumber) +
                            ",ForeignRate=" + ForeignRate.ToString(CultureInfo.InvariantCulture) +
                            ",SupplierContactID=" + Utils.SQLSetIdStr(mSupplierContactID) +
                            ",SupplierContactTelNo=" + Utils.SQLString(mContactTel, true) +
                            ",SupplierContactCellNo=" + Utils.SQLString(mContactCell, true) +
                            " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);
               }
                else
                {
                    GarletorContact supplierContact = new GarletorContact(mSupplier.defaultContactID);
                    // The new row's GoodsReceivedHeaderID is the next GarletorSequence value for
                    // this table, taken while the SQL is built, before the insert runs.
                    // InvoiceAmount is not among the columns: UpdateOrderTotals sets it, and
                    // deleteZeroGRVs removes headers where it is NULL.
                    sql = "INSERT INTO SdlGoodsReceivedHeader (GoodsReceivedHeaderID,OrderNumber,InvoiceNumber,SupplierID,VenueAccountNumber,DateTimeReceived,ReceivingUserID" +
                             ",StorageAreaID,InvoiceTaxPerc,DiscountAmount,DiscountIncTax,DeliveryCost,InvoiceInclTax,DeliveryCostInclTax,DeliveryCostTaxAmount,CurrencyNumber,ForeignRate," +
                             "SupplierContactID,SupplierContactTelNo,SupplierContactCellNo) " +
                             "VALUES (" + GarletorSequence.GetNextValue("SdlGoodsReceivedHeader").ToString()
                            + "," + Utils.SQLString(mOrderNumber, false)
                            + "," + Utils.SQLString(mInvoiceNumber, true)
                            + "," + Utils.SQLSetIdStr(mSupplier.accountID)
                            + "," + Utils.SQLString(mVenueAccountNumber, false)
                            + ",@Date" + "," + Utils.SQLSetIdStr(mUserID)
                            + "," + Utils.SQLSetIdStr(mStorageAreaID)
                            + "," + mTaxPercentage.ToString(CultureInfo.InvariantCulture)
                            + "," + mSupplierDiscount.ToString(CultureInfo.InvariantCulture)
                            + "," + DatabaseHandler.SQLBoolean(mDiscountInclTax)
                            + "," + mDeliveryCost.ToString(CultureInfo.InvariantCulture)
                            + "," + DatabaseHandler.SQLBoolean(mInvoiceInclTax)
                            + "," + DatabaseHandler.SQLBoolean(mDeliveryInclTax)
                            + "," + mDeliveryTaxAmount.ToString(CultureInfo.InvariantCulture) +
                            "," + Utils.SQLSetIdStr(CurrencyNumber) +
                            "," + ForeignRate.ToString(CultureInfo.InvariantCulture) +
                            "," + Utils.SQLSetIdStr(mSupplierContactID) +
                            "," + Utils.SQLString(mContactTel, true) +
                            "," + Utils.SQLString(mContactCell, true) +
                            ")";
                }

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@Date", DbType.DateTime, mDeliveryDate, ParameterDirection.Input);
                        // True only when a header row was actually inserted or updated.
                        bResult = DB.ExecuteNonQuery() > 0;
                    }
                }
                catch (Exception e)
                {
                    // A database failure is logged and rethrown wrapped, and the order-number
                    // rename below is then skipped.
                    Utils.WriteLog(e, Utils.LogType.db);
                    throw new Exception("Could not save Header", e);
                }

                // Runs after the header statement, whether it was an INSERT or an UPDATE, whenever
                // the two numbers differ. Its errors are rethrown wrapped but not logged. The
                // returned bResult reflects only the header statement.
                if (pOldOrderNumber != mOrderNumber)
                {
                    changeOrderNumber(pOldOrderNumber, mOrderNumber);
                }

                return bResult;
            }

            /// <summary>
            /// This method will simply just make changes to the SdlGoodsOnHand
            /// and SdlGoodsReceivedDetail table 
            /// </summary>
            /// <param name="pNewOrderNumber"></param>
            /// <param name="pOldOrderNumber"></param>
            private void changeOrderNumber(string pOldOrderNumber, string pNewOrderNumber)
            {
                string sql = "";
                // Stock rows are moved first and detail rows second, each on its own handler. If
                // the second update fails, the stock rows already carry the new number.
                sql = "UPDATE SdlGoodsOnHand SET OrderNumber=" + Utils.SQLString(pNewOrderNumber, false)
                      + " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);
                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@Date", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
                        DB.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // Not logged here; the wrapped exception passes through Save to its caller.
                    throw new Exception("Could not update OrderNumber", e);
                }

                sql = "UPDATE SdlGoodsReceivedDetail SET OrderNumber=" + Utils.SQLString(pNewOrderNumber, false)
                      + " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@Date", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
                        DB.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Could not update OrderNumber", e);
                }
            }

            /// <summary>
            /// This method takes an orderNumber invoiceAmount and invoice tax total
            /// and will set the fields for those values in the 
            /// header
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <param name="pOrderTotal"></param>
            /// <param name="pOrderTaxTotal"></param>
            /// <returns>bool</returns>
            public static bool UpdateOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
            {
                bool bResult;
                // Writes both totals in one statement. This is the only place in this class that
                // sets InvoiceAmount, the column that deleteZeroGRVs checks.
                string sql = "UPDATE SdlGoodsReceivedHeader SET InvoiceAmount=@InvoiceAmount,InvTaxTotal=@InvTaxTotal WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@InvoiceAmount", DbType.Decimal, pOrderTotal, ParameterDirection.Input);
                        DB.AddParameter("@InvTaxTotal", DbType.Decimal, pOrderTaxTotal, ParameterDirection.Input);
                        DB.ExecuteNonQuery();
                    }
                    // True whenever the statement ran without error, even if no header had this
                    // order number. Failures are rethrown wrapped and not logged.
                    bResult = true;
                }
                catch (Exception e)
                {
                    throw new Exception("Could not update Header", e);
                }
                return bResult;
            }

            public static string GenerateNewInternalOrderNumber()
            {
                // Returned unchanged when the stored procedure gives no row or fails. Failures are
                // only logged, so a caller cannot tell this fallback from a generated number.
                string order = "PO1";

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The command text is the stored procedure's name, and SetCommandType
                        // makes the handler run it as a procedure. Only the first column of the
                        // first row is used.
                        DB.CreateCommand("GenerateNewInternalOrderNumber");

                        DB.SetCommandType(CommandType.StoredProcedure);

                        using (DbDataReader SQLdta = DB.ExecuteReader())
                        {
                            if (SQLdta.Read())
                            {
                                order = DB.SQLGetString(SQLdta, 0);
                            }

                        }

                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                }
                return order;
            }

            /// <summary>
            /// Sets the stamp for when the header has been
            /// posted to the electronic stock reporting.  This ensures
            /// that we never post it twice
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <param name="pESDDatePosted"></param>
            /// <returns></returns>
            public static bool SetESDDatePosted(string pOrderNumber, DateTime pESDDatePosted)
            {
                // Stays false when no header has this order number or when the update fails. That
                // failure is swallowed without logging. Getting the handler happens outside the
                // try, so an error there still throws.
                bool bResult = false;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string sql = @"UPDATE SdlGoodsReceivedHeader SET ESDDatePosted=@ESDDatePosted WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                    try
                    {
                        DB.CreateCommand(sql);
                        DB.AddParameter("@ESDDatePosted", DbType.DateTime, pESDDatePosted, ParameterDirection.Input);
                        bResult = DB.ExecuteNonQuery() > 0;
                    }
                    catch
                    {
                        //no need to do anything here right now
                    }
                }
                return bResult;
            }

            /// <summary>
            /// This method takes an account id
            /// and checks if it has a grv saved to 
            /// the header table 
            /// </summary>
            /// <param name="pAccountID"></param>
            /// <returns>bool</returns> 
            internal static bool HasGRVForAccount(int pAccountID)
            {
                bool bResult = false;
                // The ID is concatenated with ToString. There is no try here, so database errors
                // reach the caller unlogged. The COUNT value is read through SQLGetId and compared
                // with 0.
                string sql = "SELECT COUNT(OrderNumber) FROM SdlGoodsReceivedHeader WHERE SupplierID=" + pAccountID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = DB.ExecuteReader())
                    {
                        if (SQLdta.Read())
                        {
                            bResult = DB.SQLGetId(SQLdta, 0) > 0;
                        }
                    }
                }
                return bResult;
            }

            /// <summary>
            /// This method takes a order number
            /// and removes it from the database
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <returns>bool</returns>
            public static bool DeleteGRVHeader(string pOrderNumber)
            {
                // Deletes only the header row; detail, stock and return rows for the number are
                // not touched here. Returns true when a row was removed, and false when none
                // matched or the delete failed. Failures are only logged.
                bool bResult = false;
                try
                {
                    string sql = "DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, true);

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        bResult = DB.ExecuteNonQuery() > 0;
                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                }
                return bResult;
            }

            /// <summary>
            /// This method takes an order number and returns back all the information
            /// related to it for the header
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <returns>struct HeaderDetails</returns>
            public static GoodsReceivedHeader GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
            {
                // Returned as it is when no row matches or a read fails, with the error only
                // logged. Callers then get defaults: null strings, a null Supplier, and true for
                // InvoiceInclTax and DeliveryIncludeTax.
                GoodsReceivedHeader sHeader = new GoodsReceivedHeader();
                try
                {
                    // The column ordinals used below depend on this SELECT order: 12 is
                    // DeliveryCostInclTax, 13 CurrencyNumber, 15 SupplierContactID and 18
                    // ESDDatePosted. Adding a column in the middle shifts every ordinal after it.
                    string sql =
                    "SELECT OrderNumber,InvoiceNumber,InvoiceTaxPerc,DiscountAmount,SupplierID,VenueAccountNumber" +
                    ",DateTimeReceived,ReceivingUserID,StorageAreaID,DiscountIncTax,DeliveryCost " +
                    ",InvoiceInclTax " +
                    ",DeliveryCostInclTax " +
                    ",CurrencyNumber " +
                    ",ForeignRate " +
                    ",SupplierContactID " +
                    ",SupplierContactTelNo " +
                    ",SupplierContactCellNo " +
                    ",ESDDatePosted " +
                    "FROM SdlGoodsReceivedHeader " +
                    " WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        using (DbDataReader SQLdta = DB.ExecuteReader())
                        {
                            if (SQLdta.Read())
                            {

                                sHeader.OrderNumber = (pCopyGRV ? "" : DB.SQLGetString(SQLdta, 0)); //Does not copy order number if it's a copy grv operation
                                // A stored "?" becomes empty in both cases. Otherwise a copy also
                                // blanks the invoice number, so a copied GRV gets neither the
                                // source's order number nor its invoice number.
                                sHeader.InvoiceNumber = (DB.SQLGetString(SQLdta, 1) == "?" ? "" : (pCopyGRV ? "" : DB.SQLGetString(SQLdta, 1)));
                                // Rounds to two places by formatting and parsing back, so 14.987
                                // becomes 14.99. Both steps use the current culture, so the round
                                // trip is consistent.
                                sHeader.TaxPercentage = Convert.ToDouble(DB.SQLGetDecimal(SQLdta, 2).ToString("0.00"));
                                sHeader.DeliveryIncludeTax = DB.SQLGetBoolean(SQLdta, 12);

                                // Called with the requested order number even for a copy. It opens
                                // a second handler while this reader is still open.
                                double _discounts = getDetailsDiscount(pOrderNumber);
                                double _goodsRcvdDisc = Convert.ToDouble(DB.SQLGetDecimal(SQLdta, 3));
                                // Leaves only the header-level discount. Example: a stored
                                // DiscountAmount of 50, with lines discounted 10 at 15% tax
                                // (11.50) and 5 at 0% (5.00), gives 50 - 16.50 = 33.50.
                                sHeader.SupplierDiscount = _goodsRcvdDisc - _discounts;

                                sHeader.Supplier = new SdlAccount(DB.SQLGetId(SQLdta, 4));
                                sHeader.VenueAccountNumber = DB.SQLGetString(SQLdta, 5) == "?" ? "" : DB.SQLGetString(SQLdta, 5);
                                // A copy is dated now instead of with the source's receive time.
                                sHeader.DeliveryDate = (pCopyGRV ? DateTime.Now : DB.SQLGetDateTime(SQLdta, 6));

                                sHeader.UserID = DB.SQLGetId(SQLdta, 7);
                                sHeader.StorageAreaID = DB.SQLGetId(SQLdta, 8);
                                sHeader.DiscountInclTax = DB.SQLGetBoolean(SQLdta, 9);
                                sHeader.DeliveryCost = DB.SQLGetDecimal(SQLdta, 10);
                                sHeader.InvoiceInclTax = DB.SQLGetBoolean(SQLdta, 11);

                                sHeader.CurrencyNumber = DB.SQLGetId(SQLdta, 13);
                                sHeader.ForeignRate = DB.SQLGetDecimal(SQLdta, 14);

                                //contact stuff
                                GarletorContact GRVContact = new GarletorContact(DB.SQLGetId(SQLdta, 15));
                                sHeader.SupplierContactID = GRVContact.ContactID;
                                // An empty stored number falls back to the contact's work number,
                                // and an empty cell number to the contact's cell number. A
                                // non-empty stored value is always used as it is.
                                sHeader.ContactTel = DB.SQLGetString(SQLdta, 16) == "" ? GRVContact.TelNumberWork : DB.SQLGetString(SQLdta, 16);
                                sHeader.ContactCell = DB.SQLGetString(SQLdta, 17) == "" ? GRVContact.TelNumberCell : DB.SQLGetString(SQLdta, 17);

                                sHeader.ESDDatePosted = DB.SQLGetDateTime(SQLdta, 18);

                            }

                        }
                    }

                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                }

                return sHeader;
            }

            /// <summary>
            /// This method takes an order number
            /// and returns back the total of all the detail discounts
            /// against the order number, including tax
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <returns>double</returns>
            private static double getDetailsDiscount(string pOrderNumber)
            {
                double dbDiscountPrice = 0;
                // The NOLOCK table hint means rows still being written by another transaction can
                // be read.
                string sql = "SELECT Discount, TaxPerc FROM SdlGoodsReceivedDetail (NOLOCK) WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                double dbTaxPercentage = 0;
                double dbDiscount = 0;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = DB.ExecuteReader())
                    {
                        while (SQLdta.Read())
                        {
                            // Each line's discount is rounded to two places first, then tax is
                            // added and the result rounded again. A discount of 10 at 15% adds
                            // 11.50, while at a rate of 0 or below the discount is added
                            // unchanged.
                            dbDiscount = Convert.ToDouble(DB.SQLGetDecimal(SQLdta, 0).ToString("0.00"));
                            dbTaxPercentage = Utils.SQLGetDouble(SQLdta[1]);
                            dbDiscountPrice += ((dbTaxPercentage <= 0) ? dbDiscount : Math.Round(addTax(dbTaxPercentage, dbDiscount), 2));
                        }
                    }
                }
                // The total is rounded once more, so drift from summing doubles does not show in
                // the result.
                return Math.Round(dbDiscountPrice, 2);
            }

            private static double addTax(double pTaxPercentage, double pAmountExcl)
            {

                // Adds a percentage to an amount: 100 at 15 gives 115, and a rate of 0 leaves the
                // amount unchanged. GoodsReceivedDetails has its own copy with the same formula.
                return pAmountExcl * (1 + (pTaxPercentage / 100));
            }

            public static bool IsDupplicateGRVRef(string pOrderNumber)
            {
                bool bDupplicated = false;
                try
                {
                    // True when any header already has this number. A database error is logged and
                    // reported as not duplicated (false).
                    bDupplicated = Utils.CountRows("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false)) > 0;
                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                }
                return bDupplicated;
            }

            public static bool UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
            {
                // The result is overwritten by the detail update, so it tells whether any detail
                // row moved, whatever happened to the header. The stock update's count is ignored.
                // Errors are logged and the value reached so far is returned, and any renames
                // already done stay in place.
                bool bResult = false;
                string sql = "";
                try
                {
                    //Update Header
                    sql = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + Utils.SQLString(pNewOrderNumber, false) + " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        bResult = DB.ExecuteNonQuery() > 0;
                    }

                    //update Details
                    sql = "UPDATE SdlGoodsReceivedDetail SET OrderNumber=" + Utils.SQLString(pNewOrderNumber, false) + " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        bResult = DB.ExecuteNonQuery() > 0;
                    }
                    //update Stock On Hand
                    sql = "UPDATE SdlGoodsOnHand SET OrderNumber=" + Utils.SQLString(pNewOrderNumber, false) + " WHERE OrderNumber=" + Utils.SQLString(pOldOrderNumber, false);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        DB.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                }
                return bResult;

            }


            #endregion
        }

        // -------------------------------
        //  DETAILS
        // -------------------------------           

        /// <summary>
        /// This  class holds all the detail information
        /// for a SdlGoodsReceived occurance
        /// </summary>
        public class GoodsReceivedDetails
        {
            #region structs


            /// <summary>
            /// GetGoodsReceiveTableDetails always uses the same structure
            /// </summary>
            public struct GoodsTableDisplayDetails
            {
                /// <summary>
                /// Set to -1 on rows built by GetNewGRVProducts, where no detail row exists yet;
                /// otherwise this is the stored GoodsID.
                /// </summary>
                public int GoodsID;
                public int ProductID;
                public string ProductName;
                public string ProductDescription;
                public string MeasurementType;
                public string Measurement;
                public double TaxPerc;
                public double UnitsReceived;
                public double UnitsReturned;
                public double UnitsToReturn; //Hidden field for supplier returns processing
                public double UnitPriceExcl;
                public double UnitPriceIncl;
                public double TotalUnits;
                public double TotalExcl;
                public double TotalIncl;
                public double TaxAmount;
                public double DiscountIncl;
                public double DiscountExcl;
                /// <summary>
                /// The total units as text. Only GetNewGRVProducts sets it, to "0".
                /// </summary>
                public string TotalUnitsReceived;
                /// <summary>
                /// Set by GetGoodsReceiveTableDetails when the rounded exclusive and inclusive
                /// totals are equal.
                /// </summary>
                public bool ExclVat;
                public bool Visible;
                /// <summary>
                /// The last purchase price with tax added, filled only by GetNewGRVProducts.
                /// </summary>
                public decimal LastCostPrice;
                public int ProductTypeID;
                public int SubCategoryID;
                /// <summary>
                /// Set to -1 on new-product rows. GetGoodsReceiveTableDetails does not set it, so
                /// it stays 0 there.
                /// </summary>
                public int Index;
            }

            #endregion

            #region functions

            /// <summary>
            /// This method takes a list of details
            /// and inserts them into the 
            /// SdlGoodsReceived table 
            /// </summary>
            /// <param name="pDetails"></param>
            /// <returns>bool</returns>
            public static bool Save(List<Structs.DetailsStruct> pDetails)
            {
                // An empty list returns false without touching the database. A null list throws
                // here.
                if (pDetails.Count <= 0) return false;

                bool bResult = false;
                bool bActionBatch = false;
                string sql = "";
                int goodsID;
                //check if details already exist for this order
                int count = (pDetails[0].OrderNumber != null ? Utils.CountRows("SdlGoodsReceivedDetail", "WHERE OrderNumber=" + Utils.SQLString(pDetails[0].OrderNumber, false)) : 0);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {

                    // Whether the order already has detail rows decides the strategy. With none,
                    // every line goes into one INSERT ... SELECT ... UNION ALL statement. With
                    // some, each line is inserted separately beside the existing rows, which are
                    // neither updated nor removed. Only the first line's OrderNumber is checked,
                    // and a null number counts as zero rows.
                    if (count == 0)
                    {
                        sql = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,TotUnitsReceived" +
                            ",MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID)";

                        foreach (Structs.DetailsStruct dets in pDetails)
                        {
                            // Each line gets its own GoodsID from GarletorSequence, and its
                            // category and subcategory from the cache, before its part of the
                            // statement is built.
                            goodsID = GarletorSequence.GetNextValue("SdlGoodsReceivedDetail");
                            int catID = GarletorCache.GetProductTypeID(dets.ProductID);
                            int subCatID = GarletorCache.getSubCategoryID(dets.ProductID);

                            // Builds one SELECT per line, joined by UNION ALL and placed straight
                            // after the column list. Three lines give INSERT INTO ...
                            // (GoodsID,...,SubCategoryID)SELECT ... UNION ALL SELECT ... UNION ALL
                            // SELECT ..., once the trailing separator is trimmed.
                            sql += "SELECT " + Utils.SQLSetIdStr(goodsID)
                                + "," + Utils.SQLString(dets.OrderNumber, true)
                                + "," + Utils.SQLSetIdStr(dets.ProductID)
                                + "," + dets.UnitsReceived.ToString(CultureInfo.InvariantCulture)
                                + "," + dets.UnitPrice.ToString(CultureInfo.InvariantCulture)
                                + "," + dets.TaxPercentage.ToString(CultureInfo.InvariantCulture)
                                + "," + dets.TotalUnits.ToString(CultureInfo.InvariantCulture)
                                + "," + dets.MeasurementID
                                + "," + dets.TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture)
                                + "," + dets.Discount.ToString(CultureInfo.InvariantCulture)
                                + "," + catID.ToString()
                                + "," + subCatID.ToString()
                                + " UNION ALL ";
                        }

                        //remove the last union
                        sql = sql.Substring(0, sql.Length - 10);

                        // The trim above cuts 10 characters from the trailing " UNION ALL ", which
                        // is 11 characters long, so only its leading space remains.
                        try
                        {
                            DB.CreateCommand(sql);
                            // The whole batch succeeds or fails as one statement. The result is
                            // true when any row was inserted.
                            bResult = DB.ExecuteNonQuery() > 0; //insert all at once                         
                        }

                        catch (Exception e)
                        {
                            // bActionBatch is false throughout this method, so the error is logged
                            // and the method returns bResult, which is false at this point,
                            // instead of throwing.
                            Utils.WriteLog(e, Utils.LogType.db);
                            if (bActionBatch)
                            {
                                throw new Exception("Could not save Details", e);
                            }
                        }

                        return bResult;
                    }
                    else
                    {
                        //Insert the details one at a time
                        for (int i = 0; i < pDetails.Count; i++)
                        {
                            // Each line is a separate statement on the same handler, and bResult
                            // ends up as the outcome of the last insert.
                            goodsID = GarletorSequence.GetNextValue("SdlGoodsReceivedDetail");
                            int catID = GarletorCache.GetProductTypeID(pDetails[i].ProductID);
                            int subCatID = GarletorCache.getSubCategoryID(pDetails[i].ProductID);
                            sql = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,TotUnitsReceived" +
                            ",MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID) VALUES("
                            + Utils.SQLSetIdStr(goodsID)
                            + "," + Utils.SQLString(pDetails[i].OrderNumber, false)
                            + "," + Utils.SQLSetIdStr(pDetails[i].ProductID)
                            + "," + pDetails[i].UnitsReceived.ToString(CultureInfo.InvariantCulture)
                            + "," + pDetails[i].UnitPrice.ToString(CultureInfo.InvariantCulture)
                            + "," + pDetails[i].TaxPercentage.ToString(CultureInfo.InvariantCulture)
                            + "," + pDetails[i].TotalUnits.ToString(CultureInfo.InvariantCulture)
                            + "," + pDetails[i].MeasurementID
                            + "," + pDetails[i].TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture)
                            + "," + pDetails[i].Discount.ToString(CultureInfo.InvariantCulture)
                            + "," + catID.ToString()
                            + "," + subCatID.ToString()
                            + ")";
                            try
                            {
                                DB.CreateCommand(sql);
                                bResult = DB.ExecuteNonQuery() > 0;
                            }
                            catch (Exception e)
                            {
                                // The first failing line ends the loop with false, and the lines
                                // inserted before it remain in place.
                                Utils.WriteLog(e, Utils.LogType.db);
                                if (bActionBatch)
                                {
                                    throw new Exception("Could not update Details", e);
                                }
                                return false;
                            }
                        }
                    }
                }
                return bResult;
            }

            /// <summary>
            /// This method takes a order number and will return back
            /// a list of sructs DetailsStruct that is used when reloading 
            /// a GRV
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <returns>list DetailsStruct </returns>
            public static List<Structs.DetailsStruct> GetGoodsReceivedDetails(string pOrderNumber)
            {
                List<Structs.DetailsStruct> lDetails = new List<Structs.DetailsStruct>();
                // A null or empty order number returns an empty list without running a query.
                if (string.IsNullOrEmpty(pOrderNumber))
                {
                    return lDetails;
                }
                try
                {
                    string sql = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc " +
                    ",TotUnitsReceived,MeasurementID " +
                    ",GoodsID " +
                    ",Discount " +
                    "FROM SdlGoodsReceivedDetail (NOLOCK) WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        using (DbDataReader SQLdta = DB.ExecuteReader())
                        {
                            while (SQLdta.Read())
                            {
                                Structs.DetailsStruct details = new Structs.DetailsStruct();
                                details.ProductID = DB.SQLGetId(SQLdta, 0);
                                // A NULL unit count becomes 0.
                                details.UnitsReceived = (SQLdta.IsDBNull(1) ? 0 : Convert.ToDecimal(SQLdta[1]));
                                details.UnitPrice = DB.SQLGetDecimal(SQLdta, 2);
                                details.TaxPercentage = Utils.SQLGetDouble(SQLdta[3]);
                                details.TotalUnits = DB.SQLGetDecimal(SQLdta, 4);
                                details.MeasurementID = DB.SQLGetId(SQLdta, 5);
                                details.GoodsID = DB.SQLGetId(SQLdta, 6);
                                details.Discount = DB.SQLGetDecimal(SQLdta, 7);

                                lDetails.Add(details);
                            }

                        }
                    }

                }
                catch (Exception e)
                {

                    // Logged and rethrown wrapped, so no partial list is returned.
                    Utils.WriteLog(e, Utils.LogType.db);
                    throw new Exception("Could not get details", e);
                }

                return lDetails;
            }
            /// <summary>
            /// Takes in a list of orderNumbers and returns a generic list of DetailsStruct
            /// objects.
            /// </summary>
            /// <param name="pOrderNumbers"></param>
            /// <returns>List DetailsStruct</returns>
            public static List<Structs.DetailsStruct> LoadGoodsReceivedDetails(List<string> pOrderNumbers)
            {
                List<Structs.DetailsStruct> lDetails = new List<Structs.DetailsStruct>();
                // Null or empty input returns an empty list. Otherwise each order number is bound
                // as its own parameter.
                if (pOrderNumbers == null || pOrderNumbers.Count <= 0)
                {
                    return lDetails;
                }
                try
                {
                    string sql = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc " +
                    ",TotUnitsReceived,MeasurementID " +
                    ",GoodsID " +
                    ",Discount,OrderNumber,NumUnitsReturned,CategoryID,SubCategoryID " +
                    "FROM SdlGoodsReceivedDetail (NOLOCK) WHERE OrderNumber IN ( ";
                    // Builds the IN list from numbered placeholders: three order numbers give "IN
                    // ( @OrderNumber0 , @OrderNumber1 , @OrderNumber2 )". The loop below binds the
                    // values under the same names in the same order.
                    for (int i = 0; i < pOrderNumbers.Count; i++)
                    {
                        if (i > 0) sql += " , ";
                        sql += "@OrderNumber" + i.ToString();
                    }
                    // Sorted by order number so the rows of one GRV come out together.
                    sql += " ) ORDER BY OrderNumber";
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        for (int i = 0; i < pOrderNumbers.Count; i++)
                        {
                            // A null entry is bound as an empty string.
                            DB.AddParameter("@OrderNumber" + i.ToString(), DbType.String, pOrderNumbers[i] ?? string.Empty, ParameterDirection.Input);
                        }
                        using (DbDataReader SQLdta = DB.ExecuteReader())
                        {
                            while (SQLdta.Read())
                            {
                                Structs.DetailsStruct details = new Structs.DetailsStruct();
                                details.ProductID = DB.SQLGetId(SQLdta, 0);
                                details.UnitsReceived = (SQLdta.IsDBNull(1) ? 0 : Convert.ToDecimal(SQLdta[1]));
                                details.UnitPrice = DB.SQLGetDecimal(SQLdta, 2);
                                details.TaxPercentage = Utils.SQLGetDouble(SQLdta[3]);
                                details.TotalUnits = DB.SQLGetDecimal(SQLdta, 4);
                                details.MeasurementID = DB.SQLGetId(SQLdta, 5);
                                details.GoodsID = DB.SQLGetId(SQLdta, 6);
                                details.Discount = DB.SQLGetDecimal(SQLdta, 7);
                                details.OrderNumber = DB.SQLGetString(SQLdta, 8);
                                // Unlike GetGoodsReceivedDetails, this also reads returned units
                                // (with NULL as 0), the order number and both category IDs.
                                details.UnitsReturned = (SQLdta.IsDBNull(9) ? 0 : Convert.ToDecimal(SQLdta[9]));
                                details.CategoryID = DB.SQLGetId(SQLdta, 10);
                                details.SubCategoryID = DB.SQLGetId(SQLdta, 11);

                                lDetails.Add(details);
                            }

                        }
                    }

                }
                catch (Exception e)
                {

                    Utils.WriteLog(e, Utils.LogType.db);
                    throw new Exception("Could not get details", e);
                }

                return lDetails;
            }

            /// <summary>
            /// This method reloads a GRV and places it's details into a structure 
            /// that can be used for convenience with the lvwProducts listView Box
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <param name="pSupplierReturn"></param>
            /// <param name="pCopyGRV"></param>
            /// <returns>list GoodsTableDisplayDetails</returns>
            public static List<GoodsTableDisplayDetails> GetGoodsReceiveTableDetails(string pOrderNumber, bool pSupplierReturn, bool pCopyGRV)
            {
                List<GoodsTableDisplayDetails> lDetails = new List<GoodsTableDisplayDetails>();
                try
                {
                    string sql;
                    if (!pSupplierReturn)
                    {
                        sql = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc " +
                            ",TotUnitsReceived,MeasurementID " +
                            ",GoodsID " +
                            ",NumUnitsReturned " +
                            ",Discount " +
                            "FROM SdlGoodsReceivedDetail " +
                            "WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);


                    }
                    else
                    {
                        sql = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc " +
                        ",TotUnitsReceived,MeasurementID " +
                        ",GoodsID " +
                        ",NumUnitsReturned " +
                        ",Discount " +
                        "FROM SdlGoodsReceivedDetail " +
                        "WHERE OrderNumber=" + Utils.SQLString(pOrderNumber, false);
                    }

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        using (DbDataReader SQLdta = DB.ExecuteReader())
                        {
                            while (SQLdta.Read())
                            {
                                GoodsTableDisplayDetails details = new GoodsTableDisplayDetails();
                                details.ProductID = DB.SQLGetId(SQLdta, 0);
                                details.ProductName = GarletorCache.GetProduct(details.ProductID).Name;
                                details.ProductDescription = GarletorCache.GetProduct(details.ProductID).Description;
                                // Volume products show "ml" with the volume name for the stored
                                // MeasurementID, or "Litre" when that ID is 0 or less. Weight
                                // products show "mg" with a weight name, or "Kilogram". All other
                                // products show "Units" for both fields.
                                switch (GarletorCache.GetProductMeasurementType(details.ProductID))
                                {
                                    case Enums.MeasurementTypes.Volume:
                                        details.MeasurementType = "ml";
                                        details.Measurement = (DB.SQLGetId(SQLdta, 5) > 0) ? GarletorCache.ProductVolumes.Find(delegate(ProductVolume PV) { return PV.VolumeID == DB.SQLGetId(SQLdta, 5); }).Name : "Litre";

                                        break;
                                    case Enums.MeasurementTypes.Weight:
                                        details.MeasurementType = "mg";
                                        details.Measurement = (DB.SQLGetId(SQLdta, 5) > 0) ? GarletorCache.ProductWeights.Find(delegate(ProductWeight PW) { return PW.WeightID == DB.SQLGetId(SQLdta, 5); }).Name : "Kilogram";
                                        break;
                                    default:
                                        details.MeasurementType = "Units";
                                        details.Measurement = "Units";
                                        break;
                                }

                                double _dbTaxedPerc = Utils.SQLGetDouble(SQLdta[3]);
                                double _dbUnitsRcvd = (SQLdta.IsDBNull(1) ? 0 : Utils.SQLGetDouble(SQLdta[1]));
                                // A copy starts with no units returned, so its totals use the full
                                // received quantity.
                                double _dbUnitsReturned = (pCopyGRV ? 0 : Utils.SQLGetDouble(SQLdta[7]));

                                double _dbDiscountExcl = (SQLdta.IsDBNull(8) ? 0 : Utils.SQLGetDouble(SQLdta[8]));
                                double _dbDiscountIncl = addTax(_dbTaxedPerc, _dbDiscountExcl);

                                // Adds the line discount back per unit: a UnitPrice of 9 with a
                                // discount of 10 over 10 units received gives 9 + 1 = 10
                                // exclusive. When zero units were received nothing is added, which
                                // avoids dividing by zero.
                                double _dbUnitPriceExcl = Utils.SQLGetDouble(SQLdta[2]) + (_dbUnitsRcvd != 0 ? _dbDiscountExcl / _dbUnitsRcvd : 0);
                                double _dbUnitPriceIncl = addTax(_dbTaxedPerc, _dbUnitPriceExcl);

                                // Totals use only the units still kept. With 10 received, 2
                                // returned and a price of 10 exclusive, the total is 80 exclusive;
                                // at 15% tax that is 92 inclusive and 12 tax.
                                double _dbTotalExcl = (_dbUnitsRcvd - _dbUnitsReturned) * _dbUnitPriceExcl;
                                double _dbTotalIncl = _dbTotalExcl * (1 + (_dbTaxedPerc / 100));
                                double _dbTaxAmount = _dbTotalIncl - _dbTotalExcl;

                                details.TaxPerc = _dbTaxedPerc;
                                details.UnitsReceived = _dbUnitsRcvd;
                                details.UnitsReturned = _dbUnitsReturned;
                                details.UnitPriceExcl = _dbUnitPriceExcl;
                                details.UnitPriceIncl = _dbUnitPriceIncl;
                                details.TotalUnits = (SQLdta.IsDBNull(4) ? 0 : Utils.SQLGetDouble(SQLdta[4]));
                                // Totals are rounded by formatting to two places and parsing back.
                                // The unit price and discount fields keep full precision.
                                details.TotalExcl = Convert.ToDouble(_dbTotalExcl.ToString("0.00"));
                                details.TotalIncl = Convert.ToDouble(_dbTotalIncl.ToString("0.00"));
                                // The rounded totals match when the tax rate is 0, when no units
                                // are kept, or when the tax rounds away to nothing.
                                if (details.TotalExcl == details.TotalIncl)
                                {
                                    details.ExclVat = true;
                                }
                                else
                                {
                                    details.ExclVat = false;
                                }
                                details.TaxAmount = Convert.ToDouble(_dbTaxAmount.ToString("0.00"));
                                details.GoodsID = DB.SQLGetId(SQLdta, 6);
                                details.DiscountExcl = _dbDiscountExcl;
                                details.DiscountIncl = _dbDiscountIncl;
                                lDetails.Add(details);
                            }
                        }
                    }

                }
                catch (Exception e)
                {

                    // Errors are rethrown wrapped with the order number in the message and are not
                    // logged.
                    throw new Exception("Could not get goods receive details for order number:" + pOrderNumber, e);
                }


                return lDetails;
            }

            /// <summary>
            /// This method takes an ordernumber and determines if any of the products in
            /// the GRV have been consumed
            /// </summary>
            /// <param name="pOrderNumber"></param>
            /// <returns>bool</returns>
            public static bool GRVHasConsumed(string pOrderNumber)
            {
                int result = 0;

                try
                {
                    // Counts lines whose total received differs from their goods on hand. Under
                    // SQL comparison rules, a NULL in either column does not count. Errors are
                    // logged and rethrown wrapped.
                    result = Utils.CountRows("SdlGoodsReceivedDetail", "WHERE TotUnitsReceived <> GoodsOnHand AND OrderNumber = " + Utils.SQLString(pOrderNumber, false));
                }
                catch (Exception e)
                {
                    Utils.WriteLog(e, Utils.LogType.db);
                    throw new Exception("Could not check if grv stock was consumed", e);
                }


                return (result > 0);

            }
            /// <summary>
            /// Grabs the active purchasable products that can be added
            /// to the GRV list, with their last cost price
            /// </summary>
            /// <returns></returns>
            public static List<GoodsTableDisplayDetails> GetNewGRVProducts(double pTaxPercentage)
            {

                List<GoodsTableDisplayDetails> lDetails = new List<GoodsTableDisplayDetails>();
                try
                {
                    // One struct is reused for every product. Because it is a value type, each Add
                    // stores a copy, and every field is reassigned for each product, so no values
                    // carry over between rows.
                    GoodsTableDisplayDetails details = new GoodsTableDisplayDetails();

                    // Walks every cached product and keeps only those that are active, can be
                    // purchased, are not small products and not recipes, have a product type ID of
                    // 1000 or more, and whose product type is NonAccommodation.
                    foreach (SdhProduct product in GarletorCache.Products)
                    {
                        //Dont care about accommodation items here as we will NEVER buy them from GRV
                        if (product.IsActive &&
                            product.CanBePurchased &&
                            !product.IsSmallProduct &&
                            !product.IsRecipe &&
                            product.ProductTypeID >= 1000 && //forcing no addons etc

                            GarletorCache.GetProductType(product.ProductTypeID).ProductTypeType == Enums.ProductTypeTypes.NonAccommodation
                            )
                        {
                            //Does not have to be stocked
                            decimal productLastPrice = SdhProduct.GetProductLastPrice(product.ProductID); //Base cost price is last grv price

                            // GoodsID and Index are set to -1 here, unlike rows loaded from a
                            // stored GRV.
                            details.GoodsID = -1;
                            details.ProductID = product.ProductID;
                            details.ProductName = product.Name;
                            details.ProductDescription = product.Description;
                            details.MeasurementType = "";
                            details.Measurement = "";
                            details.TaxPerc = pTaxPercentage;
                            details.UnitsReceived = 0.0;
                            details.UnitsReturned = 0.0;
                            details.UnitsToReturn = 0.0;
                            details.UnitPriceExcl = 0.0;
                            details.UnitPriceIncl = 0.0;
                            details.TotalUnits = 0.0;
                            details.TotalUnitsReceived = "0";
                            details.TotalExcl = 0.0;
                            details.TotalIncl = 0.0;
                            details.TaxAmount = 0.0;
                            details.DiscountIncl = 0.0;
                            details.DiscountExcl = 0.0;
                            details.ExclVat = false;
                            details.Visible = true;
                            // The last price plus tax at the rate passed in: a last price of 20 at
                            // 15 gives 23. The same rate goes into TaxPerc.
                            details.LastCostPrice = Convert.ToDecimal(addTax(pTaxPercentage, Convert.ToDouble(productLastPrice))); //Set the last cost price
                            details.ProductTypeID = GarletorCache.GetProductTypeID(product.ProductID);
                            details.SubCategoryID = SdhProducts.GetProductSubCategory(product.ProductID);
                            details.Index = -1;

                            // Unknown measurement types show "Units". Volume and weight types show
                            // the cached measurement string with "ml" or "mg", and "Unspecified"
                            // is replaced with a prompt. Any other type ID keeps the empty strings
                            // set above.
                            switch (product.MeasurementTypeID)
                            {
                                case (int)Enums.MeasurementTypes.Unknown:
                                    details.Measurement = "Units";
                                    details.MeasurementType = "Units";
                                    break;
                                case (int)Enums.MeasurementTypes.Volume:
                                    details.Measurement = GarletorCache.GetProductMeasurementString(product);
                                    details.MeasurementType = "ml";
                                    if (details.Measurement == "Unspecified")
                                    {
                                        details.Measurement = "Enter in Litre";
                                    }
                                    break;
                                case (int)Enums.MeasurementTypes.Weight:
                                    details.Measurement = GarletorCache.GetProductMeasurementString(product);
                                    details.MeasurementType = "mg";
                                    if (details.Measurement == "Unspecified")
                                    {
                                        details.Measurement = "Enter in KG";
                                    }
                                    break;
                            }

                            lDetails.Add(details);//show on grv
                        }
                    }


                }
                catch (Exception e)
                {
                    // Errors are rethrown wrapped without logging, and no partial list is
                    // returned.
                    throw new Exception("Could not get new grv products!", e);
                }

                return lDetails;

            }

            private static double addTax(double pTaxPercentage, double pAmountExcl)
            {
                return pAmountExcl * (1 + (pTaxPercentage / 100));
            }

            #endregion
        }

        // -------------------------------
        //  GOODS RETURNED
        // -------------------------------           
        /// <summary>
        /// This class holds all the information
        /// for a SdlGoodsReceived voucher when goods are 
        /// returned 
        /// </summary>
        public class GoodsReturnedDetails
        {
            /// <summary>
            /// this method takes in a list of GoodsReturnDetailsStruct
            /// and inserts them into the SdlGoodsReturned table
            /// </summary>
            /// <param name="pDetails"></param>
            /// <returns>bool</returns>
            public static bool Save(List<Structs.GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
            {
                // An empty list returns false. A null list throws here.
                if (pDetails.Count <= 0) return false;

                bool bResult = false;
                string sql = "";
                List<string> productsReturning = new List<string>();
                for (int i = 0; i < pDetails.Count; i++)
                {
                    // Each line is handled in full before the next. Its return row is inserted
                    // first, and only if that row went in is NumUnitsReturned raised on the
                    // received line, the line noted for the activity log, and stock adjusted.
                    sql = "INSERT INTO SdlGoodsReturnedDetail (ReturnID,GoodsID,OrderNumber,ProductID,NumUnitsReturned,UnitPrice,TaxPerc,TotUnitsReturned,MeasurementID" +
                               ",GoodsOnHand,DateReturned,StorageAreaID) VALUES("
                                + Utils.SQLSetIdStr(GarletorSequence.GetNextValue("SdlGoodsReturnedDetail"))
                                + "," + pDetails[i].GoodsID
                                + ",@OrderNumber"
                                + "," + pDetails[i].ProductID
                                + "," + pDetails[i].UnitsReturned.ToString(CultureInfo.InvariantCulture)
                                + "," + pDetails[i].UnitPrice.ToString(CultureInfo.InvariantCulture)
                                + "," + pDetails[i].TaxPercentage.ToString(CultureInfo.InvariantCulture)
                                + "," + pDetails[i].TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture)
                                + "," + pDetails[i].MeasurementID
                                + "," + pDetails[i].TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture)
                                + ",@Date,"
                                + Utils.SQLSetIdStr(pDetails[i].StorageAreaID)
                                + ")";

                    try
                    {
                        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                        {
                            DB.CreateCommand(sql);
                            // The order number and date are bound as parameters. The date is the
                            // moment of saving, not a value from the line.
                            DB.AddParameter("@OrderNumber", DbType.String, pDetails[i].OrderNumber ?? string.Empty, ParameterDirection.Input);
                            DB.AddParameter("@Date", DbType.DateTime, DateTime.Now, ParameterDirection.Input);
                            if (DB.ExecuteNonQuery() > 0)
                            {
                                // Adds this line's returned units to the received line found by
                                // GoodsID, with a NULL count taken as 0: 3 already returned plus 2
                                // gives 5.
                                DB.CreateCommand("UPDATE SdlGoodsReceivedDetail SET NumUnitsReturned = (ISNULL(NumUnitsReturned,0) + " + pDetails[i].UnitsReturned.ToString(CultureInfo.InvariantCulture) + ") WHERE GoodsID = " + pDetails[i].GoodsID);
                                DB.ExecuteNonQuery();

                                // Each entry is the product name followed by " (", the units, "
                                // units - ", the storage area name and ")".
                                productsReturning.Add(SdhProducts.GetProductName(pDetails[i].ProductID) + " (" + pDetails[i].UnitsReturned + " units - " + GarletorCache.GetStorageAreaName(pDetails[i].StorageAreaID) + ")");
                                updateStockOnHand(pDetails[i].OrderNumber, pDetails[i].ProductID, pDetails[i].StorageAreaID, pDetails[i].UnitsReturned, pDetails[i].UnitPrice, pActiveUserID);
                                bResult = true;
                            }
                        }
                    }

                    catch (Exception e)
                    {
                        Utils.WriteLog(e, Utils.LogType.db);
                        // Any failure stops the loop and is logged and rethrown wrapped. Lines
                        // already processed keep their rows and stock changes, and no activity
                        // entry is written.
                        throw new Exception("Could Insert Goods Returned", e);
                    }

                }
                //add to activity log
                if (bResult)
                {
                    // Written once, only if at least one return row went in, and under the first
                    // line's order number.
                    writeLog(pDetails[0].OrderNumber, productsReturning, pActiveUserID);
                }

                return bResult;
            }

            static void writeLog(string pOrderNumber, List<string> pProductsReturning, int pActiveUserID)
            {
                // Entries are joined with '\n', then every '\n' becomes ',', so two entries A and
                // B read "A,B," with a trailing comma. The order number is trimmed and
                // upper-cased.
                string products = string.Empty;
                foreach (string returning in pProductsReturning)
                {
                    products += returning + "\n";
                }

                //add log
                GarletorActivityLog.AddActivity("Goods Returned for Supplier Ref Number : " + pOrderNumber.Trim().ToUpper() + ", Products : " + products.Replace('\n', ','), Enums.ActivityCategory.Stock, -1, pActiveUserID);
            }

            private static void updateStockOnHand(string pOrderNumber, int pProductID, int pStorageAreaID, decimal pUnitsReturned, decimal pUnitPrice, int pActiveUserID)
            {

                // Returns without changing stock when the product ID is 0 or less, when the
                // product cannot be loaded or has a ProductID of 0 or less, or when it is not a
                // stock item.
                if (pProductID <= 0)
                {
                    return;
                }

                SdhProduct product = SdhProducts.GetProduct(pProductID);

                if (product == null || product.ProductID <= 0)
                {
                    return;
                }

                // Only stock items reach the call below. It passes the returned units first
                // negated and then positive, with the unit price and order number, for the line's
                // storage area.
                if (!product.IsStockItem)
                {
                    return;
                }


                //update stock on hands
                SdhProduct.UpdateStockOnHand(pProductID, pStorageAreaID, (pUnitsReturned * -1), pUnitsReturned, false, pActiveUserID, pUnitPrice, pOrderNumber, "", -1);

            }
        }

        /// <summary>
        /// This struct holds a single row
        /// of the goods received list
        /// </summary>
        public struct GoodsReceivedListDetails
        {
            /// <summary>
            /// Unique within a list built by GetGoodsReceivedList.
            /// </summary>
            public string OrderNumber;
            public DateTime DateReceived;
            public int AccountID;
            public string AccountName;
            /// <summary>
            /// Empty when the stored invoice number is "?".
            /// </summary>
            public string InvoiceNumber;
            public decimal InvoiceAmount;
            public int UserID;
            public string UserName;
            /// <summary>
            /// True when the order has at least one row in SdlGoodsReturnedDetail.
            /// </summary>
            public bool IsReturned;
        }
    }
}

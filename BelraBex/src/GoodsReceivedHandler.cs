/*
 * Saves one goods-received record in a single database transaction. The request is validated, a
 * header row is updated or inserted, detail rows are inserted, and then each stock item's
 * goods-on-hand row is inserted with its quantity scaled to the product's stock unit. After each
 * of those rows, the stock-on-hand recalculation procedure runs for that product and storage area.
 * Each section either rolls back the shared transaction and returns a failed response, or rolls
 * back and rethrows a wrapped exception; the commit happens only after all three sections succeed.
 * Purchase-order follow-up work runs only after the commit.
 */
using SBase;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using BelraBex;
using DatabaseHandlers;
using Db = DatabaseHandlers.DatabaseHandler;

namespace BelraBex
{
    /// <summary>
    /// Holds no state; its static entry point takes everything it needs in one
    /// GoodsReceivedOnHandData value passed by value.
    /// </summary>
    public class GoodsReceivedHandler
    {

        //--------------------------------------------------------------------------
        public static Structs.ResponseStruct SaveGoodsReceivedOnHand(GoodsReceivedOnHandData pGoodsReceivedData)
        {
            // The response starts as success with ID -1; nothing below assigns ID, so callers
            // always get -1 there, and the other fields change only on failure or on
            // purchase-order conversion.
            Structs.ResponseStruct iResponse = new Structs.ResponseStruct();
            // Declared outside the try so the outer catch can still reach a transaction that has
            // not completed.
            System.Data.Common.DbTransaction tranSP = null;

            try
            {
                iResponse.ID = -1;
                iResponse.Result = true;
                iResponse.CaptionText = "Success";
                iResponse.MessageText = "Goods Received Saved Successfully";

                // Validation sets Result to false first and back to true only when every check
                // passes, so a failed check returns its caption and message before any database
                // connection is opened.
                validateSaveData(pGoodsReceivedData, ref iResponse);
                if (!iResponse.Result)
                {
                    return iResponse;
                }

                // The handler is disposed when the using block ends, whether by commit, early
                // return or exception.
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Header, detail and goods-on-hand commands are all created against this one
                    // transaction, so a rollback in any section also discards what earlier
                    // sections wrote.
                    tranSP = DB.BeginTransaction();

                    //Saving Header -----------------------------------------
                    try
                    {
                        string SQL = "";

                        // Updates when a header row already exists for the request's OrderNumber,
                        // or when that number equals Header.OrderNumber; otherwise inserts. The
                        // WHERE uses the request's OrderNumber while SET writes
                        // Header.OrderNumber, so passing OrderNumber A with Header.OrderNumber B
                        // moves the stored header from A to B.
                        if (Utils.CountRows("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + Utils.SQLString(pGoodsReceivedData.OrderNumber)) > 0 || (pGoodsReceivedData.OrderNumber == pGoodsReceivedData.Header.OrderNumber))
                        {
                            // Decimals are formatted with the invariant culture so the SQL always
                            // gets a dot separator, e.g. 15.5 rather than 15,5. The UPDATE leaves
                            // DateTimeReceived as it was; only the INSERT writes it.
                            SQL = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + Utils.SQLString(pGoodsReceivedData.Header.OrderNumber) +
                                  ",InvoiceNumber=" + Utils.SQLString(pGoodsReceivedData.Header.InvoiceNumber, true) +
                                  ",SupplierID=" + Utils.SQLSetIdStr(pGoodsReceivedData.Header.Supplier.accountID) +
                                  ",VenueAccountNumber=" + Utils.SQLString(pGoodsReceivedData.Header.VenueAccountNumber) +
                                  ",ReceivingUserID=" + Utils.SQLSetIdStr(pGoodsReceivedData.Header.UserID) +
                                  ",StorageAreaID=" + Utils.SQLSetIdStr(pGoodsReceivedData.Header.StorageAreaID) +
                                  ",InvoiceTaxPerc=" + pGoodsReceivedData.Header.TaxPercentage.ToString(CultureInfo.InvariantCulture) +
                                  ",DiscountAmount=" + pGoodsReceivedData.Header.SupplierDiscount.ToString(CultureInfo.InvariantCulture) +
                                  ",DiscountIncTax=" + Db.SQLBoolean(pGoodsReceivedData.Header.DiscountInclTax) +
                                  ",DeliveryCost=" + pGoodsReceivedData.Header.DeliveryCost.ToString(CultureInfo.InvariantCulture) +
                                  ",InvoiceInclTax=" + Db.SQLBoolean(pGoodsReceivedData.Header.InvoiceInclTax) +
                                  ",DeliveryCostInclTax=" + Db.SQLBoolean(pGoodsReceivedData.Header.DeliveryIncludeTax) +
                                  ",DeliveryCostTaxAmount=" + pGoodsReceivedData.Header.DeliveryTaxAmount.ToString(CultureInfo.InvariantCulture) +
                                  ",CurrencyNumber=" + Utils.SQLSetIdStr(pGoodsReceivedData.Header.CurrencyNumber) +
                                  ",ForeignRate=" + pGoodsReceivedData.Header.ForeignRate.ToString(CultureInfo.InvariantCulture) +
                                  ",SupplierContactID=" + Utils.SQLSetIdStr(pGoodsReceivedData.Header.SupplierContactID) +
                                  ",SupplierContactTelNo=" + Utils.SQLString(pGoodsReceivedData.Header.ContactTel, true) +
                                  ",SupplierContactCellNo=" + Utils.SQLString(pGoodsReceivedData.Header.ContactCell, true) +
                                  " WHERE OrderNumber=" + Utils.SQLString(pGoodsReceivedData.OrderNumber);
                        }
                        else
                        {
                            GarletorContact iSupplierContact = new GarletorContact(pGoodsReceivedData.Header.Supplier.defaultContactID);
                            // The new header key is taken from GarletorSequence for this table
                            // name, and DateTimeReceived is filled from the @Date parameter bound
                            // below.
                            SQL = "INSERT INTO SdlGoodsReceivedHeader (GoodsReceivedHeaderID,OrderNumber,InvoiceNumber,SupplierID,VenueAccountNumber,DateTimeReceived,ReceivingUserID,StorageAreaID,InvoiceTaxPerc,DiscountAmount,DiscountIncTax,DeliveryCost,InvoiceInclTax,DeliveryCostInclTax,DeliveryCostTaxAmount,CurrencyNumber,ForeignRate,SupplierContactID,SupplierContactTelNo,SupplierContactCellNo) " +
                                  " VALUES (" + GarletorSequence.GetNextValue("SdlGoodsReceivedHeader") + "," +
                                                Utils.SQLString(pGoodsReceivedData.Header.OrderNumber) + "," +
                                                Utils.SQLString(pGoodsReceivedData.Header.InvoiceNumber, true) + "," +
                                                Utils.SQLSetIdStr(pGoodsReceivedData.Header.Supplier.accountID) + "," +
                                                Utils.SQLString(pGoodsReceivedData.Header.VenueAccountNumber) + "," +
                                                "@Date," +
                                                Utils.SQLSetIdStr(pGoodsReceivedData.Header.UserID) + "," +
                                                Utils.SQLSetIdStr(pGoodsReceivedData.Header.StorageAreaID) + "," +
                                                pGoodsReceivedData.Header.TaxPercentage.ToString(CultureInfo.InvariantCulture) + "," +
                                                pGoodsReceivedData.Header.SupplierDiscount.ToString(CultureInfo.InvariantCulture) + "," +
                                                Db.SQLBoolean(pGoodsReceivedData.Header.DiscountInclTax) + "," +
                                                pGoodsReceivedData.Header.DeliveryCost.ToString(CultureInfo.InvariantCulture) + "," +
                                                Db.SQLBoolean(pGoodsReceivedData.Header.InvoiceInclTax) + "," +
                                                Db.SQLBoolean(pGoodsReceivedData.Header.DeliveryIncludeTax) + "," +
                                                pGoodsReceivedData.Header.DeliveryTaxAmount.ToString(CultureInfo.InvariantCulture) + "," +
                                                Utils.SQLSetIdStr(pGoodsReceivedData.Header.CurrencyNumber) + "," +
                                                pGoodsReceivedData.Header.ForeignRate.ToString(CultureInfo.InvariantCulture) + "," +
                                                Utils.SQLSetIdStr(pGoodsReceivedData.Header.SupplierContactID) + "," +
                                                Utils.SQLString(pGoodsReceivedData.Header.ContactTel, true) + "," +
                                                Utils.SQLString(pGoodsReceivedData.Header.ContactCell, true) + ")";
                        }

                        DB.CreateCommand(SQL, tranSP);
                        // @Date is added for both branches, but only the INSERT text references
                        // it, carrying Header.DeliveryDate as the received date-time.
                        DB.AddParameter("@Date", System.Data.DbType.DateTime, pGoodsReceivedData.Header.DeliveryDate, System.Data.ParameterDirection.Input);
                        // Zero affected rows counts as failure. For example, if UPDATE was chosen
                        // only because OrderNumber equals Header.OrderNumber while no row exists
                        // yet, the save stops here with the header message.
                        iResponse.Result = DB.ExecuteNonQuery() > 0;

                        if (!iResponse.Result)
                        {
                            iResponse.CaptionText = "Error saving goods received";
                            iResponse.MessageText = "Could not save goods received header";
                            if (tranSP != null)
                            {
                                tranSP.Rollback();
                            }
                            return iResponse;
                        }

                    }
                    catch (Exception iEx)
                    {
                        // Rolls back, logs and rethrows wrapped; the outer catch then receives
                        // this exception with the transaction already finished.
                        if (tranSP != null)
                        {
                            tranSP.Rollback();
                        }
                        Utils.WriteLog("Could not save GRV header" + iEx, Utils.LogType.Exception);
                        throw new Exception("Could not save GRV header", iEx);
                    }

                    //Saving Details -----------------------------------------
                    try
                    {
                        string SQL = "";
                        // Only the first detail line decides the path. Details[0] exists because
                        // validation rejects an empty list. A null OrderNumber there counts as
                        // zero existing rows. With no existing detail rows for that order, all
                        // lines are written in one statement; otherwise each line is inserted
                        // separately. Neither path removes rows already stored.
                        if ((pGoodsReceivedData.Details[0].OrderNumber == null ? 0 : Utils.CountRows("SdlGoodsReceivedDetail", "WHERE OrderNumber=" + Utils.SQLString(pGoodsReceivedData.Details[0].OrderNumber))) == 0)
                        {
                            // Builds one INSERT ... SELECT v1 UNION ALL SELECT v2 ... statement
                            // with one SELECT per detail line, so the whole list is written in a
                            // single command.
                            SQL = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID)";

                            foreach (BelraBex.Structs.DetailsStruct iDetail in pGoodsReceivedData.Details)
                            {
                                // Each line takes its own sequence value, and its category and
                                // subcategory come from GarletorCache by product ID rather than
                                // from the request.
                                int newGoodsReceivedID = GarletorSequence.GetNextValue("SdlGoodsReceivedDetail");
                                int iCategoryID = GarletorCache.GetProductTypeID(iDetail.ProductID);
                                int iSubCategoryID = GarletorCache.getSubCategoryID(iDetail.ProductID);
                                SQL += "SELECT " + Utils.SQLSetIdStr(newGoodsReceivedID) + "," + Utils.SQLString(iDetail.OrderNumber, true)
                                    + "," + Utils.SQLSetIdStr(iDetail.ProductID)
                                    + "," + iDetail.UnitsReceived.ToString(CultureInfo.InvariantCulture) + "," + iDetail.UnitPrice.ToString(CultureInfo.InvariantCulture) + "," + iDetail.TaxPercentage.ToString(CultureInfo.InvariantCulture)
                                    + "," + iDetail.TotalUnits.ToString(CultureInfo.InvariantCulture) + "," + iDetail.MeasurementID + "," + iDetail.TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture)
                                    + "," + iDetail.Discount.ToString(CultureInfo.InvariantCulture) + "," + iCategoryID + "," + iSubCategoryID + " UNION ALL ";
                            }
                            // Removes the last 10 characters, which is the final separator minus
                            // its leading space. For two lines, "SELECT a UNION ALL SELECT b UNION
                            // ALL " becomes "SELECT a UNION ALL SELECT b ".
                            SQL = SQL.Substring(0, SQL.Length - 10);

                            DB.CreateCommand(SQL, tranSP);
                            // The batched insert reports the total number of rows inserted, so any
                            // positive count is taken as success for the whole list.
                            iResponse.Result = DB.ExecuteNonQuery() > 0;

                            if (!iResponse.Result)
                            {
                                iResponse.CaptionText = "Error saving goods received";
                                iResponse.MessageText = "Could not save goods received details";
                                if (tranSP != null)
                                {
                                    tranSP.Rollback();
                                }
                                return iResponse;
                            }
                        }
                        else
                        {
                            // Row-by-row path: each line is its own INSERT ... VALUES, and the
                            // first line affecting no rows rolls back everything written in the
                            // transaction so far, including the header.
                            for (int i = 0; i < pGoodsReceivedData.Details.Count; i++)
                            {
                                int newGoodsReceivedID = GarletorSequence.GetNextValue("SdlGoodsReceivedDetail");
                                int iCategoryID = GarletorCache.GetProductTypeID(pGoodsReceivedData.Details[i].ProductID);
                                int iSubCategoryID = GarletorCache.getSubCategoryID(pGoodsReceivedData.Details[i].ProductID);
                                SQL = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID) " +
                                      "VALUES(" + Utils.SQLSetIdStr(newGoodsReceivedID) + "," + Utils.SQLString(pGoodsReceivedData.Details[i].OrderNumber) + "," + Utils.SQLSetIdStr(pGoodsReceivedData.Details[i].ProductID)
                                      + "," + pGoodsReceivedData.Details[i].UnitsReceived.ToString(CultureInfo.InvariantCulture) + "," + pGoodsReceivedData.Details[i].UnitPrice.ToString(CultureInfo.InvariantCulture) + "," + pGoodsReceivedData.Details[i].TaxPercentage.ToString(CultureInfo.InvariantCulture)
                                      + "," + pGoodsReceivedData.Details[i].TotalUnits.ToString(CultureInfo.InvariantCulture) + "," + pGoodsReceivedData.Details[i].MeasurementID + "," + pGoodsReceivedData.Details[i].TotalGoodsOnHand.ToString(CultureInfo.InvariantCulture) + "," + pGoodsReceivedData.Details[i].Discount.ToString(CultureInfo.InvariantCulture) + "," + iCategoryID + "," + iSubCategoryID + ")";

                                DB.CreateCommand(SQL, tranSP);
                                iResponse.Result = DB.ExecuteNonQuery() > 0;

                                if (!iResponse.Result)
                                {
                                    iResponse.CaptionText = "Error saving goods received";
                                    iResponse.MessageText = "Could not save goods received details";
                                    if (tranSP != null)
                                    {
                                        tranSP.Rollback();
                                    }
                                    return iResponse;
                                }
                            }
                        }

                        //Do Cost Price
                        if ((iResponse.Result) && (pGoodsReceivedData.SaveProdCostPrice))
                        {
                            GoodsReceived.UpdateGRVProductCostPrices(pGoodsReceivedData.Details);
                        }
                    }
                    catch (Exception iEx)
                    {
                        if (tranSP != null)
                        {
                            tranSP.Rollback();
                        }
                        Utils.WriteLog("Could not save GRV details" + iEx, Utils.LogType.Exception);
                        throw new Exception("Could not save GRV details", iEx);
                    }

                    //Goods on Hand -----------------------------------------
                    decimal ItemTotUnitsReceived = 0;
                    try
                    {
                        // Goods-on-hand rows are handled separately from Details; products that
                        // are not stock items get neither a row nor a recalculation.
                        foreach (GoodsOnHand goh in pGoodsReceivedData.GoodsOnHand)
                        {
                            SdhProduct iProduct = SdhProducts.GetProduct(goh.ProductID);
                            if (iProduct.IsStockItem)
                            {
                                int newGoodsOnHandID = GarletorSequence.GetNextValue("SdlGoodsOnHand");

                                // Scales UnitsReceived in place on the caller's GoodsOnHand
                                // object, so the caller's list holds the converted quantity after
                                // the call. Bulk weight or liquid products are stored per gram or
                                // millilitre, so 2.5 received becomes 2500. Bulk products of other
                                // measurement types are left as received.
                                if (iProduct.IsBulkProduct)
                                {
                                    //Case UOM for Bulk Stock - For Bulk Stock the cost price is per gram or millilitres
                                    if (iProduct.MeasurementTypeID == (int)Enums.ProductMeasurementType.Weight)
                                    {
                                        goh.UnitsReceived = goh.UnitsReceived * 1000;  //Kg          
                                    }
                                    else if (iProduct.MeasurementTypeID == (int)Enums.ProductMeasurementType.Liquids)
                                    {
                                        goh.UnitsReceived = goh.UnitsReceived * 1000; //Litre
                                    }
                                }
                                else
                                {
                                    // Non-bulk weight or liquid products with a positive
                                    // SalesQuantity are multiplied by it, so 4 units with
                                    // SalesQuantity 750 become 3000. A SalesQuantity of zero or
                                    // less leaves the quantity unchanged.
                                    if (iProduct.SalesQuantity > 0)
                                    {
                                        if ((iProduct.MeasurementTypeID == (int)Enums.ProductMeasurementType.Weight) || (iProduct.MeasurementTypeID == (int)Enums.ProductMeasurementType.Liquids))
                                        {
                                            goh.UnitsReceived = goh.UnitsReceived * iProduct.SalesQuantity; //StockItem           
                                        }
                                    }
                                }

                                // BalanceAvail gets the absolute value of the scaled quantity. A
                                // receipt of -5 is written with NumUnitsReceived -5 and
                                // BalanceAvail 5. The variable is reassigned for each item.
                                ItemTotUnitsReceived = goh.UnitsReceived;
                                if (ItemTotUnitsReceived < 0)
                                {
                                    ItemTotUnitsReceived = ItemTotUnitsReceived * -1;
                                }

                                // Quantities, prices and tax use the invariant culture;
                                // ReceivingUserID is appended as the plain integer.
                                string SQL = "INSERT INTO SdlGoodsOnHand (GoodsID,OrderNumber,ProductID,StorageAreaID,NumUnitsReceived,UnitPrice,TaxPerc,DateTimeReceived,ReceivingUserID,BalanceAvail) " +
                                      "VALUES (" + Utils.SQLSetIdStr(newGoodsOnHandID) + "," + Utils.SQLString(goh.OrderNumber) + "," + Utils.SQLSetIdStr(goh.ProductID) + "," + Utils.SQLSetIdStr(goh.StorageAreaID) + ","
                                                 + goh.UnitsReceived.ToString(CultureInfo.InvariantCulture) + "," + goh.UnitPrice.ToString(CultureInfo.InvariantCulture) + "," + goh.TaxPercentage.ToString(CultureInfo.InvariantCulture) + ",@Date," + goh.ReceivingUserID + "," + ItemTotUnitsReceived.ToString(CultureInfo.InvariantCulture) + ")";

                                DB.CreateCommand(SQL, tranSP);
                                // Here @Date is DateTime.Now, the local time of the machine
                                // running this code, whereas the header records
                                // Header.DeliveryDate.
                                DB.AddParameter("@Date", System.Data.DbType.DateTime, DateTime.Now, System.Data.ParameterDirection.Input);
                                iResponse.Result = DB.ExecuteNonQuery() > 0;

                                if (!iResponse.Result)
                                {
                                    iResponse.CaptionText = "Error saving goods received";
                                    iResponse.MessageText = "Could not save goods into stock";
                                    if (tranSP != null)
                                    {
                                        tranSP.Rollback();
                                    }
                                    return iResponse;
                                }

                                // Calls the RecalcStockOnHand stored procedure for this product
                                // and storage area right after its row is inserted. It runs inside
                                // the same transaction, so it sees that uncommitted row. The
                                // timeout is set to 0, and its affected-row count is not checked.
                                DB.CreateCommand("RecalcStockOnHand", tranSP);
                                DB.SetCommandTimeout(0);
                                DB.SetCommandType(System.Data.CommandType.StoredProcedure);
                                DB.AddParameter("@ProductID", System.Data.DbType.Int32, goh.ProductID, System.Data.ParameterDirection.Input);
                                DB.AddParameter("@StorageAreaID", System.Data.DbType.Int32, goh.StorageAreaID, System.Data.ParameterDirection.Input);
                                DB.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception iEx)
                    {
                        if (tranSP != null)
                        {
                            tranSP.Rollback();
                        }
                        Utils.WriteLog("Could not save GRV on hand" + iEx, Utils.LogType.Exception);
                        throw new Exception("Could not save GRV on hand", iEx);
                    }

                    // Reached only when all three sections succeeded, so header, details and goods
                    // on hand become permanent together.
                    tranSP.Commit();

                    // Runs after the commit, so an exception in these calls leaves the goods
                    // received saved and is reported through the outer catch.
                    if (pGoodsReceivedData.ConvertedFromPurchaseOrder)
                    {
                        // Order totals are updated before the purchase order is removed.
                        GoodsOnHand.UpdateOrderTotals(pGoodsReceivedData.Header.OrderNumber);
                        PurchaseOrderDetails.RemovePurchaseOrder(pGoodsReceivedData.Header.OrderNumber);

                        GarletorActivityLog.AddActivity("User Converted Purchase Order '" + pGoodsReceivedData.Header.OrderNumber + "' to a Goods Received.",
                                                    Enums.ActivityCategory.Stock, -1, pGoodsReceivedData.ActiveUserID);

                        // Replaces the default success message with the conversion message.
                        iResponse.Result = true;
                        iResponse.CaptionText = "Success";
                        iResponse.MessageText = "Purchase order converted to goods received successfully";
                    }

                }
            }
            catch (Exception iEx)
            {
                // ADO.NET providers such as SqlClient clear Connection once a transaction commits
                // or rolls back. This check therefore skips a second rollback after the inner
                // catches, or after the commit, and rolls back only a transaction still open.
                if (tranSP != null && tranSP.Connection != null)
                {
                    tranSP.Rollback();
                }
                Utils.WriteLog(iEx, Utils.LogType.Exception);
                // Every exception reaching here is logged and rethrown wrapped, so callers see an
                // exception rather than a false Result.
                throw new Exception("Could not save goods received", iEx);
            }

            return iResponse;
        }

        /// <summary>
        /// Fills pResponse in place, and the checks stop at the first failure, which leaves that
        /// check's caption and message.
        /// </summary>
        private static void validateSaveData(GoodsReceivedOnHandData pGoodsReceivedData, ref Structs.ResponseStruct pResponse)
        {
            pResponse.Result = false;

            try
            {
                // The request's OrderNumber may be empty as long as Header.OrderNumber is set;
                // this check fails only when neither is available.
                if ((string.IsNullOrEmpty(pGoodsReceivedData.OrderNumber)) && (pGoodsReceivedData.Header == null || string.IsNullOrEmpty(pGoodsReceivedData.Header.OrderNumber)))
                {
                    pResponse.CaptionText = "Error on goods received";
                    pResponse.MessageText = "No order number specified";
                    return;
                }

                if (pGoodsReceivedData.Header == null)
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No goods received header to save";
                    return;
                }

                if (pGoodsReceivedData.Details == null)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No goods received details to save";
                    return;
                }

                // An empty GoodsOnHand list passes because only null is rejected, so a save may
                // write no goods-on-hand rows at all.
                if (pGoodsReceivedData.GoodsOnHand == null)
                {
                    pResponse.CaptionText = "Error on Goods on Hnad";
                    pResponse.MessageText = "No goods on hand to save";
                    return;
                }

                // Header.OrderNumber is required either way, because it is the value written to
                // the header and the number used for purchase-order follow-up.
                if (string.IsNullOrEmpty(pGoodsReceivedData.Header.OrderNumber))
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No header Order number specified";
                    return;
                }

                // Needed because the save reads Details[0] and builds at least one insert from the
                // list.
                if (pGoodsReceivedData.Details.Count <= 0)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No products to receive";
                    return;
                }

                // ActiveUserID must be positive; it is recorded with the purchase-order conversion
                // activity.
                if (pGoodsReceivedData.ActiveUserID <= 0)
                {
                    pResponse.CaptionText = "Error on Saving Goods Received";
                    pResponse.MessageText = "No active user, please contact Northvale support";
                    return;
                }

            }
            catch (Exception iEx)
            {
                Utils.WriteLog(iEx, Utils.LogType.Exception);
                throw new Exception("Error validating GRV data", iEx);
            }

            // Reached only when no check returned early.
            pResponse.Result = true;
        }

        /// <summary>
        /// OrderNumber identifies an existing header to update, while Header.OrderNumber is the
        /// value written.
        /// </summary>
        public struct GoodsReceivedOnHandData
        {
            public GoodsReceived.GoodsReceivedHeader Header;
            public List<Structs.DetailsStruct> Details;
            public List<GoodsOnHand> GoodsOnHand;
            public string OrderNumber;
            /// <summary>
            /// When true, the detail list is passed to GoodsReceived.UpdateGRVProductCostPrices
            /// after the details are saved.
            /// </summary>
            public bool SaveProdCostPrice;
            public int ActiveUserID;
            /// <summary>
            /// When true, the purchase order is totalled, removed and logged after the commit.
            /// </summary>
            public bool ConvertedFromPurchaseOrder;
        }
    }
}

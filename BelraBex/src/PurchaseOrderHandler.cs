/*
 * Saves a purchase order header and its detail lines within one database transaction. Validation
 * failures and writes that affect zero rows come back as a ResponseStruct rather than an
 * exception. The header is updated when a row with the order number exists and the wrapper's
 * OrderNumber equals the header's; otherwise a new header is inserted. Details are bulk-inserted
 * when the order has none yet. Otherwise each line is updated or inserted in one batched command,
 * and stored lines that were not submitted are deleted. countOrderNumberRows runs on its own
 * handler with no transaction. addDetailParameters supplies the per-line parameters that the
 * generated SQL refers to by index.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using SBase;

namespace BelraBex
{
    public class PurchaseOrderHandler
    {
        /// <summary>
        /// OrderNumber and Header.OrderNumber can differ. The header is updated in place only when
        /// they are equal.
        /// </summary>
        public struct PurchaseOrderData
        {
            public GarletorPurchaseOrderHeader Header;
            public List<Structs.PurchaseOrderDetailsStruct> Details;
            public string OrderNumber;
        }

        /// <summary>
        /// The response starts as success with ID -1, and ID is not changed here. Each failure path
        /// sets Result to false and fills in caption and message text. Validation failures return
        /// before any database work. Header or detail writes that affect zero rows are rolled back
        /// and returned. Unexpected exceptions are rolled back, logged and rethrown inside a
        /// wrapping exception.
        /// </summary>
        public static Structs.ResponseStruct SavePurchaseOrderData(PurchaseOrderData pPurchaseOrderData)
        {
            Structs.ResponseStruct lResponse = new Structs.ResponseStruct();
            lResponse.ID = -1;
            lResponse.Result = true;
            lResponse.CaptionText = "Success";
            lResponse.MessageText = "Purchase Order Saved Successfully";

            DbTransaction lDbTransaction = null;

            try
            {
                // validateSaveData sets Result to false first and to true only after every check
                // passes, so on failure the response carries its error text.
                validateSaveData(pPurchaseOrderData, ref lResponse);
                if (!lResponse.Result)
                {
                    return lResponse;
                }

                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The count queries used below run on separate handler instances with no
                    // transaction. Only the header and detail writes use this transaction.
                    lDbTransaction = iDB.BeginTransaction();
                    //if this order number is found and the internal order numbers are the same then update otherwise save a new record because
                    //this is a new order with a new internal order number (back order)
                    try
                    {
                        string sql;
                        // Example: wrapper "PO1", header "PO1" and an existing row lead to an
                        // update. A header number of "PO1-B" leads to an insert. The update
                        // matches on InternalOrderNumber, so if no row has that internal number,
                        // zero rows change and the save reports failure.
                        if (countOrderNumberRows("GarletorPurchaseOrderHeader", pPurchaseOrderData.OrderNumber) > 0
                            && pPurchaseOrderData.OrderNumber == pPurchaseOrderData.Header.OrderNumber)
                        {
                            sql = "UPDATE GarletorPurchaseOrderHeader SET " +
                                "OrderNumber=@OrderNumber" +
                                " ,InternalOrderNumber=@InternalOrderNumber" +
                                " ,CaptureDateTime=@CaptureDateTime" +
                                " ,DeliveryDateTime=@DeliveryDateTime" +
                                " ,TaxPercent=" + pPurchaseOrderData.Header.TaxPercentage.ToString(CultureInfo.InvariantCulture) +
                                " ,DiscountAmount=@DiscountAmount" +
                                " ,DiscountInclTax=" + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax) +
                                " ,DeliveryCost=@DeliveryCost" +
                                " ,DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax) +
                                " ,VenueAccountName=@VenueAccountName" +
                                " ,SupplierID=" + pPurchaseOrderData.Header.SupplierID.ToString() +
                                " ,SupplierContactID=" + pPurchaseOrderData.Header.SupplierContactID.ToString() +
                                " ,SupplierContacTelNo=@SupplierContacTelNo" +
                                " ,SupplierContacCellNo=@SupplierContacCellNo" +
                                " ,UserID=" + pPurchaseOrderData.Header.UserID +
                                " ,CompletedIndicator=" + pPurchaseOrderData.Header.CompletedIndicator +
                                " ,TotalAmount=@TotalAmount" +
                                " ,TotalTax=@TotalTax" +
                                " ,StorageAreaID=" + pPurchaseOrderData.Header.StorageAreaID +
                                " ,TotalOrderAmount=@TotalOrderAmount" +
                                " WHERE InternalOrderNumber=@InternalOrderNumber";
                        }
                        else
                        {
                            // The INSERT lists no columns, so the values must follow the table's
                            // column order exactly. The sequence value sits between StorageAreaID
                            // and TotalOrderAmount, and each insert uses up one GarletorSequence
                            // value.
                            sql = "INSERT INTO GarletorPurchaseOrderHeader " +
                                    "VALUES (@OrderNumber" +
                                        ",@InternalOrderNumber" +
                                        ",@CaptureDateTime" +
                                        ",@DeliveryDateTime" +
                                        "," + pPurchaseOrderData.Header.TaxPercentage.ToString(CultureInfo.InvariantCulture) +
                                        ",@DiscountAmount" +
                                        "," + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax) +
                                        ",@DeliveryCost" +
                                        "," + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax) +
                                        ",@VenueAccountName" +
                                        "," + pPurchaseOrderData.Header.SupplierID +
                                        "," + pPurchaseOrderData.Header.SupplierContactID +
                                        ",@SupplierContacTelNo" +
                                        ",@SupplierContacCellNo" +
                                        "," + pPurchaseOrderData.Header.UserID +
                                        "," + pPurchaseOrderData.Header.CompletedIndicator +
                                        ",@TotalAmount" +
                                        ",@TotalTax" +
                                        ",@StorageAreaID" +
                                        "," + GarletorSequence.GetNextValue("GarletorPurchaseOrderHeader") +
                                        ",@TotalOrderAmount)";
                        }
                        iDB.CreateCommand(sql, lDbTransaction);

                        // The same parameters are added for both statements. The UPDATE uses
                        // @InternalOrderNumber in both SET and WHERE, and writes StorageAreaID
                        // inline, so @StorageAreaID is used only by the INSERT.
                        iDB.AddParameter("@OrderNumber", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Header.OrderNumber, false));
                        iDB.AddParameter("@InternalOrderNumber", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Header.InternalOrderNumber, false));
                        iDB.AddParameter("@VenueAccountName", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Header.VenueAccountName, true));
                        iDB.AddParameter("@SupplierContacTelNo", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Header.SupplierContacTelNo, true));
                        iDB.AddParameter("@SupplierContacCellNo", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Header.SupplierContacCellNo, true));
                        iDB.AddParameter("@CaptureDateTime", DbType.DateTime, pPurchaseOrderData.Header.CaptureDateTime);
                        iDB.AddParameter("@DeliveryDateTime", DbType.DateTime, pPurchaseOrderData.Header.DeliveryDateTime);
                        iDB.AddParameter("@DiscountAmount", DbType.Currency, pPurchaseOrderData.Header.DiscountAmount);
                        iDB.AddParameter("@DeliveryCost", DbType.Currency, pPurchaseOrderData.Header.DeliveryCost);
                        iDB.AddParameter("@TotalAmount", DbType.Currency, pPurchaseOrderData.Header.TotalAmount);
                        iDB.AddParameter("@TotalTax", DbType.Currency, pPurchaseOrderData.Header.TotalTax);
                        iDB.AddParameter("@StorageAreaID", DbType.Int32, pPurchaseOrderData.Header.StorageAreaID);
                        iDB.AddParameter("@TotalOrderAmount", DbType.Currency, pPurchaseOrderData.Header.TotalOrderAmount);

                        // Zero affected rows, such as an UPDATE whose InternalOrderNumber matches
                        // nothing, counts as failure and rolls the transaction back.
                        lResponse.Result = iDB.ExecuteNonQuery() > 0;
                        if (!lResponse.Result)
                        {
                            lResponse.CaptionText = "Error saving purchase order";
                            lResponse.MessageText = "Could not save purchase order header";

                            if (lDbTransaction != null) lDbTransaction.Rollback();
                            return lResponse;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rolls back before rethrowing. The outer catch rolls back again only if
                        // the transaction still reports a connection.
                        if (lDbTransaction != null) lDbTransaction.Rollback();

                        Utils.WriteLog(ex);
                        throw new Exception("Could not save purchase order Header", ex);
                    }

                    {//Save Purchase Order Details
                        try
                        {
                            string sql = string.Empty;
                            // Whether details exist is checked using only the first line's
                            // OrderNumber, so all lines are treated as one order. Details[0] is
                            // safe to read because validation requires at least one line.
                            if (countOrderNumberRows("GarletorPurchaseOrderDetail", pPurchaseOrderData.Details[0].OrderNumber) <= 0)
                            {//this is a new one and can just be written...no checks needed
                                sql = "INSERT INTO GarletorPurchaseOrderDetail " +
                                  "( GoodsID " +
                                  ",OrderNumber " +
                                  ",ProductID " +
                                  ",MeasurementID " +
                                  ",UnitsOrdered " +
                                  ",UnitsReceived " +
                                  ",PriceIncl " +
                                  ",DateTimeRecieved " +
                                  ",EmployeeID " +
                                  ",IsCancelled " +
                                  ",DateTimeCancelled " +
                                  ",CancelledEmployeeID " +
                                  " ,Remarks" +
                                  " ,ExcludeVat" +
                                  ") ";

                                // Builds one INSERT ... SELECT ... UNION ALL SELECT ... statement
                                // so all lines are written in one round trip. Each line gets a
                                // fresh GoodsID from the sequence, and any GoodsID on the struct
                                // is ignored. Two lines produce, for example, "SELECT
                                // 101,@OrderNumber0,... UNION ALL SELECT 102,@OrderNumber1,...".
                                int lDetailIndex = 0;
                                foreach (Structs.PurchaseOrderDetailsStruct pDetail in pPurchaseOrderData.Details)
                                {
                                    int lNewGoodsId = GarletorSequence.GetNextValue("GarletorPurchaseOrderDetail");
                                    sql += " SELECT " +
                                    Utils.SQLSetIdStr(lNewGoodsId) +
                                    ",@OrderNumber" + lDetailIndex +
                                    "," + Utils.SQLSetIdStr(pDetail.ProductID) +
                                    "," + Utils.SQLSetIdStr(pDetail.MeasurementID) +
                                    "," + pDetail.UnitsOrdered.ToString(CultureInfo.InvariantCulture) +
                                    "," + pDetail.UnitsReceived.ToString(CultureInfo.InvariantCulture) +
                                    "," + pDetail.PriceIncl.ToString(CultureInfo.InvariantCulture) +
                                    ",@DateTimeRecieved" +
                                      "," + Utils.SQLSetIdStr(pDetail.EmployeeID) +
                                      "," + DatabaseHandler.SQLBoolean(pDetail.IsCancelled) +
                                      "," + Utils.SQLNull() +
                                      "," + Utils.SQLNull() +
                                      ",@Remarks" + lDetailIndex +
                                      "," + DatabaseHandler.SQLBoolean(pDetail.ExcludeTax) +
                                      " UNION ALL ";
                                    lDetailIndex++;
                                }
                                //remove last union
                                sql = sql.Substring(0, sql.Length - 10);

                                // Trimming 10 characters from the trailing " UNION ALL ", which is
                                // 11 long, leaves one space at the end, which SQL ignores.
                                iDB.CreateCommand(sql, lDbTransaction);
                                // Every line is stored with the first line's DateTimeRecieved,
                                // because the SQL uses a single @DateTimeRecieved parameter.
                                iDB.AddParameter("@DateTimeRecieved", DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved);
                                // Adds @OrderNumberN, @OrderNumberKeyN and @RemarksN for each line
                                // index. This INSERT uses only the first and last of these.
                                addDetailParameters(iDB, pPurchaseOrderData.Details);

                                // A multi-row insert reports one affected row per line, so zero
                                // means nothing was written.
                                lResponse.Result = iDB.ExecuteNonQuery() > 0;
                                if (!lResponse.Result)
                                {
                                    lResponse.CaptionText = "Error saving purchase order";
                                    lResponse.MessageText = "Could not save purchase order details";

                                    if (lDbTransaction != null) lDbTransaction.Rollback();
                                    return lResponse;
                                }
                            }
                            else
                            {
                                //first need to update details checking for updates
                                int lNewGoodsId;
                                // For an existing order, each line becomes an IF EXISTS ... UPDATE
                                // ... ELSE INSERT block, and all blocks are appended to one batch.
                                // The UPDATE does not change ProductID, MeasurementID or
                                // IsCancelled.
                                int lDetailIndex = 0;
                                List<int> lIDsToKeep = new List<int>();
                                foreach (Structs.PurchaseOrderDetailsStruct pDetail in pPurchaseOrderData.Details)
                                {
                                    //Check goods id and see if this is an update or insert
                                    lNewGoodsId = pDetail.GoodsID <= 0 ? GarletorSequence.GetNextValue("GarletorPurchaseOrderDetail") : pDetail.GoodsID;

                                    // A GoodsID of zero or less marks a new line, which takes a
                                    // fresh sequence value; a positive id is reused. The UPDATE
                                    // also filters on @OrderNumberKeyN, while an INSERT writes
                                    // @OrderNumberN.
                                    sql += "IF EXISTS (SELECT GoodsID FROM GarletorPurchaseOrderDetail WHERE GoodsID=" + Utils.SQLSetIdStr(lNewGoodsId) +
                                       ") BEGIN UPDATE GarletorPurchaseOrderDetail SET" +
                                         " UnitsOrdered=" + pDetail.UnitsOrdered.ToString(CultureInfo.InvariantCulture) +
                                         " ,UnitsReceived=" + pDetail.UnitsReceived.ToString(CultureInfo.InvariantCulture) +
                                         " ,PriceIncl=" + pDetail.PriceIncl.ToString(CultureInfo.InvariantCulture) +
                                         " ,DateTimeRecieved=@DateTimeRecieved" +
                                         " ,EmployeeID=" + Utils.SQLSetIdStr(pDetail.EmployeeID) +
                                         " ,Remarks=@Remarks" + lDetailIndex +
                                         " ,ExcludeVat=" + DatabaseHandler.SQLBoolean(pDetail.ExcludeTax) +
                                      " WHERE GoodsID=" + lNewGoodsId +
                                         " AND OrderNumber=@OrderNumberKey" + lDetailIndex +
                                       " END ELSE BEGIN " +
                                      "INSERT INTO GarletorPurchaseOrderDetail " +
                                      "( GoodsID " +
                                      ",OrderNumber " +
                                      ",ProductID " +
                                      ",MeasurementID " +
                                      ",UnitsOrdered " +
                                      ",UnitsReceived " +
                                      ",PriceIncl " +
                                      ",DateTimeRecieved " +
                                      ",EmployeeID " +
                                      ",IsCancelled " +
                                      ",DateTimeCancelled " +
                                      ",CancelledEmployeeID " +
                                      " ,Remarks " +
                                      ",ExcludeVat" +
                                      ") VALUES (" +
                                      Utils.SQLSetIdStr(lNewGoodsId) +
                                           ",@OrderNumber" + lDetailIndex +
                                           "," + Utils.SQLSetIdStr(pDetail.ProductID) +
                                           "," + Utils.SQLSetIdStr(pDetail.MeasurementID) +
                                           "," + pDetail.UnitsOrdered.ToString(CultureInfo.InvariantCulture) +
                                           "," + pDetail.UnitsReceived.ToString(CultureInfo.InvariantCulture) +
                                           "," + pDetail.PriceIncl.ToString(CultureInfo.InvariantCulture) +
                                           ",@DateTimeRecieved" +
                                           "," + Utils.SQLSetIdStr(pDetail.EmployeeID) +
                                           "," + DatabaseHandler.SQLBoolean(pDetail.IsCancelled) +
                                           "," + Utils.SQLNull() +
                                           "," + Utils.SQLNull() +
                                           ",@Remarks" + lDetailIndex +
                                           "," + DatabaseHandler.SQLBoolean(pDetail.ExcludeTax) + ") END ";

                                    // Every submitted id, new or existing, is kept, so the DELETE
                                    // below removes only lines that were dropped from the order.
                                    lIDsToKeep.Add(lNewGoodsId);
                                    lDetailIndex++;
                                }

                                iDB.CreateCommand(sql, lDbTransaction);
                                iDB.AddParameter("@DateTimeRecieved", DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved);
                                addDetailParameters(iDB, pPurchaseOrderData.Details);

                                // Zero affected rows across the whole batch counts as failure and
                                // rolls the transaction back.
                                lResponse.Result = iDB.ExecuteNonQuery() > 0;
                                if (!lResponse.Result)
                                {
                                    lResponse.CaptionText = "Error saving purchase order";
                                    lResponse.MessageText = "Could not save purchase order details";

                                    if (lDbTransaction != null) lDbTransaction.Rollback();
                                    return lResponse;
                                }

                                sql = "DELETE FROM GarletorPurchaseOrderDetail WHERE OrderNumber=@OrderNumber" +
                                    " AND GoodsID NOT IN (";
                                foreach (int id in lIDsToKeep)
                                {
                                    sql += id + ",";
                                }
                                sql = sql.TrimEnd(',') + ")";

                                iDB.CreateCommand(sql, lDbTransaction);
                                iDB.AddParameter("@OrderNumber", DbType.String, Utils.SQLStringPar(pPurchaseOrderData.Details[0].OrderNumber, true));
                                // The delete count is not checked, because deleting nothing is
                                // normal when no lines were removed.
                                iDB.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (lDbTransaction != null) lDbTransaction.Rollback();

                            Utils.WriteLog(ex);
                            throw new Exception("Could not save purchase order Details", ex);
                        }
                        // The commit happens only after both header and details succeed. Every
                        // earlier early return has already rolled back.
                        lDbTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches the wrapped header and detail exceptions, so their messages end up
                // nested inside this one. Failures before the transaction starts reach here with
                // lDbTransaction still null.
                if (lDbTransaction != null && lDbTransaction.Connection != null) lDbTransaction.Rollback();

                Utils.WriteLog(ex);
                throw new Exception("Could not save purchase order", ex);
            }
            return lResponse;
        }

        /// <summary>
        /// The table name is joined directly into the SQL text, so callers pass fixed table names.
        /// Returns 0 when no row is read.
        /// </summary>
        private static int countOrderNumberRows(string pTableName, string pOrderNumber)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT COUNT(*) FROM " + pTableName + " WHERE OrderNumber=@OrderNumber", null);
                iDB.AddParameter("@OrderNumber", DbType.String, Utils.SQLStringPar(pOrderNumber, false));
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    if (reader.Read())
                        return Convert.ToInt32(reader.GetValue(0));
                }
            }
            return 0;
        }

        private static void addDetailParameters(IDatabase iDB, List<Structs.PurchaseOrderDetailsStruct> pDetails)
        {
            for (int i = 0; i < pDetails.Count; i++)
            {
                iDB.AddParameter("@OrderNumber" + i, DbType.String, Utils.SQLStringPar(pDetails[i].OrderNumber, true));
                iDB.AddParameter("@OrderNumberKey" + i, DbType.String, Utils.SQLStringPar(pDetails[i].OrderNumber, false));
                iDB.AddParameter("@Remarks" + i, DbType.String, Utils.SQLStringPar(pDetails[i].Remarks, true));
            }
        }

        /// <summary>
        /// Leaves Result false until every check passes. A null header gets its own message only
        /// when the wrapper's OrderNumber is set. Details must have at least one line, because the
        /// save code reads Details[0].
        /// </summary>
        private static void validateSaveData(PurchaseOrderData pPurchaseOrderData, ref Structs.ResponseStruct pResponse)
        {
            pResponse.Result = false;
            try
            {
                // Example: an empty wrapper number with a null header gives "No order number
                // specified". Wrapper "PO1" with a null header gets past this check and fails the
                // header check below.
                if (String.IsNullOrEmpty(pPurchaseOrderData.OrderNumber) && (pPurchaseOrderData.Header == null || String.IsNullOrEmpty(pPurchaseOrderData.Header.OrderNumber)))
                {
                    pResponse.CaptionText = "Error on purchase order";
                    pResponse.MessageText = "No order number specified";
                    return;
                }

                if (pPurchaseOrderData.Header == null)
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No purchase order header to save";
                    return;
                }

                if (pPurchaseOrderData.Details == null || pPurchaseOrderData.Details.Count == 0)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No purchase order details to save";
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Error validating PO data", ex);
            }
            pResponse.Result = true;
        }
    }
}

/*
 * Reads the recent rows of the SlipQueue table and sorts them into three print paths: raw slips
 * built by the per-type slip builders, formatted docket data for dockets that are not printed raw,
 * and cash-drawer open requests. LoadAll is the shared source for all three, and each path filters
 * its result by SlipType, PrintRaw and IsCashDrawer. UpdatePOSPrinterQueue then closes the loop by
 * deleting finished rows or recording a failure reason. Rows that give nothing to print are
 * deleted straight away so they are not offered again. Errors are logged rather than thrown, so
 * callers get whatever was collected before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using StandalonePOS.Slips.Models;
using BelraBex;
using POSSlipBuilder.Models;
using SBase;

namespace StandalonePOS.Slips
{
    public class SlipQueue
    {
        /// <summary>
        /// Builds a QueueItem for every row queued within the last hour, oldest first. It reads the
        /// same 22 columns in the same order as QueueItem.Load.
        /// </summary>
        public static List<QueueItem> LoadAll()
        {
            List<QueueItem> Retval = new List<QueueItem>();
            try
            {
                string sql = @" SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer FROM SlipQueue WHERE DateQueued >= @HourlyDate ORDER BY DateQueued ASC";

                using (IDatabase conn = DatabaseHandler.GetDatabaseHandler(""))
                {
                    conn.CreateCommand(sql, null);
                    // The cutoff is one hour before the current local time. For example, a call at
                    // 14:30 returns rows with DateQueued at or after 13:30, and older rows are
                    // never returned by any of the three print paths.
                    conn.AddParameter("@HourlyDate", System.Data.DbType.DateTime, DateTime.Now.AddHours(-1), System.Data.ParameterDirection.Input);

                    using (System.Data.Common.DbDataReader reader = conn.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            QueueItem item = new QueueItem()
                            {
                                QueueID = conn.SQLGetId(reader, 0),
                                PosTabID = conn.SQLGetId(reader, 1),
                                UserID = conn.SQLGetId(reader, 2),
                                POSTerminalID = conn.SQLGetId(reader, 3),
                                SlipType = (BelraBex.Enums.SlipTypes)conn.SQLGetId(reader, 4),
                                DateQueued = conn.SQLGetDateTime(reader, 5),
                                TransactionIDs = conn.SQLGetString(reader, 6).Length > 0 ? conn.SQLGetString(reader, 6).Split(',').Select(int.Parse).ToList() : new List<int>(),
                                CashupID = conn.SQLGetId(reader, 7),
                                ReservationID = conn.SQLGetId(reader, 8),
                                AccountName = conn.SQLGetString(reader, 9),
                                RoomName = conn.SQLGetString(reader, 10),
                                PrintRaw = conn.SQLGetBoolean(reader, 11),
                                UserFirstName = conn.SQLGetString(reader, 12),
                                UserLastName = conn.SQLGetString(reader, 13),
                                SupervisorID = conn.SQLGetId(reader, 14),
                                ShowDeletedTables = conn.SQLGetBoolean(reader, 15),
                                InvoiceID = conn.SQLGetId(reader, 16),
                                FailureReason = conn.SQLGetString(reader, 17),
                                ProductsPerPrinterList = QueueItem.GetObjectFromJson<List<BelraBex.Structs.POSProductsPerPrinter>>(conn.SQLGetString(reader, 18)),
                                OrderItems = QueueItem.GetObjectFromJson<List<BelraBex.Structs.PosTransactionListViewDetails>>(conn.SQLGetString(reader, 19)),
                                IsVoid = conn.SQLGetBoolean(reader, 20),
                                IsCashDrawer = conn.SQLGetBoolean(reader, 21)
                            };
                            Retval.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so the caller gets the items read before the failure, or
                // an empty list.
                SBase.Utils.WriteLog(e, Utils.LogType.POS);
            }
            return Retval;
        }

        /// <summary>
        /// Turns the raw-print queue items into SlipData, using the builder that matches each
        /// item's SlipType. Each slip is stamped with its queue ID so the printed result can be
        /// reported back through UpdatePOSPrinterQueue.
        /// </summary>
        public static List<SlipData> GetSlipsToPrint(List<string> pInstalledPrinters)
        {
            List<SlipData> Retval = new List<SlipData>();
            try
            {
                List<QueueItem> items = LoadAll(); //get all the available queued items no matter what type
                if (items.Count <= 0)
                    return Retval;

                // Non-raw dockets are left for GetFormattedDocketSlipsToPrint, and cash-drawer
                // items are left for GetCashDrawerItemsToOpen. The three paths therefore never
                // build the same row twice.
                items.RemoveAll(S => (S.SlipType == BelraBex.Enums.SlipTypes.Docket && !S.PrintRaw) || S.IsCashDrawer); //remove all the Dockets that dont have to be printed RAW and all cash drawer items

                foreach (QueueItem item in items)
                {
                    List<SlipData> data = new List<SlipData>();
                    try
                    {
                        // The out values from the Order and PlateControl builders are not used. A
                        // SlipType with no case here leaves data as an empty list, so that row is
                        // deleted below.
                        switch (item.SlipType)
                        {
                            case BelraBex.Enums.SlipTypes.Order:
                                bool lbIsRaw, lbIsDFace;
                                data = Order.GetSlips(item, pInstalledPrinters, out lbIsRaw, out lbIsDFace);
                                break;

                            case BelraBex.Enums.SlipTypes.PlateControl:
                                string lsDefaultPrinter;
                                data = PlateControlSlip.GetSlips(item, pInstalledPrinters, out lsDefaultPrinter);
                                break;

                            case BelraBex.Enums.SlipTypes.Docket:
                                data = Docket.GetSlips(item);
                                break;

                            case BelraBex.Enums.SlipTypes.Cashup:
                                data = Cashup.GetSlips(item);
                                break;

                            case BelraBex.Enums.SlipTypes.Payout:
                                data = Payout.GetSlips(item);
                                break;

                            default:
                                break;
                        }

                        // Every slip built from one item gets that item's QueueID. When a builder
                        // returns null or no slips, the row is deleted at once so it is not loaded
                        // again on the next poll.
                        if (data != null && data.Count > 0)
                        {
                            foreach (var slip in data)
                            {
                                slip.SlipQueueID = item.QueueID;
                                Retval.Add(slip);
                            }
                        }
                        else
                            //clear it out from our list so that it doesn't keep trying if there is nothing to process
                            QueueItem.Delete(item.QueueID);
                    }
                    catch (Exception e)
                    {
                        // A failure on one item is logged and the loop moves on, so one bad row
                        // does not block the others. That row stays in the queue.
                        SBase.Utils.WriteLog(e, Utils.LogType.POS);
                    }
                }
            }
            catch (Exception e)
            {
                SBase.Utils.WriteLog(e, Utils.LogType.POS);
            }
            return Retval;
        }

        /// <summary>
        /// Builds formatted docket data for dockets that are not printed raw, the exact set
        /// GetSlipsToPrint leaves out. Each result carries its queue ID.
        /// </summary>
        public static List<DocketConstructionData> GetFormattedDocketSlipsToPrint()
        {
            List<DocketConstructionData> Retval = new List<DocketConstructionData>();
            try
            {
                List<QueueItem> items = LoadAll(); //get all the available queued items no matter what type
                if (items.Count <= 0) return Retval;

                items = items.Where(S => S.SlipType == BelraBex.Enums.SlipTypes.Docket && !S.PrintRaw && !S.IsCashDrawer).ToList(); //keep only the Dockets that dont have to be printed RAW
                if (items.Count <= 0) return Retval;

                foreach (QueueItem item in items)
                {
                    DocketConstructionData data = Docket.GetFormattedSlipData(item);
                    // A docket that yields no data is reported as printed. UpdatePOSPrinterQueue
                    // deletes its row, so it stops coming back.
                    if (data == null) {
                        // No docket data could be built, so we have to mark as printed so do not get stuck.
                        var lModel = new UpdateQueueModel() { Printed = true, QueueID = item.QueueID };
                        UpdatePOSPrinterQueue(new List<UpdateQueueModel>() { lModel });
                    }
                    else{
                        data.SlipQueueID = item.QueueID;
                        Retval.Add(data);
                    }
                }
            }
            catch (Exception e)
            {
                SBase.Utils.WriteLog(e, Utils.LogType.POS);
            }
            return Retval;
        }

        /// <summary>
        /// Builds one cash-drawer request per queued cash-drawer item. The printer name is taken
        /// from the terminal loaded by the item's POSTerminalID.
        /// </summary>
        public static List<CashDrawerConstructionData> GetCashDrawerItemsToOpen()
        {
            List<CashDrawerConstructionData> Retval = new List<CashDrawerConstructionData>();
            try
            {
                List<QueueItem> items = LoadAll(); //get all the available queued items no matter what type
                if (items.Count <= 0) return Retval;

                // Both conditions must hold: SlipType must be CashDrawer and the IsCashDrawer flag
                // must be set. A CashDrawer-typed row without the flag is dropped here, and
                // GetSlipsToPrint has no case for it either.
                items = items.Where(S => S.SlipType == BelraBex.Enums.SlipTypes.CashDrawer && S.IsCashDrawer).ToList();
                if (items.Count <= 0) return Retval;

                foreach (QueueItem item in items)
                {
                    var lTerminal = SdhTerminals.Load(item.POSTerminalID);
                    CashDrawerConstructionData data = new CashDrawerConstructionData() { PrinterName = lTerminal.Printer, SlipQueueID = item.QueueID };
                    Retval.Add(data);
                }
            }
            catch (Exception e)
            {
                SBase.Utils.WriteLog(e, Utils.LogType.POS);
            }
            return Retval;
        }

        /// <summary>
        /// Applies the print results reported for queued slips. It returns false as soon as any
        /// update throws, and updates applied before that point are kept.
        /// </summary>
        public static bool UpdatePOSPrinterQueue(List<UpdateQueueModel> pData)
        {
            try
            {
                foreach (UpdateQueueModel item in pData)
                {
                    // Only a slip that was not printed and has a non-empty reason stays queued
                    // with that reason. Every other combination deletes the row; for example,
                    // Printed=false with an empty FailureReason deletes it.
                    if (!item.Printed && !string.IsNullOrEmpty(item.FailureReason))
                        QueueItem.PrintFailure(item.QueueID, item.FailureReason);
                    else
                        QueueItem.Delete(item.QueueID);
                }
            }
            catch (Exception e)
            {
                SBase.Utils.WriteLog(e, Utils.LogType.POS);
                return false;
            }

            return true;
        }
    }
}

/*
 * Runs one pass of a print queue. It posts this machine's installed printer names with the venue
 * ID and receives pending slips, dockets and cash-drawer requests, which it handles in that order.
 * Each item is printed or opened locally and then reported back through updatePrintQueue, which
 * posts success or a failure reason without waiting for the reply. Every server call builds a
 * fresh CommunicationWrapper from the base URL, so no request state is shared between calls.
 * PrintSlips runs the pass on a thread-pool task, and exceptions that escape surface through that
 * task.
 */
using POSSlipBuilder.Models;
using PrintingService;
using PrintingService.SlipPrinters;
using POSPrintingQueue.Models;
using POSPrintingQueue.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SdlBase;
using System.Drawing.Printing;
using POSSlipBuilder.Formatted;

namespace POSPrintingQueue
{
    public class QueueManager
    {
        private string mConnectionString = string.Empty;
        /// <summary>
        /// Read from the cache here and again in the constructor, so it holds the active venue at
        /// the moment the instance is created.
        /// </summary>
        private int mVenueID = SdlCache.ActiveVenueID;

        /// <summary>
        /// Initialise the queue processing class with the API Url
        /// </summary>
        /// <param name="pAPIUrl">The Url used to make un-authenticated requests against the ClubSystemApi</param>
        public QueueManager(string pAPIUrl)
        {
            mVenueID = SdlCache.ActiveVenueID;
            mConnectionString = pAPIUrl;
        }

        private CommunicationWrapper GetCommunicationWrapper()
        {
            if (string.IsNullOrEmpty(mConnectionString))
            {
                throw new ArgumentException("Connection string not set");
            }

            // All endpoints are relative to this base, e.g. a base of X gives X/POSApp/Slips/, to
            // which calls append GetPOSPrintingData or UpdatePrinterQueue; the one-argument call
            // uses the constructor without custom headers.
            var communicationURI = $"{mConnectionString}/POSApp/Slips/";
            return new CommunicationWrapper(communicationURI);
        }

        /// <summary>
        /// Asynchronously process all pending print requests
        /// </summary>
        public Task PrintSlips()
        {
            //Task to run the  DoAllSlips method
            return Task.Run(() =>
            {
                // Any exception from the pass faults the returned task instead of reaching the
                // caller directly.
                DoAllSlips();
            });
        }

        /// <summary>
        /// Process all pending print requests
        /// </summary>
        private void DoAllSlips()
        {
            try
            {
                // Cast and ToList never return null, so a machine with no printers still posts an
                // empty list.
                var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                if (printers == null || printers.Count() <= 0)
                {
                    printers = new List<string>();
                }

                // printers is a List<string>, so this binds to the object overload of Post; a
                // non-200 reply throws here and ends the pass before anything prints.
                var printingData = GetCommunicationWrapper().Post<PrintingData>($"GetPOSPrintingData?pVenueID={mVenueID}", printers);

                // Null or empty lists are skipped, so each category is handled only when the
                // server sent work for it.
                if (printingData.SlipData != null && printingData.SlipData.Count > 0)
                {
                    doSlipsToPrint(printingData.SlipData);
                }

                if (printingData.DocketData != null && printingData.DocketData.Count > 0)
                {
                    doFormattedDocketsToPrint(printingData.DocketData);
                }

                if (printingData.CashDrawerData != null && printingData.CashDrawerData.Count > 0)
                {
                    doCashDrawersToOpen(printingData.CashDrawerData);
                }                
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a batch of unformatted and pre-formatted slips to the associated printers
        /// </summary>
        private void doSlipsToPrint(List<SlipData> pSlips)
        {
            try
            {
                if (pSlips != null && pSlips.Count > 0)
                {
                    
                    foreach (var aSlip in pSlips)
                    {
                        // An empty outcome means the printer call reported nothing wrong; any text
                        // it returns becomes the failure reason.
                        var outcome = "";
                        if (aSlip.PrintRaw)
                        {
                            try
                            {
                                outcome = new UnformattedPrinting().Print(aSlip.PrinterName, aSlip.SlipText);
                                if (string.IsNullOrEmpty(outcome))
                                {
                                    updatePrintQueue(aSlip.SlipQueueID);
                                }
                            }
                            catch (Exception ex)
                            {
                                // On an exception, outcome stays empty, so the check below does
                                // not report the slip a second time; the inner exception's message
                                // is preferred when there is one.
                                updatePrintQueue(aSlip.SlipQueueID, ex.InnerException?.Message ?? ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                outcome = new FormattedPrinting().Print(aSlip.SlipType, aSlip.PrinterName, aSlip.SlipText);

                                if (string.IsNullOrEmpty(outcome))
                                {
                                    updatePrintQueue(aSlip.SlipQueueID);
                                }
                            }
                            catch (Exception ex)
                            {                                
                                updatePrintQueue(aSlip.SlipQueueID, ex.InnerException?.Message ?? ex.Message);
                            }
                        }
                        // Handles a non-empty outcome from either branch, e.g. a raw print
                        // returning an error string marks the entry unprinted with that text.
                        if (!string.IsNullOrEmpty(outcome))
                        {
                            updatePrintQueue(aSlip.SlipQueueID, outcome);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception messages from ValidateResponseStatus are JSON, so a 503 from the API
                // contains "ServiceUnavailable"; such failures end the batch without logging,
                // while others are logged and rethrown.
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
            
        }

        /// <summary>
        /// Sends a batch of formatted dockets to the associated printers
        /// </summary>
        private void doFormattedDocketsToPrint(List<DocketConstructionData> pDockets)
        {
            try
            {
                if (pDockets != null && pDockets.Count > 0)
                {
                    foreach (var aDocket in pDockets)
                    {
                        try
                        {
                            // Success is judged only by the absence of an exception; the print
                            // call returns nothing that is checked.
                            var doc = new DocketSlip().GetPrintDocument(aDocket);
                            new FormattedPrinting().Print(doc);
                            updatePrintQueue(aDocket.SlipQueueID);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one docket is reported and the loop continues with the
                            // next.
                            updatePrintQueue(aDocket.SlipQueueID, ex.InnerException?.Message ?? ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Opens any connected cash drawers
        /// </summary>
        private void doCashDrawersToOpen(List<CashDrawerConstructionData> pDrawerItems)
        {
            try
            {
                if (pDrawerItems != null && pDrawerItems.Count > 0)
                {
                    foreach (var aDrawer in pDrawerItems)
                    {
                        try
                        {
                            var printerName = "";
                            // A missing name is passed on as an empty string; otherwise the name
                            // is Unicode-normalized, form C by default, before use.
                            if (!string.IsNullOrEmpty(aDrawer.PrinterName))
                            {
                                printerName = aDrawer.PrinterName.Normalize();
                            }

                            PrintingService.SlipPrinters.CashDrawer.OpenCashDrawer(printerName);
                            updatePrintQueue(aDrawer.SlipQueueID);
                        }
                        catch (Exception ex)
                        {
                            // A drawer that fails to open is reported with the inner exception's
                            // message when present, and the loop moves on.
                            updatePrintQueue(aDrawer.SlipQueueID, ex.InnerException?.Message ?? ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Sets whether the queue record has been printed or not
        /// </summary>
        /// <param name="pQueueID">The unique identifier for the queue record</param>
        /// <param name="pReason">If not printed, sets the reason</param>
        private void updatePrintQueue(int pQueueID, string pReason = "")
        {
            try
            {
                // Printed is true exactly when no reason is given, e.g. a reason of "Paper out"
                // yields Printed false with that text as FailureReason.
                var updateModel = new UpdateQueueModel()
                {
                    QueueID = pQueueID,
                    Printed = string.IsNullOrEmpty(pReason),
                    FailureReason = pReason
                };

                // PostAsync returns before the server answers and logs a rejected update in its
                // callback, so this catch mainly sees errors raised before sending, such as an
                // empty base URL.
                GetCommunicationWrapper().PostAsync($"UpdatePrinterQueue?pVenueID={mVenueID}", updateModel);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("ServiceUnavailable"))
                {
                    return;
                }
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }
    }
}

/*
 * Drives the print queue end to end: each test starts the API on a free local port over a fresh
 * database file, seeds rows, queues slip items, runs a queue round and then checks which items
 * stay queued and which files appear in a temporary spool folder. RunRoundOn fixes the order of
 * setup, queueing, the round and teardown. The PRINTING_SPOOL environment variable and
 * SdlCache.ActiveVenueID are process-wide state set around each round. Items the round prints
 * leave the queue, and items it cannot print stay with a failure reason.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelraBex.Enums;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSPrintingQueue;
using SdlBase;
using StandalonePOS.Slips;
using Xunit;

namespace Tests.PrintQueue
{
    /// <summary>
    /// Shares the Database collection with the other database test classes, so xUnit runs them one
    /// at a time rather than in parallel over the shared static settings.
    /// </summary>
    [Collection("Database")]
    public class PrintQueueTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port; the listener is
        /// stopped at once so the port can be given to the API, or used as an address that nothing
        /// listens on.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Every item uses tab 10, user 3 and cashup 4, the IDs seeded in RunRoundOn, and only
        /// CashDrawer items get IsCashDrawer. pSet runs before Save so callers can override any
        /// field, and the QueueID read after Save is what callers match against the items left.
        /// </summary>
        static int Queue(SlipTypes pType, int pTerminal, Action<QueueItem> pSet = null)
        {
            var item = new QueueItem() { SlipType = pType, PosTabID = 10, UserID = 3, POSTerminalID = pTerminal, CashupID = 4, IsCashDrawer = pType == SlipTypes.CashDrawer };
            pSet?.Invoke(item);
            Assert.True(item.Save());
            return item.QueueID;
        }

        /// <summary>Queues items (terminal 1 prints on Front, terminal 2 on Back, whose folder is missing), runs one round of
        /// the queue against the API stand-in, waits for its fire-and-forget reports to settle; the items left queued and the spool.</summary>
        static (Dictionary<int, string> Left, string Spool) RunRoundOn(Action pQueueItems, int pExpectedLeft)
        {
            // New database and spool names on each call keep rounds from seeing each other's rows
            // or files.
            var db = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            var spool = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Only Front and Kitchen get folders, so terminal 2's printer and any other printer
            // name have none.
            Directory.CreateDirectory(Path.Combine(spool, "Front"));
            Directory.CreateDirectory(Path.Combine(spool, "Kitchen"));
            var port = FreePort();
            ClubSystemApi.Program.Start(port, db);
            Environment.SetEnvironmentVariable("PRINTING_SPOOL", spool);
            try
            {
                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Seeds terminals 1 (Front) and 2 (Back) with the user, tab, cashup and payout
                    // that Queue's fixed IDs refer to; the terminal names are the printer names
                    // the slips go to.
                    iDB.CreateCommand("INSERT INTO POSTerminals VALUES (1, 'Front'), (2, 'Back'); INSERT INTO Users VALUES (3, 'Anna', 'Smith'); INSERT INTO PosTabs VALUES (10, 'Table 5'); " +
                                      "INSERT INTO TabTransactions VALUES (100, 10, 'Burger', 2, 25.5); INSERT INTO Cashups VALUES (4, 100, 50.25, 20, 5); " +
                                      "INSERT INTO Payouts VALUES (200, 3, '2024-05-01 10:00:00', 12.5, 'Ice delivery')");
                    iDB.ExecuteNonQuery();
                }
                // Items are queued after seeding and before the round, inside the try, so the API
                // is stopped even if a Save assertion fails.
                pQueueItems();
                SdlCache.ActiveVenueID = 1;
                Program.RunRound(new QueueManager($"http://127.0.0.1:{port}"));

                // the outcomes are posted without waiting: wait (bounded) until each item left has its reason
                Dictionary<int, string> left;
                // Polls every 100 ms for at most 10 seconds; after that it returns whatever is
                // queued, so a slow report shows up as a failing assertion instead of a hang.
                var watch = Stopwatch.StartNew();
                do
                {
                    Thread.Sleep(100);
                    left = SlipQueue.LoadAll().ToDictionary(q => q.QueueID, q => q.FailureReason);
                } while ((left.Count != pExpectedLeft || left.Values.Any(string.IsNullOrEmpty)) && watch.ElapsedMilliseconds < 10000);
                return (left, spool);
            }
            finally
            {
                // Runs on every exit path, so the next test starts with no API on this port and no
                // spool override.
                ClubSystemApi.Program.Stop();
                Environment.SetEnvironmentVariable("PRINTING_SPOOL", null);
            }
        }

        /// <summary>
        /// Returns sorted file names only; Directory.GetFiles throws if the printer folder does not
        /// exist, so it is only called for Front.
        /// </summary>
        static string[] Files(string pSpool, string pPrinter) => Directory.GetFiles(Path.Combine(pSpool, pPrinter)).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void ARoundPrintsEachItemAndReportsItsOutcome()
        {
            // The lambda runs inside RunRoundOn, so the ID of the order bound for the missing
            // printer is captured here for the assertion.
            int missing = 0;
            var result = RunRoundOn(() =>
            {
                Queue(SlipTypes.Order, 1, i =>
                {
                    i.ProductsPerPrinterList = new List<POSProductsPerPrinter>() { new POSProductsPerPrinter() { PrinterName = "Kitchen", ProductIDs = new List<int>() { 7 } } };
                    i.OrderItems = new List<PosTransactionListViewDetails>() { new PosTransactionListViewDetails() { ProductID = 7, Description = "Burger", Quantity = 2 } };
                });
                missing = Queue(SlipTypes.Order, 1, i =>
                {
                    i.ProductsPerPrinterList = new List<POSProductsPerPrinter>() { new POSProductsPerPrinter() { PrinterName = "Nowhere", ProductIDs = new List<int>() { 7 } } };
                    i.OrderItems = new List<PosTransactionListViewDetails>() { new PosTransactionListViewDetails() { ProductID = 7, Description = "Burger", Quantity = 2 } };
                });
                Queue(SlipTypes.Docket, 1);
                Queue(SlipTypes.Docket, 1, i => i.PrintRaw = false);
                Queue(SlipTypes.Cashup, 1, i => i.PrintRaw = false);
                Queue(SlipTypes.Payout, 1, i => i.TransactionIDs = new List<int>() { 200 });
                Queue(SlipTypes.CashDrawer, 1);
            }, 1);

            // Only the order routed to 'Nowhere' stays queued, with its reason; every other item
            // printed and was removed.
            Assert.Equal(new Dictionary<int, string>() { { missing, "No printer named 'Nowhere'" } }, result.Left);
            Assert.Contains("2 x Burger", File.ReadAllText(Directory.GetFiles(Path.Combine(result.Spool, "Kitchen")).Single()));
            var front = Files(result.Spool, "Front");
            // Leaving out the drawer file, the four other Front items give two .png files, as many
            // as the items queued with PrintRaw false, and two .txt files.
            Assert.Equal(new[] { ".png", ".png", ".txt", ".txt" }, front.Where(f => f != "cashdrawer.txt").Select(Path.GetExtension).OrderBy(e => e));
            // type3 is the Cashup slip type, which SlipQueueTests lists as 3, so exactly one
            // formatted cashup image is written.
            Assert.Single(front, f => f.EndsWith("-type3-1.png"));
            // One line for the single cash-drawer item.
            Assert.Single(File.ReadAllLines(Path.Combine(result.Spool, "Front", "cashdrawer.txt")));
        }

        [Fact]
        public void EachKindOfItemOnAMissingPrinterKeepsItsReason()
        {
            // All three items are on terminal 2, whose Back printer has no folder, so none can
            // print; 3 is the count RunRoundOn waits for.
            var result = RunRoundOn(() =>
            {
                Queue(SlipTypes.Cashup, 2, i => i.PrintRaw = false);
                Queue(SlipTypes.Docket, 2, i => i.PrintRaw = false);
                Queue(SlipTypes.CashDrawer, 2);
            }, 3);

            Assert.Equal(3, result.Left.Count);
            Assert.All(result.Left.Values, r => Assert.Equal("No printer named 'Back'", r));
            // Nothing falls back to the Front folder.
            Assert.Empty(Files(result.Spool, "Front"));
        }

        [Fact]
        public void ARoundWithTheApiStoppedIsLoggedAndTheNextRoundGoesOn()
        {
            // The log is sent to a temporary file and restored in finally, so the test reads only
            // the lines from its own two rounds.
            var logFile = SdlDB.LogFile;
            SdlDB.LogFile = Path.GetTempFileName();
            try
            {
                SdlCache.ActiveVenueID = 7;
                // FreePort gives a port that nothing listens on, so the round's requests fail.
                var queue = new QueueManager($"http://127.0.0.1:{FreePort()}");
                Program.RunRound(queue);
                Program.RunRound(queue);

                var lines = File.ReadAllLines(SdlDB.LogFile);
                // One line per round: the first failing round does not stop the second, and each
                // logs a code 400 entry.
                Assert.Equal(2, lines.Length);
                Assert.All(lines, l => Assert.Contains("\"Code\":400", l));
            }
            finally
            {
                File.Delete(SdlDB.LogFile);
                SdlDB.LogFile = logFile;
            }
        }
    }
}

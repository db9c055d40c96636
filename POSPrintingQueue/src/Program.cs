using System;
using System.Threading;
using SdlBase;

namespace POSPrintingQueue
{
    /// <summary>
    /// The print queue of a POS terminal: asks the back-end API for what to print every few seconds until stopped.
    /// </summary>
    public class Program
    {
        /// <param name="args">The API's base URL, the venue id, and optionally the seconds between rounds (default 5)</param>
        public static void Main(string[] args)
        {
            // Both the API URL and the venue id are required; without them the usage goes to
            // stderr and the process ends before any round runs.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: POSPrintingQueue.exe API-URL VENUE-ID [SECONDS]");
                return;
            }

            SdlCache.ActiveVenueID = int.Parse(args[1]);
            // An argument that is not a number makes int.Parse throw before the loop starts.
            var seconds = args.Length > 2 ? int.Parse(args[2]) : 5;
            var queue = new QueueManager(args[0]);
            while (true)
            {
                RunRound(queue);
                // The pause counts from the end of a round, so 5 seconds sleeps 5000 ms after each
                // round finishes.
                Thread.Sleep(seconds * 1000);
            }
        }

        /// <summary>
        /// One round of the queue; a failed round is logged and the queue goes on.
        /// </summary>
        public static void RunRound(QueueManager pQueue)
        {
            try
            {
                // Blocking here keeps rounds from overlapping, and GetResult rethrows the task's
                // own exception rather than an AggregateException.
                pQueue.PrintSlips().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so one bad round never stops the loop in
                // Main.
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
            }
        }
    }
}

// Stand-in for the POS terminal's printers (devices): each printer is a folder under the spool folder
// that PRINTING_SPOOL names (default: "spool" beside the program); a printer exists when its folder exists.
using System;
using System.IO;
using System.Threading;

namespace PrintingService
{
    internal static class Spool
    {
        private static int mJobs;

        internal static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("PRINTING_SPOOL");
                return string.IsNullOrEmpty(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spool") : folder;
            }
        }

        /// <summary>"" when the printer exists, otherwise why it cannot print.</summary>
        internal static string Missing(string pPrinterName)
        {
            return !string.IsNullOrEmpty(pPrinterName) && Directory.Exists(Path.Combine(Folder, pPrinterName)) ? "" : $"No printer named '{pPrinterName}'";
        }

        /// <summary>The path of a new job on the printer, without extension; jobs sort in the order they came.</summary>
        internal static string NewJob(string pPrinterName)
        {
            return Path.Combine(Folder, pPrinterName, $"{DateTime.Now:yyyyMMdd-HHmmss-fffffff}-{Interlocked.Increment(ref mJobs)}");
        }
    }
}

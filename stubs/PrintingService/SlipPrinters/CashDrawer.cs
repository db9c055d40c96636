// Stand-in for the cash drawer that hangs on a POS terminal's printer: a kick is a line in cashdrawer.txt in the printer's folder.
using System;
using System.IO;

namespace PrintingService.SlipPrinters
{
    public static class CashDrawer
    {
        /// <summary>Kicks the drawer open; throws when there is no such printer.</summary>
        public static void OpenCashDrawer(string pPrinterName)
        {
            var reason = Spool.Missing(pPrinterName);
            if (reason != "")
            {
                throw new InvalidOperationException(reason);
            }
            File.AppendAllText(Path.Combine(Spool.Folder, pPrinterName, "cashdrawer.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} open{Environment.NewLine}");
        }
    }
}

// Stand-in for the POS terminal's raw (text) slip printing: the slip's text becomes a .txt file in the printer's folder.
using System.IO;

namespace PrintingService
{
    public class UnformattedPrinting
    {
        /// <summary>Prints the text as it is; "" on success, otherwise the reason.</summary>
        public string Print(string pPrinterName, string pSlipText)
        {
            var reason = Spool.Missing(pPrinterName);
            if (reason != "")
            {
                return reason;
            }
            File.WriteAllText(Spool.NewJob(pPrinterName) + ".txt", pSlipText);
            return "";
        }
    }
}

// Stand-in for the POS terminal's formatted printing: Mono's PrintDocument.Print() needs a real printer, so the
// pages are drawn here onto bitmaps (a 3-inch receipt roll cut into 11-inch pages, at 200 dpi) and saved as PNG
// files in the printer's folder.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Reflection;

namespace PrintingService
{
    public class FormattedPrinting
    {
        private const int PageWidth = 300, PageHeight = 1100, Margin = 10; // hundredths of an inch, as in printing
        private const int Scale = 2; // pixels per hundredth of an inch

        /// <summary>Prints the slip's text formatted; "" on success, otherwise the reason.</summary>
        public string Print(int pSlipType, string pPrinterName, string pSlipText)
        {
            var reason = Spool.Missing(pPrinterName);
            if (reason != "")
            {
                return reason;
            }
            var lines = pSlipText.Replace("\r", "").Split('\n');
            var next = 0;
            using (var doc = new PrintDocument())
            using (var font = new Font(FontFamily.GenericMonospace, 8))
            {
                doc.PrintPage += (s, e) =>
                {
                    float y = e.MarginBounds.Top, height = font.GetHeight(e.Graphics);
                    for (; next < lines.Length && y + height <= e.MarginBounds.Bottom; next++, y += height)
                    {
                        e.Graphics.DrawString(lines[next], font, Brushes.Black, e.MarginBounds.Left, y);
                    }
                    e.HasMorePages = next < lines.Length;
                };
                Render(doc, $"{Spool.NewJob(pPrinterName)}-type{pSlipType}");
            }
            return "";
        }

        /// <summary>Prints the document on its printer (PrinterSettings.PrinterName); throws when it cannot.</summary>
        public void Print(PrintDocument pDocument)
        {
            var printer = pDocument.PrinterSettings.PrinterName;
            var reason = Spool.Missing(printer);
            if (reason != "")
            {
                throw new InvalidOperationException(reason);
            }
            Render(pDocument, Spool.NewJob(printer));
        }

        /// <summary>Raises the document's print events page by page, each page drawn on a bitmap saved as pJob-N.png.</summary>
        private static void Render(PrintDocument pDocument, string pJob)
        {
            Raise(pDocument, "OnBeginPrint", new PrintEventArgs());
            var page = new Rectangle(0, 0, PageWidth, PageHeight);
            PrintPageEventArgs args;
            var number = 0;
            do
            {
                using (var bitmap = new Bitmap(PageWidth * Scale, PageHeight * Scale))
                {
                    bitmap.SetResolution(100 * Scale, 100 * Scale);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        graphics.ScaleTransform(Scale, Scale);
                        args = new PrintPageEventArgs(graphics, Rectangle.Inflate(page, -Margin, -Margin), page, new PageSettings());
                        Raise(pDocument, "OnPrintPage", args);
                    }
                    bitmap.Save($"{pJob}-{++number}.png", ImageFormat.Png);
                }
            } while (args.HasMorePages && !args.Cancel);
            Raise(pDocument, "OnEndPrint", new PrintEventArgs());
        }

        private static void Raise(PrintDocument pDocument, string pMethod, EventArgs pArgs)
        {
            typeof(PrintDocument).GetMethod(pMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pDocument, new object[] { pArgs });
        }
    }
}

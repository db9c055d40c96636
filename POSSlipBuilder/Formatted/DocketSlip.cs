/*
 * Builds a PrintDocument that draws a tab's bill from DocketConstructionData: bold account, room
 * and user headers on the first page, then one row per item with its amount right-aligned, then a
 * ruled total row. The row index lives in one variable captured by both event handlers. BeginPrint
 * resets it so the same document can be printed again from the top. PrintPage resumes from it on
 * each new page when rows run past the bottom margin.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using POSSlipBuilder.Models;

namespace POSSlipBuilder.Formatted
{
    /// <summary>
    /// A formatted docket (a tab's bill): account, room and user, then a line per item, then the total.
    /// </summary>
    public class DocketSlip
    {
        public PrintDocument GetPrintDocument(DocketConstructionData pData)
        {
            var doc = new PrintDocument() { DocumentName = $"Docket {pData.SlipQueueID}" };
            // Only the printer name is set here; every other printer and page setting stays at the
            // PrintDocument defaults.
            try
            {
                doc.PrinterSettings.PrinterName = pData.PrinterName;
            }
            catch (NullReferenceException)
            {
                //Mono keeps the name, then fails to load the settings of a printer its CUPS does not list
            }

            // The next row to draw: 0 means nothing is drawn yet, and Lines.Count means the total
            // row.
            var next = 0;
            // Without this reset, a second Print of the same document would start past the total
            // and draw an empty page.
            doc.BeginPrint += (s, e) => next = 0;
            doc.PrintPage += (s, e) =>
            {
                using (var font = new Font(FontFamily.GenericMonospace, 8))
                using (var bold = new Font(font, FontStyle.Bold))
                using (var right = new StringFormat() { Alignment = StringAlignment.Far })
                {
                    var area = e.MarginBounds;
                    float y = area.Top, height = font.GetHeight(e.Graphics);
                    // The headers go only where row 0 has not been drawn yet, which normally means
                    // the first page.
                    if (next == 0)
                    {
                        foreach (var header in new[] { $"Account: {pData.AccountName}", $"Room: {pData.RoomName}", $"User: {pData.UserName}" })
                        {
                            e.Graphics.DrawString(header, bold, Brushes.Black, area.Left, y);
                            y += height;
                        }
                        y += height;
                    }

                    //One row per line, then the total
                    for (; next <= pData.Lines.Count && y + height <= area.Bottom; next++, y += height)
                    {
                        // The loop runs Lines.Count + 1 times; with 3 lines, next goes 0 to 3 and
                        // row 3 is the total.
                        var row = new RectangleF(area.Left, y, area.Width, height);
                        if (next < pData.Lines.Count)
                        {
                            var line = pData.Lines[next];
                            // The description is cut 70 hundredths short of the row so it does not
                            // run under the amount; a quantity of 2.50 shows as "2.5" and 3 shows
                            // as "3".
                            e.Graphics.DrawString($"{line.Quantity:0.##} x {line.Description}", font, Brushes.Black, new RectangleF(row.X, y, row.Width - 70, height));
                            e.Graphics.DrawString($"{line.Amount:0.00}", font, Brushes.Black, row, right);
                        }
                        else
                        {
                            e.Graphics.DrawLine(Pens.Black, area.Left, y, area.Right, y);
                            e.Graphics.DrawString("TOTAL", bold, Brushes.Black, row);
                            e.Graphics.DrawString($"{pData.Total:0.00}", bold, Brushes.Black, row, right);
                        }
                    }
                    // More pages are asked for until the total row (next == Lines.Count) has been
                    // drawn.
                    e.HasMorePages = next <= pData.Lines.Count;
                }
            };
            return doc;
        }
    }
}

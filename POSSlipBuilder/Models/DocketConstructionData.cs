/*
 * Holds what DocketSlip draws: the queue item and printer, three header texts, the item lines and
 * a total. The total is printed as given and is not summed from the lines.
 */
using System.Collections.Generic;

namespace POSSlipBuilder.Models
{
    /// <summary>
    /// What a formatted docket (a tab's bill) is drawn from.
    /// </summary>
    public class DocketConstructionData
    {
        public int SlipQueueID { get; set; }

        public string PrinterName { get; set; }

        public string AccountName { get; set; }

        public string RoomName { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Starts as an empty list, so a docket with no items still prints its headers and a total.
        /// </summary>
        public List<DocketLine> Lines { get; set; } = new List<DocketLine>();

        public decimal Total { get; set; }
    }

    public class DocketLine
    {
        public string Description { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }
    }
}

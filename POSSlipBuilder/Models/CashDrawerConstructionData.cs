namespace POSSlipBuilder.Models
{
    /// <summary>
    /// A cash drawer to open: the printer it hangs on, and the queue item it came from.
    /// </summary>
    public class CashDrawerConstructionData
    {
        public string PrinterName { get; set; }

        public int SlipQueueID { get; set; }
    }
}

namespace POSSlipBuilder.Models
{
    /// <summary>
    /// One slip to print: its text, the printer, and the queue item it came from.
    /// </summary>
    public class SlipData
    {
        public int SlipQueueID { get; set; }

        public bool PrintRaw { get; set; }

        public string PrinterName { get; set; }

        public string SlipText { get; set; }

        /// <summary>The number of the server's BelraBex.Enums.SlipTypes.</summary>
        public int SlipType { get; set; }
    }
}

/*
 * Reports the outcome for one queued slip; SlipQueue.UpdatePOSPrinterQueue uses it to decide
 * whether to delete the row or record a failure.
 */
namespace StandalonePOS.Slips.Models
{
    public class UpdateQueueModel { 
        public int QueueID { get; set; }
        public bool Printed { get; set; }
        public string FailureReason { get; set; }
    }
}

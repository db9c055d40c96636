namespace StandalonePOS.Slips.Interfaces
{
    /// <summary>
    /// An item of the POS slip queue (table SlipQueue); what it holds is asked for through the other slip interfaces.
    /// </summary>
    public interface IQueueItem
    {
    }
}

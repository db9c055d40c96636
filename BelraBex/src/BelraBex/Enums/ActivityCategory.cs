namespace BelraBex.Enums
{
    /// <summary>What an entry of the activity log is about (ActivityLog.Category).</summary>
    public enum ActivityCategory
    {
        /// <summary>
        /// Stored as its number (0), so the members must never be renumbered.
        /// </summary>
        Stock
    }
}

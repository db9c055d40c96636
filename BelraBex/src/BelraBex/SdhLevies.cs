namespace BelraBex
{
    /// <summary>
    /// The total of one levy on a document.
    /// </summary>
    public class Levy
    {
        public int LevyID { get; set; }
        /// <summary>Including the levy's tax.</summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// The tax part of Amount, already included in it, not added to it.
        /// </summary>
        public decimal LevyTax { get; set; }
    }

    /// <summary>
    /// The levies of the table Levies.
    /// </summary>
    public static class SdhLevies
    {
        public static string GetLevyName(int pLevyID)
        {
            // Looked up through GarletorCache, with pLevyID bound as @ID.
            return GarletorCache.ReadString("SELECT Name FROM Levies WHERE LevyID=@ID", pLevyID);
        }
    }
}

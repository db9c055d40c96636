namespace BelraBex
{
    /// <summary>
    /// A rate name (a rate a room is sold at); a package holds more than the room.
    /// </summary>
    public class SdhRateName
    {
        public int RateNameID { get; set; }
        public bool IsPackage { get; set; }
        public string PackageDetails { get; set; }
    }

    /// <summary>
    /// The rate names (GarletorCache.RateNames, from the table RateNames).
    /// </summary>
    public static class SdhRateNames
    {
        /// <summary>True when the rate a reservation is charged (its custom rate if it has one) is a package.</summary>
        public static bool IsPackage(int pRateNameID, int pCustomRateID)
        {
            // A custom rate counts only when above 0; 0 or less falls back to the rate name. A
            // rate missing from the cache is not a package.
            int rateNameID = pCustomRateID > 0 ? pCustomRateID : pRateNameID;
            return GarletorCache.RateNames.Exists(R => R.RateNameID == rateNameID && R.IsPackage);
        }
    }
}

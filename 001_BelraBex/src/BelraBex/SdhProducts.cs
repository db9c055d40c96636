namespace BelraBex
{
    /// <summary>
    /// Products read fresh from the database (GarletorCache keeps the cached ones).
    /// </summary>
    public static class SdhProducts
    {
        /// <summary>The product; null when there is none.</summary>
        public static SdhProduct GetProduct(int pProductID)
        {
            return SdhProduct.Load("WHERE ProductID=@ID", pProductID).Find(p => true);
        }
    }
}

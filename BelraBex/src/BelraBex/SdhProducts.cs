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
            // Find with an always-true predicate returns the first product, or null for an empty
            // list. Every call queries the database and runs OnLoad; the name and sub-category
            // helpers load the whole row too.
            return SdhProduct.Load("WHERE ProductID=@ID", pProductID).Find(p => true);
        }

        /// <summary>The product's sub-category; 0 when there is no such product.</summary>
        public static int GetProductSubCategory(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            return product == null ? 0 : product.SubCategoryID;
        }

        /// <summary>The product's name; empty when there is no such product.</summary>
        public static string GetProductName(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            return product == null ? string.Empty : product.Name;
        }
    }
}

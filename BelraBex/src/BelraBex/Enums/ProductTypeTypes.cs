namespace BelraBex.Enums
{
    /// <summary>What a product type sells (ProductTypes.ProductTypeType).</summary>
    public enum ProductTypeTypes
    {
        /// <summary>
        /// Cast from the stored number. 0 is also what an unset value reads as.
        /// </summary>
        Accommodation = 0,
        NonAccommodation = 1
    }
}

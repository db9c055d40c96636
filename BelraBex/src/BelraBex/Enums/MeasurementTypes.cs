namespace BelraBex.Enums
{
    /// <summary>How a product is measured (SdhProduct.MeasurementTypeID); ProductMeasurementType agrees.</summary>
    public enum MeasurementTypes
    {
        /// <summary>
        /// Matches the stored MeasurementTypeID. 0 is also returned when there is no such product.
        /// </summary>
        Unknown = 0,
        Volume = 1,
        Weight = 2
    }
}

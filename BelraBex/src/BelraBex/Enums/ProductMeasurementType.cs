namespace BelraBex.Enums
{
    /// <summary>How a product is measured (SdhProduct.MeasurementTypeID); MeasurementTypes agrees.</summary>
    public enum ProductMeasurementType
    {
        /// <summary>
        /// Same numbers as MeasurementTypes.Volume and Weight; keep the two in step.
        /// </summary>
        Liquids = 1,
        Weight = 2
    }
}

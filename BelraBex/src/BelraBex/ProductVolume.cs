namespace BelraBex
{
    /// <summary>A volume a product comes in (table ProductVolumes), e.g. "750 ml".</summary>
    public class ProductVolume
    {
        /// <summary>
        /// Matched against SdhProduct.MeasurementID when MeasurementTypeID is Volume; WeightID
        /// likewise for Weight.
        /// </summary>
        public int VolumeID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A weight a product comes in (table ProductWeights), e.g. "500 g".</summary>
    public class ProductWeight
    {
        public int WeightID { get; set; }
        public string Name { get; set; }
    }
}

namespace BelraBex.Structs
{
    /// <summary>A line of goods returned to the supplier (SdlGoodsReturnedDetail).</summary>
    public struct GoodsReturnDetailsStruct
    {
        public int GoodsID;
        public string OrderNumber;
        public int ProductID;
        public decimal UnitsReturned;
        public decimal UnitPrice;
        /// <summary>
        /// A double, unlike the decimal price and units, so it must be converted before it is
        /// combined with them.
        /// </summary>
        public double TaxPercentage;
        public decimal TotalGoodsOnHand;
        public int MeasurementID;
        public int StorageAreaID;
    }
}

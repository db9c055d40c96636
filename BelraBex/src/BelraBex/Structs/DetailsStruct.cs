/*
 * Holds one goods-received line as public fields: product and order number, units received and
 * returned, unit price, discount, tax percentage, measurement unit, total goods on hand and the
 * two categories.
 */
namespace BelraBex.Structs
{
    /// <summary>A line of a goods received voucher (SdlGoodsReceivedDetail).</summary>
    public struct DetailsStruct
    {
        public int GoodsID;
        public string OrderNumber;
        public int ProductID;
        public decimal UnitsReceived;
        public decimal UnitsReturned;
        public decimal UnitPrice;
        public double TaxPercentage;
        public decimal TotalUnits;
        public int MeasurementID;
        public decimal TotalGoodsOnHand;
        public decimal Discount;
        public int CategoryID;
        public int SubCategoryID;
    }
}

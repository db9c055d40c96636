/*
 * Holds one purchase-order line as public fields: product, measurement unit, units ordered and
 * received, tax-inclusive price, receive time and employee, and the cancellation, tax-exclusion
 * and remarks values.
 */
using System;

namespace BelraBex.Structs
{
    /// <summary>A line of a purchase order (GarletorPurchaseOrderDetail).</summary>
    public struct PurchaseOrderDetailsStruct
    {
        public int GoodsID;
        public string OrderNumber;
        public int ProductID;
        public int MeasurementID;
        public decimal UnitsOrdered;
        public decimal UnitsReceived;
        public decimal PriceIncl;
        public DateTime DateTimeRecieved;
        public int EmployeeID;
        public bool IsCancelled;
        public bool ExcludeTax;
        public string Remarks;
    }
}

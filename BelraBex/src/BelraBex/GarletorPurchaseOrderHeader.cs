/*
 * A plain data holder for a purchase order header, with no logic of its own. Its values are set
 * and read by other code.
 */
using System;

namespace BelraBex
{
    /// <summary>
    /// The header of a purchase order (GarletorPurchaseOrderHeader), saved by PurchaseOrderHandler.
    /// </summary>
    public class GarletorPurchaseOrderHeader
    {
        public string OrderNumber { get; set; }
        public string InternalOrderNumber { get; set; }
        public DateTime CaptureDateTime { get; set; }
        public DateTime DeliveryDateTime { get; set; }
        public decimal TaxPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool DiscountInclTax { get; set; }
        public decimal DeliveryCost { get; set; }
        public bool DeliveryCostInclTax { get; set; }
        public string VenueAccountName { get; set; }
        public int SupplierID { get; set; }
        public int SupplierContactID { get; set; }
        /// <summary>
        /// These hold the contact's numbers as text, set separately from SupplierContactID.
        /// </summary>
        public string SupplierContacTelNo { get; set; }
        public string SupplierContacCellNo { get; set; }
        public int UserID { get; set; }
        /// <summary>
        /// An integer, not a bool, so it can hold more than two values.
        /// </summary>
        public int CompletedIndicator { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalTax { get; set; }
        public int StorageAreaID { get; set; }
        /// <summary>
        /// TotalOrderAmount is set separately from TotalAmount and TotalTax; nothing here computes
        /// one from the others.
        /// </summary>
        public decimal TotalOrderAmount { get; set; }
    }
}

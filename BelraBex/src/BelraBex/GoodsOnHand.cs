using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Goods of a goods received voucher that go on hand in a storage area (a row of SdlGoodsOnHand).
    /// </summary>
    public class GoodsOnHand
    {
        public int ProductID { get; set; }
        public string OrderNumber { get; set; }
        public int StorageAreaID { get; set; }
        public decimal UnitsReceived { get; set; }
        public decimal UnitPrice { get; set; }
        public double TaxPercentage { get; set; }
        public int ReceivingUserID { get; set; }

        /// <summary>Sets the voucher's invoice amount and tax total from its lines (units at the unit price excl. tax, plus tax).</summary>
        public static void UpdateOrderTotals(string pOrderNumber)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // E.g. 10 units at 20.00 with TaxPerc 15 give InvoiceAmount 230.00 and InvTaxTotal
                // 30.00. Dividing by 100.0 avoids integer division, and IFNULL makes a voucher
                // with no lines total 0 rather than NULL.
                iDB.CreateCommand("UPDATE SdlGoodsReceivedHeader SET " +
                                  "InvoiceAmount=(SELECT IFNULL(SUM(NumUnitsReceived*UnitPrice*(1+TaxPerc/100.0)),0) FROM SdlGoodsReceivedDetail WHERE OrderNumber=@OrderNumber), " +
                                  "InvTaxTotal=(SELECT IFNULL(SUM(NumUnitsReceived*UnitPrice*TaxPerc/100.0),0) FROM SdlGoodsReceivedDetail WHERE OrderNumber=@OrderNumber) " +
                                  "WHERE OrderNumber=@OrderNumber");
                // One parameter serves all three uses in the statement.
                iDB.AddParameter("@OrderNumber", DbType.String, pOrderNumber);
                iDB.ExecuteNonQuery();
            }
        }
    }
}

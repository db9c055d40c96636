/*
 * Deletes a purchase order by its number: one batched command removes the order's detail rows and
 * then its header row.
 */
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// Purchase orders as a whole.
    /// </summary>
    public static class PurchaseOrderDetails
    {
        /// <summary>Deletes the order: its header and its lines.</summary>
        public static void RemovePurchaseOrder(string pOrderNumber)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The lines are deleted before the header, and both statements share the single
                // @OrderNumber parameter added next.
                iDB.CreateCommand("DELETE FROM GarletorPurchaseOrderDetail WHERE OrderNumber=@OrderNumber; " +
                                  "DELETE FROM GarletorPurchaseOrderHeader WHERE OrderNumber=@OrderNumber");
                iDB.AddParameter("@OrderNumber", DbType.String, pOrderNumber);
                iDB.ExecuteNonQuery();
            }
        }
    }
}

/*
 * Checks the slip queue against a fresh SQLite database per test: items are saved as QueueItem
 * rows, read back through SlipQueue's listings of raw slips, formatted dockets and cash drawers,
 * and then updated or removed after printing. The listings also delete items that cannot yield a
 * slip, while items outside a listing stay queued. Each test relies on the rows the constructor
 * seeds: terminal 1 named Front, user 3, tab 10 with two transactions, cashup 4 and payout 200.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraBex.Enums;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using StandalonePOS.Slips;
using StandalonePOS.Slips.Models;
using Xunit;

[Collection("Database")]
public class SlipQueueTests
{
    public SlipQueueTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own database file
        // through the static DefaultConnection.
        DatabaseHandler.DefaultConnection = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
        {
            iDB.CreateCommand("INSERT INTO POSTerminals VALUES (1, 'Front'); INSERT INTO Users VALUES (3, 'Anna', 'Smith'); INSERT INTO PosTabs VALUES (10, 'Table 5'); " +
                              "INSERT INTO TabTransactions VALUES (100, 10, 'Burger', 2, 25.5), (101, 10, 'Beer', 3, 9); INSERT INTO Cashups VALUES (4, 100, 50.25, 20, 5); " +
                              "INSERT INTO Payouts VALUES (200, 3, '2024-05-01 10:00:00', 12.5, 'Ice delivery')");
            iDB.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The defaults match the seeded rows; pSet runs before Save to set the fields each slip type
    /// needs.
    /// </summary>
    static int Queue(SlipTypes pType, Action<QueueItem> pSet = null)
    {
        QueueItem item = new QueueItem() { SlipType = pType, PosTabID = 10, UserID = 3, POSTerminalID = 1 };
        pSet?.Invoke(item);
        Assert.True(item.Save());
        return item.QueueID;
    }

    /// <summary>
    /// Product 7 goes to Kitchen and Office and product 8 only to Bar; the single order item is
    /// product 7, so Bar has nothing to print.
    /// </summary>
    static void SetOrder(QueueItem pItem)
    {
        pItem.ProductsPerPrinterList = new List<POSProductsPerPrinter>() {
            new POSProductsPerPrinter() { PrinterName = "Kitchen", ProductIDs = new List<int>() { 7 } },
            new POSProductsPerPrinter() { PrinterName = "Bar", ProductIDs = new List<int>() { 8 } },
            new POSProductsPerPrinter() { PrinterName = "Office", ProductIDs = new List<int>() { 7 } } };
        pItem.OrderItems = new List<PosTransactionListViewDetails>() {
            new PosTransactionListViewDetails() { ProductID = 7, Description = "Burger", Quantity = 2 } };
    }

    /// <summary>
    /// True while the item's row still exists.
    /// </summary>
    static bool Queued(int pQueueID) => new QueueItem().Load(pQueueID);

    [Fact]
    public void QueueItemRoundTrips()
    {
        int id = Queue(SlipTypes.Docket, i => { SetOrder(i); i.TransactionIDs = new List<int>() { 100, 101 }; i.AccountName = "Jones"; i.PrintRaw = false; i.IsVoid = true; });
        QueueItem item = new QueueItem();
        Assert.True(item.Load(id));
        Assert.Equal(new object[] { SlipTypes.Docket, 10, 3, 1, "Jones", false, true }, new object[] { item.SlipType, item.PosTabID, item.UserID, item.POSTerminalID, item.AccountName, item.PrintRaw, item.IsVoid });
        Assert.Equal(new[] { 100, 101 }, item.TransactionIDs);
        Assert.Equal(new[] { "Kitchen", "Bar", "Office" }, item.ProductsPerPrinterList.Select(p => p.PrinterName));
        Assert.Equal("Burger", item.OrderItems.Single().Description);

        // Saving an item that already has a QueueID updates that row, as reloading by the same ID
        // below shows the new room name.
        item.RoomName = "12";
        Assert.True(item.Save());
        // PrintFailure stores the reason on the row without removing it.
        Assert.True(QueueItem.PrintFailure(id, "Paper out"));
        item = new QueueItem(id);
        Assert.Equal(new[] { id.ToString(), "12", "Paper out" }, new[] { item.QueueID.ToString(), item.RoomName, item.FailureReason });

        Assert.True(QueueItem.Delete(id));
        Assert.False(Queued(id));
    }

    [Fact]
    public void GetSlipsToPrintGivesEachItemsSlips()
    {
        int order = Queue(SlipTypes.Order, SetOrder);
        int plate = Queue(SlipTypes.PlateControl);
        int docket = Queue(SlipTypes.Docket, i => { i.AccountName = "Jones"; i.UserFirstName = "Anna"; });
        int cashup = Queue(SlipTypes.Cashup, i => i.CashupID = 4);
        int payout = Queue(SlipTypes.Payout, i => i.TransactionIDs = new List<int>() { 200, 999 });
        int formatted = Queue(SlipTypes.Docket, i => i.PrintRaw = false);
        int drawer = Queue(SlipTypes.CashDrawer, i => i.IsCashDrawer = true);
        int old = Queue(SlipTypes.Cashup, i => { i.CashupID = 4; i.DateQueued = DateTime.Now.AddHours(-2); });
        int empty = Queue(SlipTypes.Cashup, i => i.CashupID = 5);

        // The list passes "kitchen" in lower case, yet the result names Kitchen and also Office,
        // which is not in the list; no Bar slip appears because the order has nothing for it.
        var slips = SlipQueue.GetSlipsToPrint(new List<string>() { "kitchen", "Front" });

        // Only raw slips are listed, one per printer for an order; the formatted docket, the cash
        // drawer, the item queued two hours ago and the cashup without a seeded row are left out.
        Assert.Equal(new[] { $"{order} 0 Kitchen", $"{order} 0 Office", $"{plate} 1 Front", $"{docket} 2 Front", $"{cashup} 3 Front", $"{payout} 4 Front" },
            slips.Select(s => $"{s.SlipQueueID} {s.SlipType} {s.PrinterName}"));
        Assert.Contains("2 x Burger", slips[0].SlipText);
        Assert.Contains("Table: Table 5", slips[2].SlipText);
        // 34.50 is 25.5 + 9, the last values of tab 10's two transactions.
        Assert.Contains("TOTAL                              34.50", slips[3].SlipText);
        // 170.25 equals 100 + 50.25 + 20 from cashup 4's row.
        Assert.Contains("TOTAL                             170.25", slips[4].SlipText);
        // Payout 999 has no row, yet the slip is still built, from payout 200.
        Assert.Contains("Ice delivery", slips[5].SlipText);
        // Cashup 5 has no row, so its item is deleted. The others stay queued, including the order
        // that was just listed, until the queue is updated.
        Assert.False(Queued(empty));
        Assert.True(Queued(formatted) && Queued(drawer) && Queued(old) && Queued(order));
    }

    [Fact]
    public void VoidOrderIsMarked()
    {
        Queue(SlipTypes.Order, i => { SetOrder(i); i.IsVoid = true; });
        // With an empty printer list, every slip of the void order still starts with the marker.
        Assert.All(SlipQueue.GetSlipsToPrint(new List<string>()), s => Assert.StartsWith("*** VOID ORDER ***", s.SlipText));
    }

    [Fact]
    public void FormattedDocketsAreBuiltOrMarkedPrinted()
    {
        int docket = Queue(SlipTypes.Docket, i => { i.PrintRaw = false; i.AccountName = "Jones"; i.RoomName = "12"; i.UserFirstName = "Anna"; i.UserLastName = "Smith"; });
        int emptyTab = Queue(SlipTypes.Docket, i => { i.PrintRaw = false; i.PosTabID = 11; });
        Queue(SlipTypes.Docket);

        // Only the docket with PrintRaw false on a tab with transactions is listed: its total is
        // 34.5 over two lines, and UserName joins the first and last names.
        var data = SlipQueue.GetFormattedDocketSlipsToPrint().Single();
        Assert.Equal(new object[] { docket, "Front", "Jones", "12", "Anna Smith", 34.5m, 2 }, new object[] { data.SlipQueueID, data.PrinterName, data.AccountName, data.RoomName, data.UserName, data.Total, data.Lines.Count });
        // Tab 11 has no transactions, so that docket is deleted instead of listed.
        Assert.False(Queued(emptyTab));
    }

    [Fact]
    public void CashDrawerGivesTheTerminalsPrinter()
    {
        int drawer = Queue(SlipTypes.CashDrawer, i => i.IsCashDrawer = true);
        int unknown = Queue(SlipTypes.CashDrawer, i => { i.IsCashDrawer = true; i.POSTerminalID = 2; });
        Queue(SlipTypes.Cashup, i => i.IsCashDrawer = true);

        // Terminal 2 is not seeded, so its drawer item comes back with an empty printer name; the
        // cashup is flagged as a drawer too but is not listed, so the slip type decides.
        Assert.Equal(new[] { $"{drawer} Front", $"{unknown} " }, SlipQueue.GetCashDrawerItemsToOpen().Select(c => $"{c.SlipQueueID} {c.PrinterName}"));
    }

    [Fact]
    public void UpdateRemovesPrintedAndKeepsFailed()
    {
        int printed = Queue(SlipTypes.Cashup), failed = Queue(SlipTypes.Cashup), noReason = Queue(SlipTypes.Cashup);

        Assert.True(SlipQueue.UpdatePOSPrinterQueue(new List<UpdateQueueModel>() {
            new UpdateQueueModel() { QueueID = printed, Printed = true },
            new UpdateQueueModel() { QueueID = failed, FailureReason = "Paper out" },
            new UpdateQueueModel() { QueueID = noReason } }));

        // A row with neither Printed nor a reason is removed just like a printed one; only the
        // failed item stays, with its reason.
        Assert.Equal(new[] { $"{failed} Paper out" }, SlipQueue.LoadAll().Select(q => $"{q.QueueID} {q.FailureReason}"));
    }
}

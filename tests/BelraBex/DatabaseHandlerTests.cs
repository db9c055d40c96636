/*
 * Checks, on a fresh database file for each test, that GarletorSequence hands out distinct,
 * gapless values for one key when eight threads ask at once. It also checks that a handler sharing
 * another handler's transaction can be disposed first without breaking later database use.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

namespace Tests.BelraBex
{
    [Collection("Database")]
    public class DatabaseHandlerTests : DatabaseTest
    {
        [Fact]
        public void ConcurrentRequestsNeverGetTheSameId()
        {
            ConcurrentBag<int> ids = new ConcurrentBag<int>() { GarletorSequence.GetNextValue("SlipQueue") };   // the database file exists before the requests
            Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 150; i++)
                    ids.Add(GarletorSequence.GetNextValue("SlipQueue"));
            })).ToArray();
            foreach (Thread thread in threads) thread.Start();
            foreach (Thread thread in threads) thread.Join();
            // One value is taken before the threads and 8 × 150 inside them, which makes 1,201 in
            // all; sorted, they must equal 1 to 1,201, so any duplicate or skipped value fails.
            Assert.Equal(Enumerable.Range(1, 1201), ids.OrderBy(i => i));
        }

        [Fact]
        public void AHandlerThatSharedATransactionsConnectionLeavesNoClosedOneBehind()
        {
            IDatabase owner = DatabaseHandler.GetDatabaseHandler();
            owner.BeginTransaction().Commit();
            IDatabase sharer = DatabaseHandler.GetDatabaseHandler();
            sharer.BeginTransaction().Commit();
            sharer.Dispose();
            owner.Dispose();

            Assert.Equal(1, GarletorSequence.GetNextValue("SlipQueue"));
        }
    }
}

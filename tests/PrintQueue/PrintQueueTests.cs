using System.IO;
using System.Net;
using System.Net.Sockets;
using POSPrintingQueue;
using SdlBase;
using Xunit;

namespace Tests.PrintQueue
{
    [Collection("Database")]
    public class PrintQueueTests
    {
        [Fact]
        public void ARoundWithTheApiStoppedIsLoggedAndTheNextRoundGoesOn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var logFile = SdlDB.LogFile;
            SdlDB.LogFile = Path.GetTempFileName();
            try
            {
                SdlCache.ActiveVenueID = 7;
                var queue = new QueueManager($"http://127.0.0.1:{port}");
                Program.RunRound(queue);
                Program.RunRound(queue);

                var lines = File.ReadAllLines(SdlDB.LogFile);
                Assert.Equal(2, lines.Length);
                Assert.All(lines, l => Assert.Contains("\"Code\":400", l));
            }
            finally
            {
                File.Delete(SdlDB.LogFile);
                SdlDB.LogFile = logFile;
            }
        }
    }
}

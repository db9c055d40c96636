/*
 * Base for the database tests: the constructor points the default connection and the log at files
 * in a new temporary folder and clears the cached venue, SetVenue inserts one venue row, and
 * Dispose clears the cache again and deletes the folder with everything in it.
 */
using System;
using System.Data;
using System.IO;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace Tests.BelraBex
{
    /// <summary>Each test gets a new database file (as the default connection), a log file and a folder of its own.</summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "belrabex-" + Guid.NewGuid().ToString("N"));

        protected DatabaseTest()
        {
            Directory.CreateDirectory(mFolder);
            // DefaultConnection is static, so every handler opened during the test uses this file;
            // the tests that rely on it share the Database collection, so xUnit doesn't run them
            // in parallel.
            DatabaseHandler.DefaultConnection = "Data Source=" + Path.Combine(mFolder, "test.db");
            Utils.LogFile = Path.Combine(mFolder, "test.log");
            GarletorCache.ActiveVenue = null;
        }

        protected static void SetVenue(int pVenueID, string pExportPath)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("INSERT INTO Venue (VenueID, ExportPath) VALUES (@VenueID, @ExportPath)");
                iDB.AddParameter("@VenueID", DbType.Int32, pVenueID);
                iDB.AddParameter("@ExportPath", DbType.String, pExportPath);
                iDB.ExecuteNonQuery();
            }
            // Cleared after the insert, so no venue cached before it is used.
            GarletorCache.ActiveVenue = null;
        }

        public virtual void Dispose()
        {
            GarletorCache.ActiveVenue = null;
            Directory.Delete(mFolder, true);
        }
    }
}

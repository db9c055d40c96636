/*
 * Loads the venue's settings from the Venue row with the lowest VenueID, and lets the export path
 * be changed. Load fills a new object column by column and puts the confirmation-invoice setting
 * into the nested ConfInvoiceSetupInfo. GarletorCache.ActiveVenue keeps one loaded instance, and
 * ActiveVenueFromDB replaces it with a fresh load. UpdateExportPath changes the in-memory value
 * and the database row for this VenueID together.
 */
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The venue's settings, read from the table Venue.
    /// </summary>
    public class GarletorVenueInfo
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string ExportPath { get; set; }
        public int InterfaceUserID { get; set; }
        public string VATRegNo { get; set; }
        public string EmailManager { get; set; }
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public int CurrencyNumber { get; set; }
        public string CurrencySymbol { get; set; }
        public bool ActivateForeignCurrency { get; set; }
        public bool InvoiceSummarisePackages { get; set; }
        public bool InvoiceExclLevyFromPackage { get; set; }
        public bool ShowSubTotals { get; set; }
        public bool ShowSummary { get; set; }
        /// <summary>
        /// Created with each object, so Load can set ConfPackagesSummariseBy directly. A venue with
        /// no row still has a setup object, with ConfPackagesSummariseBy 0.
        /// </summary>
        public ConfInvoiceSetupInfo ConfInvoiceSetup { get; set; } = new ConfInvoiceSetupInfo();

        /// <summary>The first venue of the database; an empty one when there is none.</summary>
        public static GarletorVenueInfo Load()
        {
            GarletorVenueInfo venue = new GarletorVenueInfo();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The indexes read below follow the column order of this SELECT, so adding a
                // column means shifting every later index. ORDER BY VenueID LIMIT 1 picks the same
                // row that GarletorCache.PDFTemplate reads.
                iDB.CreateCommand("SELECT VenueID, Name, ExportPath, InterfaceUserID, VATRegNo, EmailManager, Longitude, Latitude, CurrencyNumber, CurrencySymbol, " +
                                  "ActivateForeignCurrency, InvoiceSummarisePackages, InvoiceExclLevyFromPackage, ShowSubTotals, ShowSummary, ConfPackagesSummariseBy " +
                                  "FROM Venue ORDER BY VenueID LIMIT 1");
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    // With no venue row, the object keeps its defaults: VenueID 0, strings null
                    // and flags false.
                    if (!reader.Read())
                        return venue;
                    venue.VenueID = iDB.SQLGetId(reader, 0);
                    venue.Name = iDB.SQLGetString(reader, 1);
                    venue.ExportPath = iDB.SQLGetString(reader, 2);
                    venue.InterfaceUserID = iDB.SQLGetId(reader, 3);
                    venue.VATRegNo = iDB.SQLGetString(reader, 4);
                    venue.EmailManager = iDB.SQLGetString(reader, 5);
                    venue.Longitude = iDB.SQLGetString(reader, 6);
                    venue.Latitude = iDB.SQLGetString(reader, 7);
                    // CurrencyNumber is an integer read with SQLGetId, like InterfaceUserID above.
                    venue.CurrencyNumber = iDB.SQLGetId(reader, 8);
                    venue.CurrencySymbol = iDB.SQLGetString(reader, 9);
                    venue.ActivateForeignCurrency = iDB.SQLGetBoolean(reader, 10);
                    venue.InvoiceSummarisePackages = iDB.SQLGetBoolean(reader, 11);
                    venue.InvoiceExclLevyFromPackage = iDB.SQLGetBoolean(reader, 12);
                    venue.ShowSubTotals = iDB.SQLGetBoolean(reader, 13);
                    venue.ShowSummary = iDB.SQLGetBoolean(reader, 14);
                    // This is the only column that goes into the nested object rather than a
                    // property of the venue.
                    venue.ConfInvoiceSetup.ConfPackagesSummariseBy = iDB.SQLGetId(reader, 15);
                }
            }
            return venue;
        }

        public void UpdateExportPath(string pPath)
        {
            // The property is set before the database is written, so it changes even if the update
            // then throws. With VenueID 0 the UPDATE matches no row.
            ExportPath = pPath;
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("UPDATE Venue SET ExportPath=@ExportPath WHERE VenueID=@VenueID");
                iDB.AddParameter("@ExportPath", DbType.String, pPath);
                iDB.AddParameter("@VenueID", DbType.Int32, VenueID);
                iDB.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// How confirmation invoices are laid out.
    /// </summary>
    public class ConfInvoiceSetupInfo
    {
        /// <summary>Below 0: packages are not summarised.</summary>
        public int ConfPackagesSummariseBy { get; set; }
    }
}

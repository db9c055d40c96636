/*
 * Seeds a DBServerClient with a venue, expense types, users and lookup lists, and points SdlDB and
 * SdlCache at it. It then runs the dialog named by the first argument and writes what the server
 * holds once that dialog closes. The seeded values are kept consistent with each other: the
 * taxable expense type uses tax 1 and unit DAY, which exist in the tax and unit lists, and the
 * venue's ESD currency "101" is one of the listed currencies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SdlBase;
using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Enums;
using SdlBase.LordaliaWCF.Structs;
using SdlBase.SemperWCF.Structs;
using SulUtils;

namespace SulUtilsExample
{
    /// <summary>
    /// Opens a SulUtils dialog on the in-memory server: "expensetype [id]" or "venue".
    /// What the server holds afterwards is printed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs the forms.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            DBServerClient lServer = new DBServerClient { SupervisorPassword = "super" };
            lServer.SaveVenue(new SdlVenueInfo
            {
                ReplicateOptionsMaster = 3, ReplicateOptionsSlave1 = 4, ReportServers = "reports1, reports2", LevyHeading = "Tourism levy",
                POSRemoteResIPAddr = "127.0.0.1", POSRemoteResIPPort = 8090,
                Interfaces = new SdlInterfaces { ESDDeviceID = (int)ESDDevices.ePrinterSpoolDSICSID, ESDIP = "127.0.0.1", ESDPort = 9880, ESDCurrency = "101", ZapperCurrency = "ZAR" }
            });
            // Two types take their ids from ExpenseValues; the third uses the plain id 1000.
            foreach (SdlExpenseType lType in new[]
            {
                new SdlExpenseType { ExpenseTypeID = (int)ExpenseValues.DefaultPayment, Name = "Default Payment", Description = "Payment", IsActive = true },
                new SdlExpenseType { ExpenseTypeID = (int)ExpenseValues.BadDebt, Name = "Bad Debt", Description = "Written off", IsActive = true },
                new SdlExpenseType { ExpenseTypeID = 1000, Name = "Parking", Description = "Guest parking", IsActive = true, IsTaxable = true, TaxID = 1, ESDMeasureUnit = "DAY" },
            })
            {
                // A foreach variable cannot be passed by ref, so each item is copied into a local
                // first.
                SdlExpenseType lCopy = lType;
                lServer.SaveExpenseType(ref lCopy);
            }
            lServer.SaveUser(new SdlUser { UserID = 1, Name = "Anna Smith" });
            lServer.SaveUser(new SdlUser { UserID = 2, Name = "Ben Dlamini" });
            // Pairs of display name and code; the venue's ESDCurrency "101" matches UGX.
            lServer.ESDCurrencies.AddRange(new[] { new KeyValuePair<string, string>("UGX", "101"), new KeyValuePair<string, string>("USD", "102") });
            lServer.ZapperCurrencies.AddRange(new[] { new ComboStruct { Text = "ZAR" }, new ComboStruct { Text = "USD" } });
            lServer.MeasurementUnits.AddRange(new[] { new KeyValuePair<string, string>("Piece", "PCE"), new KeyValuePair<string, string>("Day", "DAY"), new KeyValuePair<string, string>("Hour", "HR") });

            // The server and cache must be filled before Application.Run, because the dialogs read
            // them as they open.
            SdlDB.DBServer = lServer;
            SdlCache.ActiveUserID = 1;
            SdlCache.Interfaces = lServer.LoadVenue().Interfaces;
            // VAT is marked default, so SdlCache.GetDefaultTaxID returns 1.
            SdlCache.Taxes = new List<TaxInfo> { new TaxInfo { mTaxID = 1, mName = "VAT 15%", mIsActive = true, mIsDefault = true }, new TaxInfo { mTaxID = 2, mName = "Zero rated", mIsActive = true } };
            // Keys follow the "Table.Column" form that SdlCache.UIColumnLength builds, so lookups
            // for SdlExpenseTypes Name return 15.
            SdlCache.UIColumnLengths["SdlExpenseTypes.Name"] = 15;
            SdlCache.UIColumnLengths["SdlExpenseTypes.Description"] = 50;

            // With no arguments the name is "", which falls through to the usage line.
            string lDialog = args.Length > 0 ? args[0] : "";
            if (lDialog == "venue")
            {
                // Application.Run blocks until the form closes, so the venue loaded next reflects
                // whatever the dialog saved.
                Application.Run(new SuhVenueForm());
                SdlVenueInfo lVenue = lServer.LoadVenue();
                Console.WriteLine($"Replication master {lVenue.ReplicateOptionsMaster}, slave1 {lVenue.ReplicateOptionsSlave1}, slave2 {lVenue.ReplicateOptionsSlave2}; report servers '{lVenue.ReportServers}'");
                Console.WriteLine($"Formats {string.Join(",", lVenue.DocumentFormats)}, templates {string.Join(",", lVenue.DocumentTemplates)}; ESD device {lVenue.Interfaces.ESDDeviceID} at {lVenue.Interfaces.ESDIP}:{lVenue.Interfaces.ESDPort} from {lVenue.Interfaces.ESDStartDate:d}");
                Console.WriteLine($"ESD currency {lVenue.Interfaces.ESDCurrency}, Zapper currency {lVenue.Interfaces.ZapperCurrency}, Booking.com review user {lVenue.Interfaces.BDCReviewUserID}");
                Console.WriteLine($"Remote res {lVenue.POSRemoteResIPAddr}:{lVenue.POSRemoteResIPPort}, BBID '{lVenue.NightsBridgeBBID}', casual sales {lVenue.POSRemoteResPostCasualSales}, gratuities RES {lVenue.ManageRESGratuities} POS {lVenue.ManagePOSGratuities}");
            }
            else if (lDialog == "expensetype")
            {
                // An id given as the second argument is parsed with int.Parse, which throws when
                // it is not a number; without one, 0 is passed.
                Application.Run(new SuhExpenseTypes(0, args.Length > 1 ? int.Parse(args[1]) : 0));
                foreach (SdlExpenseType lType in lServer.LoadAllExpenseTypes())
                    Console.WriteLine($"{lType.ExpenseTypeID} {lType.Name}: {lType.Description}, active {lType.IsActive}, taxed {lType.IsTaxable} (tax {lType.TaxID}), ESD unit {lType.ESDMeasureUnit}");
                // Lists what the server recorded while the dialog ran, one entry per line.
                lServer.Activities.ForEach(Console.WriteLine);
            }
            else Console.WriteLine("usage: SulUtilsExample expensetype [id] | venue");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BelraBex;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBexExample
{
    /// <summary>
    /// Runs the jobs of BelraBex on a database file: BelraBexExample.exe &lt;database file&gt; &lt;job&gt; [arguments].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: BelraBexExample.exe <database file> venue|price|areas|export|guest|efris ...");
                return 1;
            }
            DatabaseHandler.DefaultConnection = "Data Source=" + args[0];
            string[] a = args.Skip(2).ToArray();
            switch (args[1])
            {
                case "venue":
                    SetVenue(int.Parse(a[0]), a.Length > 1 ? a[1] : "");
                    break;
                case "price":
                    Price(a);
                    break;
                case "areas":
                    Areas(a);
                    break;
                case "export":
                    Export(a[0]);
                    break;
                case "guest":
                    Guest(a);
                    break;
                case "efris":
                    Efris(a);
                    break;
                default:
                    Console.WriteLine("unknown job " + args[1]);
                    return 1;
            }
            return 0;
        }

        /// <summary>venue &lt;id&gt; [export path]: the venue the server runs for (the host's setup).</summary>
        static void SetVenue(int pVenueID, string pExportPath)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("DELETE FROM Venue; INSERT INTO Venue (VenueID, Name, ExportPath) VALUES (@VenueID, 'Venue', @ExportPath)");
                iDB.AddParameter("@VenueID", DbType.Int32, pVenueID);
                iDB.AddParameter("@ExportPath", DbType.String, pExportPath);
                iDB.ExecuteNonQuery();
            }
            Console.WriteLine("venue " + GarletorCache.ActiveVenueFromDB.VenueID + " export path '" + GarletorCache.ActiveVenue.ExportPath + "'");
        }

        /// <summary>price gpamount|priceexcl|priceincl|gppercent &lt;cost&gt; &lt;value&gt; &lt;tax %&gt; [untaxed]</summary>
        static void Price(string[] a)
        {
            decimal cost = decimal.Parse(a[1], CultureInfo.InvariantCulture);
            decimal value = decimal.Parse(a[2], CultureInfo.InvariantCulture);
            decimal tax = decimal.Parse(a[3], CultureInfo.InvariantCulture);
            bool taxable = !(a.Length > 4 && a[4] == "untaxed");
            ProductCalculationType.CalculationType c;
            switch (a[0])
            {
                case "gpamount": c = ProductCalculationType.CalculateAmountsFromGpAmount(value, cost, tax, taxable); break;
                case "priceexcl": c = ProductCalculationType.CalculateAmountsFromPriceExcl(value, cost, tax, taxable); break;
                case "priceincl": c = ProductCalculationType.CalculateAmountsFromPriceIncl(value, cost, tax, taxable); break;
                case "gppercent": c = ProductCalculationType.CalculateAmountsFromGpPercent(value, cost, tax, taxable); break;
                default: Console.WriteLine("unknown calculation " + a[0]); return;
            }
            Console.WriteLine($"price incl {c.mPriceIncl:0.####}  price excl {c.mPriceExcl:0.####}  GP {c.mGpAmount:0.####} ({c.mGpPercentage:0.####} %)");
        }

        /// <summary>areas save &lt;countries&gt; &lt;provinces&gt; &lt;cities&gt; &lt;suburbs&gt; (comma lists) | areas load</summary>
        static void Areas(string[] a)
        {
            OnlineOrderingSupportedAreas areas = new OnlineOrderingSupportedAreas();
            if (a[0] == "save")
            {
                areas.Countries = split(a, 1);
                areas.Provinces = split(a, 2);
                areas.Cities = split(a, 3);
                areas.Suburbs = split(a, 4);
                Console.WriteLine("saved: " + areas.Save());
                areas = new OnlineOrderingSupportedAreas();
            }
            areas.Load();
            Console.WriteLine("countries: " + string.Join(" | ", areas.Countries));
            Console.WriteLine("provinces: " + string.Join(" | ", areas.Provinces));
            Console.WriteLine("cities:    " + string.Join(" | ", areas.Cities));
            Console.WriteLine("suburbs:   " + string.Join(" | ", areas.Suburbs));
        }

        static List<string> split(string[] a, int pIndex)
        {
            return a.Length > pIndex && a[pIndex] != "" ? a[pIndex].Split(',').ToList() : new List<string>();
        }

        /// <summary>export &lt;zip name&gt;: the files waiting in the venue's export folder, as a zip (the folder is then cleared).</summary>
        static void Export(string pZipName)
        {
            PastelSageFileHandler handler = new PastelSageFileHandler();
            Console.WriteLine("export folder: " + handler.GetExportPath());
            try
            {
                byte[] zip = handler.GetExportAsZipFileBytes(pZipName);
                using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                    foreach (ZipArchiveEntry entry in archive.Entries)
                        Console.WriteLine($"  {entry.FullName} ({entry.Length} bytes)");
                Console.WriteLine($"zip {pZipName}: {zip.Length} bytes; files left in the folder: {Directory.GetFiles(handler.GetExportPath()).Length}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("refused: " + ex.Message);
            }
        }

        /// <summary>guest save &lt;url&gt; &lt;field[*]&gt;... (* = mandatory) | guest load &lt;url&gt;</summary>
        static void Guest(string[] a)
        {
            GuestAPIClient.DefaultUrl = a[1];
            if (a[0] == "save")
            {
                SPMS2CRS.GuestRegistrationSetup setup = new SPMS2CRS.GuestRegistrationSetup();
                foreach (string field in a.Skip(2))
                    setup.Fields.Add(new SPMS2CRS.GuestRegistrationField { Name = field.TrimEnd('*'), Mandatory = field.EndsWith("*") });
                Console.WriteLine("saved: " + GuestRegistrationSetup.SaveSetupInfo(setup));
            }
            SPMS2CRS.GuestRegistrationSetup info = new GuestRegistrationSetup().RegistrationSetupInfo;
            if (info == null)
                Console.WriteLine("no setup for venue " + GarletorCache.ActiveVenue.VenueID);
            else
                foreach (SPMS2CRS.GuestRegistrationField field in info.Fields)
                    Console.WriteLine($"  {field.Name}{(field.Mandatory ? " (mandatory)" : "")}");
        }

        /// <summary>
        /// efris &lt;host:port&gt; setup &lt;venue TIN&gt; &lt;device no&gt; &lt;currency value&gt; &lt;start date&gt; | sign | goods [code] | categories [code] |
        /// post | map | stock &lt;GRV order number&gt; | taxpayer &lt;TIN&gt; | units | currencies | key: the venue's EFRIS device at host:port.
        /// </summary>
        static void Efris(string[] a)
        {
            string[] host = a[0].Split(':');
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                if (a[1] == "setup")
                {
                    iDB.CreateCommand("UPDATE Venue SET VATRegNo=@TIN; DELETE FROM Interfaces; INSERT INTO Interfaces (ESDPosSerialNumber, ESDCurrency, ESDStartDate) VALUES (@Device, @Currency, @Start)");
                    iDB.AddParameter("@TIN", DbType.String, a[2]);
                    iDB.AddParameter("@Device", DbType.String, a[3]);
                    iDB.AddParameter("@Currency", DbType.String, a[4]);
                    iDB.AddParameter("@Start", DbType.DateTime, DateTime.Parse(a[5], CultureInfo.InvariantCulture));
                    iDB.ExecuteNonQuery();
                }
                iDB.CreateCommand("UPDATE Interfaces SET ESDHostName=@Host, ESDPort=@Port");
                iDB.AddParameter("@Host", DbType.String, host[0]);
                iDB.AddParameter("@Port", DbType.Int32, int.Parse(host[1]));
                iDB.ExecuteNonQuery();
            }
            GarletorVenueInfo venue = GarletorCache.ActiveVenue;
            GarletorInterfaces settings = GarletorCache.Interfaces;
            string code = a.Length > 2 ? a[2] : "", message = "";
            bool result = true;
            switch (a[1])
            {
                case "setup":
                    Console.WriteLine($"venue TIN {venue.VATRegNo}, device {settings.ESDPosSerialNumber} at {settings.ESDHostName}:{settings.ESDPort}, currency {settings.ESDCurrency}, since {settings.ESDStartDate:yyyy-MM-dd}");
                    return;
                case "sign":
                    List<SdhInvoice> unsigned = SdhInvoice.getUnsignedESDInvoices(settings.ESDStartDate);
                    if (unsigned.Count > 0)
                        EfrisESDInterface.SignInvoice(unsigned[0], -1, null, venue, venue.InterfaceUserID, "");
                    using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                    {
                        iDB.CreateCommand("SELECT InvoiceID, IsCreditNote, ESDPrinted, ESDInvoiceNumber, ESDAntifakeCode, ESDReferenceNo, ESDQRCode FROM Invoices ORDER BY InvoiceID");
                        using (var reader = iDB.ExecuteReader())
                            while (reader.Read())
                                Console.WriteLine($"{(iDB.SQLGetBoolean(reader, 1) ? "credit note" : "invoice")} {iDB.SQLGetId(reader, 0)}: " +
                                    (iDB.SQLGetBoolean(reader, 2) ? $"signed {iDB.SQLGetString(reader, 3)}{iDB.SQLGetString(reader, 5)} {iDB.SQLGetString(reader, 4)} {iDB.SQLGetString(reader, 6)}" : "unsigned"));
                    }
                    return;
                case "goods":
                    foreach (JObject goods in EfrisESDInterface.GetGoods(venue, settings, code))
                        Console.WriteLine($"{goods["goodsCode"]}  {goods["goodsName"]}  {goods["measureUnit"]}  {goods["commodityCategoryCode"]}  price {goods["unitPrice"]}  stock {goods["stock"]}");
                    return;
                case "categories":
                    foreach (JObject category in EfrisESDInterface.GetCommodityCategories(venue, settings, code))
                        Console.WriteLine($"{category["commodityCategoryCode"]}  {category["commodityCategoryName"]}");
                    return;
                case "post":
                    JArray known = EfrisESDInterface.GetGoods(venue, settings);
                    result = EfrisESDInterface.PostGoods(GarletorCache.Products, known, out message) && EfrisESDInterface.PostGoods(GarletorCache.ExpenseTypes, known, out message);
                    break;
                case "map":
                    result = EfrisESDInterface.DoMapping(settings, out message);
                    break;
                case "stock":
                    result = EfrisESDInterface.UpdateStock(code, out message);
                    break;
                case "taxpayer":
                    GarletorContact contact = EfrisESDInterface.ValidateTaxPayer(code);
                    Console.WriteLine(contact.BuyerRegName == null ? "unknown TIN " + code : $"{contact.BuyerRegName}, {contact.BuyerAddress} ({contact.BuyerType})");
                    return;
                case "units":
                case "currencies":
                    foreach (KeyValuePair<string, string> entry in a[1] == "units" ? EfrisESDInterface.GetMeasurementUnits(venue) : EfrisESDInterface.GetCurrencies(venue))
                        Console.WriteLine($"{entry.Value}  {entry.Key}");
                    return;
                case "key":
                    Console.WriteLine("key requested: '" + EfrisESDInterface.GetPrivateKey(venue) + "'");
                    return;
                default:
                    Console.WriteLine("unknown efris job " + a[1]);
                    return;
            }
            Console.WriteLine((result ? "done" : "failed") + (message == "" ? "" : ": " + message));
        }
    }
}

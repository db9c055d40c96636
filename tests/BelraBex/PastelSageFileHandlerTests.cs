/*
 * Tests the accounting export handler against a venue row inserted for each test. The export
 * folder is the venue's ExportPath plus Export, and an empty ExportPath falls back to an
 * Accounting folder in the program's base directory. GetExportAsZipFileBytes zips the export files
 * into bytes, empties the folder and refuses bad zip names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BelraBex;
using Xunit;

namespace Tests.BelraBex
{
    [Collection("Database")]
    public class PastelSageFileHandlerTests : DatabaseTest
    {
        static readonly string mSep = Path.DirectorySeparatorChar.ToString();

        [Fact]
        public void ExportFilesComeBackAsZipAndAreCleared()
        {
            string root = Path.Combine(mFolder, "Accounts");
            SetVenue(3, root);
            PastelSageFileHandler handler = new PastelSageFileHandler();
            string exportPath = handler.GetExportPath();

            // ExportPath is stored without a trailing separator, yet the handler's path ends in
            // one and the cached venue's ExportPath gains one too.
            Assert.Equal(root + mSep + "Export" + mSep, exportPath);
            Assert.Equal(root + mSep, GarletorCache.ActiveVenueFromDB.ExportPath);
            File.WriteAllText(exportPath + "invoices.csv", "1,2");
            File.WriteAllText(exportPath + "customers.csv", "abc");

            // The two files written above must come back as the only archive entries, and
            // afterwards neither they nor a zip file are left on disk.
            byte[] zip = handler.GetExportAsZipFileBytes("pastel.zip");
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                Assert.Equal(new[] { "customers.csv", "invoices.csv" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(exportPath));
            Assert.False(File.Exists(Path.Combine(root, "pastel.zip")));
        }

        [Fact]
        public void EmptyExportPathBecomesTheDefault()
        {
            SetVenue(3, "");
            string accounting = AppDomain.CurrentDomain.BaseDirectory + mSep + "Accounting" + mSep;
            Assert.Equal(Path.Combine(accounting, "Export") + mSep, new PastelSageFileHandler().GetExportPath());
            Assert.Equal(accounting, GarletorCache.ActiveVenueFromDB.ExportPath);
        }

        [Theory]
        [InlineData("", "Zip file name is required")]
        [InlineData("pastel.rar", "Zip file name must end with .zip")]
        public void ZipNameIsRefused(string pName, string pMessage)
        {
            SetVenue(3, mFolder);
            // Both bad names throw a plain Exception, checked by its exact type and message.
            Assert.Equal(pMessage, Assert.Throws<Exception>(() => new PastelSageFileHandler().GetExportAsZipFileBytes(pName)).Message);
        }
    }
}

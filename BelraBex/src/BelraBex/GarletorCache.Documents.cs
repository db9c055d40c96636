using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace BelraBex
{
    /// <summary>
    /// What documents (BookmarkClass) read: rate names, currency codes, the tax name, the PDF template, amounts.
    /// </summary>
    public static partial class GarletorCache
    {
        static global::CurrencyCodes.CurrencyCodes mCurrencyCodes;
        static List<SdhRateName> mRateNames;

        public static global::CurrencyCodes.CurrencyCodes CurrencyCodes
        {
            // Built on first use. Setting null makes the next read build a new one.
            get { return mCurrencyCodes ?? (mCurrencyCodes = new global::CurrencyCodes.CurrencyCodes()); }
            set { mCurrencyCodes = value; }
        }

        public static List<SdhRateName> RateNames
        {
            get
            {
                // Read once and kept. Set it to null to read the table again after it changes.
                return mRateNames ?? (mRateNames = loadList("SELECT RateNameID, IsPackage, PackageDetails FROM RateNames",
                    (iDB, r) => new SdhRateName { RateNameID = iDB.SQLGetId(r, 0), IsPackage = iDB.SQLGetBoolean(r, 1), PackageDetails = iDB.SQLGetString(r, 2) }));
            }
            set { mRateNames = value; }
        }

        /// <summary>The layout of the venue's PDF documents (column Venue.PDFTemplate); 0 when not set.</summary>
        public static int PDFTemplate
        {
            get
            {
                // Read fresh on every call, not cached. TryParse leaves 0 when there is no venue
                // or the text is empty or not numeric.
                int.TryParse(ReadString("SELECT PDFTemplate FROM Venue ORDER BY VenueID LIMIT 1"), out int template);
                return template;
            }
        }

        /// <summary>True when the product type sells things other than accommodation.</summary>
        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            return GetProductType(pProductTypeID).ProductTypeType == Enums.ProductTypeTypes.NonAccommodation;
        }

        /// <summary>An amount in the venue's currency, e.g. R 1,234.50.</summary>
        public static string FormatToCurrencyString(decimal pAmount)
        {
            // Trim drops the leading space when CurrencySymbol is empty, leaving just the amount.
            return (ActiveVenue.CurrencySymbol + " " + pAmount.CurrenceyFormat()).Trim();
        }

        /// <summary>The name of the venue's default tax (e.g. VAT).</summary>
        public static string GetDefaultTaxName()
        {
            // With several defaults, the lowest TaxID wins. Returns empty when there is none.
            return ReadString("SELECT Name FROM Taxes WHERE IsDefault=1 ORDER BY TaxID LIMIT 1");
        }

        /// <summary>The first column of the first row the query finds, as text; empty when none. @ID is pID.</summary>
        public static string ReadString(string pSql, int pID = 0)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand(pSql);
                // @ID is always bound, even when the query does not use it.
                iDB.AddParameter("@ID", DbType.Int32, pID);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                    return reader.Read() ? iDB.SQLGetString(reader, 0) : string.Empty;
            }
        }
    }
}

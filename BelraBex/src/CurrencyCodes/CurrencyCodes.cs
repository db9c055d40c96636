/*
 * Loads every row of the CurrencyCodes table into memory once, in the constructor, and then
 * answers lookups from that list without touching the database again. The constructor opens a
 * handler, reads Number and Code row by row, and disposes the reader and the handler before
 * returning; GetCode does a linear search by number.
 */
using System.Collections.Generic;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace CurrencyCodes
{
    /// <summary>
    /// The currency codes by ISO number (e.g. 840 USD), from the table CurrencyCodes.
    /// </summary>
    public class CurrencyCodes
    {
        readonly List<CurrencyCode> mCodes = new List<CurrencyCode>();

        public List<CurrencyCode> CurrCodes
        {
            get { return mCodes; }
        }

        public CurrencyCodes()
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT Number, Code FROM CurrencyCodes");
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                        mCodes.Add(new CurrencyCode { Number = iDB.SQLGetId(reader, 0), Code = iDB.SQLGetString(reader, 1) });
                }
            }
        }

        /// <summary>The code of the currency; empty when it is not known.</summary>
        public string GetCode(int pCurrencyNumber)
        {
            // Find returns null when no entry matches, and GetCode turns that into an empty
            // string; with duplicate numbers the first row read wins.
            CurrencyCode code = mCodes.Find(C => C.Number == pCurrencyNumber);
            return code == null ? string.Empty : code.Code;
        }
    }

    public class CurrencyCode
    {
        public int Number { get; set; }
        public string Code { get; set; }
    }
}

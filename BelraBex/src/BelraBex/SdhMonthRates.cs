using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// What a package (a rate name) holds in a month, from the table MonthRates.
    /// </summary>
    public class SdhMonthRates
    {
        /// <summary>The items of the package loaded last; null when it has none in that month.</summary>
        public List<MonthRateVal> mRateVals;

        /// <summary>The month and year loaded last.</summary>
        public int mMonth, mYear;

        /// <summary>
        /// Replaces what the last Load left. mMonth and mYear are set even when the package has no
        /// rows, so they always tell which month the current mRateVals, possibly null, belongs to.
        /// </summary>
        public void Load(int pRateNameID, int pMonth, int pYear)
        {
            List<MonthRateVal> rateVals = new List<MonthRateVal>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT RateNameID, ProductID, ProductTypeID, InvoiceDescription FROM MonthRates WHERE RateNameID=@RateNameID AND Month=@Month AND Year=@Year");
                iDB.AddParameter("@RateNameID", DbType.Int32, pRateNameID);
                iDB.AddParameter("@Month", DbType.Int32, pMonth);
                iDB.AddParameter("@Year", DbType.Int32, pYear);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    while (reader.Read())
                        rateVals.Add(new MonthRateVal
                        {
                            mRateNameID = iDB.SQLGetId(reader, 0),
                            mProductID = iDB.SQLGetId(reader, 1),
                            mProductTypeID = iDB.SQLGetId(reader, 2),
                            mInvoiceDescription = iDB.SQLGetString(reader, 3)
                        });
                }
            }
            // An empty result is stored as null, not as an empty list, so callers must test for
            // null before iterating.
            mRateVals = rateVals.Count > 0 ? rateVals : null;
            mMonth = pMonth;
            mYear = pYear;
        }
    }

    /// <summary>
    /// One item of a package in a month: a product, or a product type, and how the invoice describes it.
    /// </summary>
    public struct MonthRateVal
    {
        /// <summary>
        /// The same as the RateNameID given to Load, since the query filters on it.
        /// </summary>
        public int mRateNameID;
        public int mProductID;
        public int mProductTypeID;
        public string mInvoiceDescription;
    }
}

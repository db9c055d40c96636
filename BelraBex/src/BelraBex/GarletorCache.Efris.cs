/*
 * Loads the expense types and levies that the fiscal-device code reads, and keeps them in static
 * fields. It also reads a tax on each call. Each list property fills its backing field from the
 * database on the first read while the field is null, using loadList from the Stock part of this
 * class. The list is kept until its setter replaces it, so setting null makes the next read query
 * the database again. GetTaxInfo is never cached, so it always sees the current Taxes row.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SBase;

namespace BelraBex
{
    /// <summary>
    /// What the fiscal device interface (EfrisESDInterface) reads: expense types, levies, taxes.
    /// </summary>
    public static partial class GarletorCache
    {
        static List<GarletorExpenseType> mExpenseTypes;
        static List<Structs.LevyInfo> mLevies;

        public static List<GarletorExpenseType> ExpenseTypes
        {
            get
            {
                // Ordered by Name, so callers see the types alphabetically. Each row is read by
                // column position, so the order of the SELECT must match indexes 0 to 6.
                return mExpenseTypes ?? (mExpenseTypes = loadList("SELECT ExpenseTypeID, Name, ESDIsService, ESDGoodsCode, ESDMeasureUnit, ESDCategoryCode, ESDName FROM ExpenseTypes ORDER BY Name",
                    (iDB, r) => new GarletorExpenseType
                    {
                        ExpenseTypeID = iDB.SQLGetId(r, 0),
                        Name = iDB.SQLGetString(r, 1),
                        ESDIsService = iDB.SQLGetBoolean(r, 2),
                        ESDGoodsCode = iDB.SQLGetString(r, 3),
                        ESDMeasureUnit = iDB.SQLGetString(r, 4),
                        ESDCategoryCode = iDB.SQLGetString(r, 5),
                        ESDName = iDB.SQLGetString(r, 6)
                    }));
            }
            set { mExpenseTypes = value; }
        }

        public static List<Structs.LevyInfo> Levies
        {
            get
            {
                // AmountType is read as an integer and cast to LevyAmountTypes, so 0 becomes Fixed
                // and 1 becomes Percentage. The amount is converted from the raw column value by
                // Utils.SQLGetDouble.
                return mLevies ?? (mLevies = loadList("SELECT LevyID, AmountType, Amount, ESDTaxCategoryCode FROM Levies ORDER BY LevyID",
                    (iDB, r) => new Structs.LevyInfo
                    {
                        mLevyID = iDB.SQLGetId(r, 0),
                        mAmountType = (Enums.LevyAmountTypes)iDB.SQLGetId(r, 1),
                        mAmount = Utils.SQLGetDouble(r.GetValue(2)),
                        mESDTaxCategoryCode = iDB.SQLGetString(r, 3)
                    }));
            }
            set { mLevies = value; }
        }

        /// <summary>The tax; an empty one when there is none.</summary>
        public static Structs.TaxInfo GetTaxInfo(int pTaxID)
        {
            // Find(t => true) takes the first row the query returns. When no row exists it gives
            // the default of Structs.TaxInfo. The id is appended to the SQL text, not passed as a
            // parameter.
            return loadList("SELECT Name, Percentage, ESDTaxCategoryCode FROM Taxes WHERE TaxID=" + pTaxID,
                (iDB, r) => new Structs.TaxInfo { mName = iDB.SQLGetString(r, 0), mPercentage = Utils.SQLGetDouble(r.GetValue(1)), mESDTaxCategoryCode = iDB.SQLGetString(r, 2) })
                .Find(t => true);
        }

        /// <summary>
        /// Forwards to the ConvertJsonToString extension method, so code that holds the cache can
        /// call it directly.
        /// </summary>
        public static string ConvertJsonToString(JObject pValue)
        {
            return pValue.ConvertJsonToString();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SdlBase.LordaliaWCF;
using SdlBase.LordaliaWCF.Structs;

namespace SdlBase
{
    /// <summary>
    /// The desktop client's cache of what it has read from its server.
    /// </summary>
    public static class SdlCache
    {
        public static int ActiveVenueID { get; set; }

        public static int ActiveUserID { get; set; }

        /// <summary>The active venue's interface settings.</summary>
        public static SdlInterfaces Interfaces { get; set; } = new SdlInterfaces();

        public static List<SdlExpenseType> ExpenseTypes { get; set; }

        public static List<TaxInfo> Taxes { get; set; } = new List<TaxInfo>();

        /// <summary>Lengths of the database's text columns, keyed "Table.Column".</summary>
        public static Dictionary<string, int> UIColumnLengths { get; } = new Dictionary<string, int>();

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        /// <summary>The id of the default tax type, -1 when there is none.</summary>
        public static int GetDefaultTaxID()
        {
            return Taxes.FirstOrDefault(T => T.mIsDefault)?.mTaxID ?? -1;
        }

        /// <summary>The length of a text column, 0 when unknown.</summary>
        public static int UIColumnLength(string pTable, string pColumn)
        {
            return UIColumnLengths.TryGetValue(pTable + "." + pColumn, out int lLength) ? lLength : 0;
        }
    }
}

using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// What the fiscal device (ESD, EFRIS) knows of a product: columns of Products.
    /// </summary>
    public partial class SdhProduct
    {
        /// <summary>The selling price incl. tax.</summary>
        public decimal Price { get; set; }
        /// <summary>A product that is never sold (e.g. an ingredient): the ESD does not know it.</summary>
        public bool NeverSold { get; set; }
        public bool ESDIsService { get; set; }
        public string ESDGoodsCode { get; set; }
        public string ESDMeasureUnit { get; set; }
        public string ESDCategoryCode { get; set; }
        public string ESDName { get; set; }

        /// <summary>
        /// Runs for each row SdhProduct.Load reads, while the reader is still on that row. Columns
        /// are found by name, not position, because Load relies on the SELECT * order only for the
        /// first fifteen. A column missing from Products makes GetOrdinal throw.
        /// </summary>
        partial void OnLoad(IDatabase pDB, DbDataReader pReader)
        {
            Price = pDB.SQLGetDecimal(pReader, pReader.GetOrdinal("Price"));
            NeverSold = pDB.SQLGetBoolean(pReader, pReader.GetOrdinal("NeverSold"));
            ESDIsService = pDB.SQLGetBoolean(pReader, pReader.GetOrdinal("ESDIsService"));
            ESDGoodsCode = pDB.SQLGetString(pReader, pReader.GetOrdinal("ESDGoodsCode"));
            ESDMeasureUnit = pDB.SQLGetString(pReader, pReader.GetOrdinal("ESDMeasureUnit"));
            ESDCategoryCode = pDB.SQLGetString(pReader, pReader.GetOrdinal("ESDCategoryCode"));
            ESDName = pDB.SQLGetString(pReader, pReader.GetOrdinal("ESDName"));
        }

        /// <summary>
        /// Called by Save only after its own UPDATE changed a row, and on the same handler; the row
        /// count of this second UPDATE is not checked.
        /// </summary>
        partial void OnSave(IDatabase pDB)
        {
            pDB.CreateCommand("UPDATE Products SET Price=@Price, NeverSold=@NeverSold, ESDIsService=@ESDIsService, ESDGoodsCode=@ESDGoodsCode, " +
                              "ESDMeasureUnit=@ESDMeasureUnit, ESDCategoryCode=@ESDCategoryCode, ESDName=@ESDName WHERE ProductID=@ProductID");
            pDB.AddParameter("@ProductID", DbType.Int32, ProductID);
            pDB.AddParameter("@Price", DbType.Decimal, Price);
            pDB.AddParameter("@NeverSold", DbType.Boolean, NeverSold);
            pDB.AddParameter("@ESDIsService", DbType.Boolean, ESDIsService);
            pDB.AddParameter("@ESDGoodsCode", DbType.String, ESDGoodsCode);
            pDB.AddParameter("@ESDMeasureUnit", DbType.String, ESDMeasureUnit);
            pDB.AddParameter("@ESDCategoryCode", DbType.String, ESDCategoryCode);
            pDB.AddParameter("@ESDName", DbType.String, ESDName);
            pDB.ExecuteNonQuery();
        }
    }
}

using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// An expense type (a charge that is not a product, e.g. a service fee), a row of the table ExpenseTypes, with
    /// what the fiscal device (ESD) knows of it. It is handled like a product where the ESD is concerned.
    /// </summary>
    public class GarletorExpenseType
    {
        public int ExpenseTypeID { get; set; }
        public string Name { get; set; }
        public bool ESDIsService { get; set; }
        public string ESDGoodsCode { get; set; }
        public string ESDMeasureUnit { get; set; }
        public string ESDCategoryCode { get; set; }
        public string ESDName { get; set; }

        /// <summary>The id the ESD knows it by when it has no goods code: its ExpenseTypeID.</summary>
        public int ProductID { get { return ExpenseTypeID; } }

        /// <summary>An expense type has no price of its own.</summary>
        public decimal Price { get { return 0; } }

        /// <summary>
        /// Updates an existing row only and never inserts. Returns false when no row has this
        /// ExpenseTypeID.
        /// </summary>
        public bool Save()
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("UPDATE ExpenseTypes SET Name=@Name, ESDIsService=@ESDIsService, ESDGoodsCode=@ESDGoodsCode, ESDMeasureUnit=@ESDMeasureUnit, " +
                                  "ESDCategoryCode=@ESDCategoryCode, ESDName=@ESDName WHERE ExpenseTypeID=@ExpenseTypeID");
                iDB.AddParameter("@ExpenseTypeID", DbType.Int32, ExpenseTypeID);
                iDB.AddParameter("@Name", DbType.String, Name);
                iDB.AddParameter("@ESDIsService", DbType.Boolean, ESDIsService);
                iDB.AddParameter("@ESDGoodsCode", DbType.String, ESDGoodsCode);
                iDB.AddParameter("@ESDMeasureUnit", DbType.String, ESDMeasureUnit);
                iDB.AddParameter("@ESDCategoryCode", DbType.String, ESDCategoryCode);
                iDB.AddParameter("@ESDName", DbType.String, ESDName);
                return iDB.ExecuteNonQuery() > 0;
            }
        }
    }
}

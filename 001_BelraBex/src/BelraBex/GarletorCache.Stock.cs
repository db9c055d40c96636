using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The products and what describes them.
    /// </summary>
    public static partial class GarletorCache
    {
        static List<SdhProduct> mProducts;
        static List<SdhProductType> mProductTypes;

        public static List<SdhProduct> Products
        {
            get { return mProducts ?? (mProducts = SdhProduct.Load("", 0)); }
            set { mProducts = value; }
        }

        public static List<SdhProductType> ProductTypes
        {
            get
            {
                return mProductTypes ?? (mProductTypes = loadList("SELECT ProductTypeID, ProductTypeType FROM ProductTypes",
                    (iDB, r) => new SdhProductType { ProductTypeID = iDB.SQLGetId(r, 0), ProductTypeType = (Enums.ProductTypeTypes)iDB.SQLGetId(r, 1) }));
            }
            set { mProductTypes = value; }
        }

        /// <summary>The product; null when there is none.</summary>
        public static SdhProduct GetProduct(int pProductID)
        {
            return Products.Find(p => p.ProductID == pProductID);
        }

        /// <summary>The product type of the product; 0 when there is no such product.</summary>
        public static int GetProductTypeID(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            return product == null ? 0 : product.ProductTypeID;
        }

        /// <summary>The product type; an empty one (ProductTypeID 0) when there is none.</summary>
        public static SdhProductType GetProductType(int pProductTypeID)
        {
            return ProductTypes.Find(t => t.ProductTypeID == pProductTypeID) ?? new SdhProductType();
        }

        /// <summary>The rows of a query, each read by pRead.</summary>
        static List<T> loadList<T>(string pSql, Func<IDatabase, DbDataReader, T> pRead)
        {
            List<T> list = new List<T>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand(pSql);
                using (DbDataReader reader = iDB.ExecuteReader())
                    while (reader.Read())
                        list.Add(pRead(iDB, reader));
            }
            return list;
        }
    }
}

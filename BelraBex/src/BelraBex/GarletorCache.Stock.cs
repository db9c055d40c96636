/*
 * Keeps the product lists in lazily filled static fields and answers lookups by id from them.
 * Products come from SdhProduct.Load. Product types, volumes and weights come through loadList,
 * which runs a query and maps each row with a delegate. The product lookups search the cached
 * lists, so they see database changes only after a list is set to null or replaced. The account,
 * user and storage-area names are queried on every call through loadName.
 */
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
        static List<ProductVolume> mProductVolumes;
        static List<ProductWeight> mProductWeights;

        public static List<SdhProduct> Products
        {
            // SdhProduct.Load is called with an empty string and 0. Its result is kept until the
            // setter replaces it.
            get { return mProducts ?? (mProducts = SdhProduct.Load("", 0)); }
            set { mProducts = value; }
        }

        public static List<SdhProductType> ProductTypes
        {
            get
            {
                // ProductTypeType is read as an integer and cast, so 0 becomes Accommodation and 1
                // becomes NonAccommodation.
                return mProductTypes ?? (mProductTypes = loadList("SELECT ProductTypeID, ProductTypeType FROM ProductTypes",
                    (iDB, r) => new SdhProductType { ProductTypeID = iDB.SQLGetId(r, 0), ProductTypeType = (Enums.ProductTypeTypes)iDB.SQLGetId(r, 1) }));
            }
            set { mProductTypes = value; }
        }

        public static List<ProductVolume> ProductVolumes
        {
            get { return mProductVolumes ?? (mProductVolumes = loadList("SELECT VolumeID, Name FROM ProductVolumes", (iDB, r) => new ProductVolume { VolumeID = iDB.SQLGetId(r, 0), Name = iDB.SQLGetString(r, 1) })); }
            set { mProductVolumes = value; }
        }

        public static List<ProductWeight> ProductWeights
        {
            get { return mProductWeights ?? (mProductWeights = loadList("SELECT WeightID, Name FROM ProductWeights", (iDB, r) => new ProductWeight { WeightID = iDB.SQLGetId(r, 0), Name = iDB.SQLGetString(r, 1) })); }
            set { mProductWeights = value; }
        }

        /// <summary>The product; null when there is none.</summary>
        public static SdhProduct GetProduct(int pProductID)
        {
            // A linear search of the cached list. If ids repeat, the first match is returned.
            return Products.Find(p => p.ProductID == pProductID);
        }

        /// <summary>The product type of the product; 0 when there is no such product.</summary>
        public static int GetProductTypeID(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            // 0 stands for "no such product", so a product whose type id is really 0 looks the
            // same.
            return product == null ? 0 : product.ProductTypeID;
        }

        /// <summary>The product's sub-category; 0 when there is no such product.</summary>
        public static int getSubCategoryID(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            return product == null ? 0 : product.SubCategoryID;
        }

        public static Enums.MeasurementTypes GetProductMeasurementType(int pProductID)
        {
            SdhProduct product = GetProduct(pProductID);
            // The stored id is cast straight to MeasurementTypes. Unknown is returned only when
            // there is no product, and a stored value outside 0 to 2 gives an enum value with no
            // name.
            return product == null ? Enums.MeasurementTypes.Unknown : (Enums.MeasurementTypes)product.MeasurementTypeID;
        }

        /// <summary>The name of the product's volume or weight; "Unspecified" when it has none.</summary>
        public static string GetProductMeasurementString(SdhProduct pProduct)
        {
            string name = null;
            // Only Volume and Weight look up a name. For example, MeasurementTypeID 1 with
            // MeasurementID 7 and no VolumeID 7 leaves name null and gives "Unspecified".
            if (pProduct.MeasurementTypeID == (int)Enums.MeasurementTypes.Volume)
                name = ProductVolumes.Find(v => v.VolumeID == pProduct.MeasurementID)?.Name;
            else if (pProduct.MeasurementTypeID == (int)Enums.MeasurementTypes.Weight)
                name = ProductWeights.Find(w => w.WeightID == pProduct.MeasurementID)?.Name;
            return name ?? "Unspecified";
        }

        public static string GetAccountName(int pAccountID)
        {
            return loadName("SELECT Name FROM Accounts WHERE AccountID=", pAccountID);
        }

        /// <summary>"First Last" of the user; empty when there is none.</summary>
        public static string GetUserFirstLastName(int pUserID)
        {
            // The full name is joined in SQL with ||, putting one space between the two columns.
            return loadName("SELECT FirstName || ' ' || LastName FROM Users WHERE UserID=", pUserID);
        }

        public static string GetStorageAreaName(int pStorageAreaID)
        {
            return loadName("SELECT Name FROM StorageAreas WHERE StorageAreaID=", pStorageAreaID);
        }

        /// <summary>The one text a query ending in "=" gives for the id; empty when none.</summary>
        static string loadName(string pSql, int pID)
        {
            // The id is appended to pSql. For example, GetAccountName(12) runs "SELECT Name FROM
            // Accounts WHERE AccountID=12" and returns the first column of the first row.
            return loadList(pSql + pID, (iDB, r) => iDB.SQLGetString(r, 0)).Find(n => true) ?? string.Empty;
        }

        /// <summary>The product type; an empty one (ProductTypeID 0) when there is none.</summary>
        public static SdhProductType GetProductType(int pProductTypeID)
        {
            // A new SdhProductType is returned instead of null, so callers such as
            // IsTypeNonAccommodation can read its fields without a null check.
            return ProductTypes.Find(t => t.ProductTypeID == pProductTypeID) ?? new SdhProductType();
        }

        /// <summary>The rows of a query, each read by pRead.</summary>
        static List<T> loadList<T>(string pSql, Func<IDatabase, DbDataReader, T> pRead)
        {
            // The result is never null; a query with no rows gives an empty list.
            List<T> list = new List<T>();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // No parameters are added here, so every value the query needs must already be
                // part of pSql.
                iDB.CreateCommand(pSql);
                // The handle and the reader are disposed before the list is returned. The delegate
                // receives the handle because the SQLGet readers are methods on it.
                using (DbDataReader reader = iDB.ExecuteReader())
                    while (reader.Read())
                        list.Add(pRead(iDB, reader));
            }
            return list;
        }
    }
}

/*
 * Keeps four lists of supported countries, provinces, cities and suburbs, stored as comma-joined
 * text in one table row. Load reads the first row and splits each column on commas into a list.
 * Save deletes every row and inserts one new row with each list joined back with commas. getList
 * and joinList undo each other only for items that contain no comma: an item such as "A,B" comes
 * back as two items.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BelraBex
{
    public class OnlineOrderingSupportedAreas
    {
        #region Constructor
        /// <summary>
        /// The lists start empty, so callers can use them even when Load finds no row or fails.
        /// </summary>
        public OnlineOrderingSupportedAreas()
        {
            initialise();
        }
        #endregion Constructor

        #region Get and Set Properties
        public List<string> Countries { get; set; }
        public List<string> Provinces { get; set; }
        public List<string> Cities { get; set; }
        public List<string> Suburbs { get; set; }

        private void initialise()
        {
            Countries = new List<string>();
            Provinces = new List<string>();
            Cities = new List<string>();
            Suburbs = new List<string>();
        }
        #endregion Get and Set Properties

        #region Load Functions - General
        /// <summary>
        /// Only the first row is read. If the table is empty, the lists keep whatever values they
        /// already had. Errors are logged and not thrown, so a caller cannot tell a failed load
        /// from an empty table.
        /// </summary>
        public void Load()
        {
            try
            {
                string sql = "SELECT Countries, Provinces, Cities, Suburbs " +
                          "FROM OnlineOrderingSupportedAreas";

                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    iDB.CreateCommand(sql, null);
                    using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                    {
                        if (reader.HasRows && reader.Read())
                        {
                            // Indexes 0 to 3 follow the column order of the SELECT. A null or
                            // empty column gives an empty list rather than a list with one empty
                            // item.
                            this.Countries = getList(iDB.SQLGetString(reader, 0));
                            this.Provinces = getList(iDB.SQLGetString(reader, 1));
                            this.Cities = getList(iDB.SQLGetString(reader, 2));
                            this.Suburbs = getList(iDB.SQLGetString(reader, 3));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
            }
        }
        #endregion Load Functions - General

        #region Save Functions - General
        /// <summary>
        /// Returns true only when the insert reports at least one affected row. Any exception is
        /// logged and rethrown inside a wrapping exception, unlike Load, which swallows errors.
        /// </summary>
        public bool Save()
        {
            bool lSavedOkay = false;

            try
            {

                string sql;
                // Clear table
                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    // Clearing the table first leaves only the newly inserted row, so Load's
                    // first-row read sees the latest save.
                    iDB.CreateCommand("DELETE FROM OnlineOrderingSupportedAreas", null);
                    iDB.ExecuteNonQuery();
                }
                // Save to Table
                sql = "INSERT INTO OnlineOrderingSupportedAreas " +
                    "( Countries, Provinces, Cities, Suburbs) " +
                        "VALUES " +
                    "( @Countries, @Provinces, @Cities, @Suburbs)";

                // Each list is joined with commas: for example "ZA" and "NA" become "ZA,NA". A
                // null or empty list becomes an empty string.
                string lCountries = Utils.SQLStringPar(joinList(this.Countries), true);
                string lProvinces = Utils.SQLStringPar(joinList(this.Provinces), true);
                string lCities = Utils.SQLStringPar(joinList(this.Cities), true);
                string lSuburbs = Utils.SQLStringPar(joinList(this.Suburbs), true);

                using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
                {
                    iDB.CreateCommand(sql, null);
                    iDB.AddParameter("@Countries", DbType.String, lCountries);
                    iDB.AddParameter("@Provinces", DbType.String, lProvinces);
                    iDB.AddParameter("@Cities", DbType.String, lCities);
                    iDB.AddParameter("@Suburbs", DbType.String, lSuburbs);
                    lSavedOkay = iDB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw new Exception("Could not Save Online Ordering Supported Areas", ex);
            }
            return lSavedOkay;
        }
        #endregion Save Functions - General

        /// <summary>
        /// Split keeps spaces and empty entries: "A, B,,C" gives "A", " B", "" and "C".
        /// </summary>
        private List<string> getList(string pData)
        {
            if (String.IsNullOrEmpty(pData))
                return new List<string>();
            return pData.Split(',').ToList();
        }
        /// <summary>
        /// Null-safe, so Save still works if a caller has set a list property to null.
        /// </summary>
        private string joinList(List<string> pList)
        {
            if (pList == null || pList.Count == 0)
                return string.Empty;
            return string.Join(",", pList.ToArray());
        }
    }
}

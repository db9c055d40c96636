/*
 * Reads the settings of the ESD fiscal device into one object. Load takes a single row of
 * Interfaces, and GarletorCache.Interfaces keeps the loaded instance until it is replaced.
 */
using System;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The settings of the interfaces to outside devices (the ESD fiscal device), read from the table Interfaces.
    /// </summary>
    public class GarletorInterfaces
    {
        public DateTime ESDStartDate { get; set; }
        public string ESDCurrency { get; set; }
        public string ESDPosSerialNumber { get; set; }
        public string ESDHostName { get; set; }
        public int ESDPort { get; set; }

        public static GarletorInterfaces Load()
        {
            GarletorInterfaces interfaces = new GarletorInterfaces();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // LIMIT 1 has no ORDER BY, so if there are several rows, whichever the database
                // returns first is used.
                iDB.CreateCommand("SELECT ESDStartDate, ESDCurrency, ESDPosSerialNumber, ESDHostName, ESDPort FROM Interfaces LIMIT 1");
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    // With no row, every property keeps its default: ESDStartDate is
                    // DateTime.MinValue, the strings are null and ESDPort is 0.
                    if (reader.Read())
                    {
                        interfaces.ESDStartDate = iDB.SQLGetDateTime(reader, 0);
                        interfaces.ESDCurrency = iDB.SQLGetString(reader, 1);
                        interfaces.ESDPosSerialNumber = iDB.SQLGetString(reader, 2);
                        interfaces.ESDHostName = iDB.SQLGetString(reader, 3);
                        // The port is read with SQLGetId, the same integer reader that is used for
                        // ids.
                        interfaces.ESDPort = iDB.SQLGetId(reader, 4);
                    }
                }
            }
            return interfaces;
        }
    }
}

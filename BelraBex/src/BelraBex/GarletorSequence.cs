using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The next id of a table, kept in the table Sequences so that ids never repeat.
    /// </summary>
    public static class GarletorSequence
    {
        public static int GetNextValue(string pKey)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // INSERT OR IGNORE creates the key at 0 the first time, so the first value
                // returned is 1.
                iDB.CreateCommand("INSERT OR IGNORE INTO Sequences (SequenceKey, LastValue) VALUES (@Key, 0); " +
                                  "UPDATE Sequences SET LastValue = LastValue + 1 WHERE SequenceKey=@Key RETURNING LastValue");
                iDB.AddParameter("@Key", DbType.String, pKey);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    // The UPDATE always returns a row, because the INSERT has made sure the key
                    // exists.
                    reader.Read();
                    return iDB.SQLGetId(reader, 0);
                }
            }
        }
    }
}

using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// What users did, kept in the table ActivityLog.
    /// </summary>
    public static class GarletorActivityLog
    {
        /// <summary>Logs the text now, under the category, for the record pID (-1: none) and the user.</summary>
        public static void AddActivity(string pText, Enums.ActivityCategory pCategory, int pID, int pUserID)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("INSERT INTO ActivityLog (ActivityDate, Text, Category, ID, UserID) VALUES (@Date, @Text, @Category, @ID, @UserID)");
                // DateTime.Now is local time, so entries carry the server's clock and time zone.
                iDB.AddParameter("@Date", DbType.DateTime, DateTime.Now);
                iDB.AddParameter("@Text", DbType.String, pText);
                // The category is stored as its number, so enum values must keep their numbers.
                iDB.AddParameter("@Category", DbType.Int32, (int)pCategory);
                // -1 is stored as is when no record is concerned; it is not turned into NULL.
                iDB.AddParameter("@ID", DbType.Int32, pID);
                iDB.AddParameter("@UserID", DbType.Int32, pUserID);
                iDB.ExecuteNonQuery();
            }
        }
    }
}

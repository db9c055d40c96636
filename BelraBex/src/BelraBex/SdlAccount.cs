using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// An account (a supplier, a debtor), a row of the table Accounts.
    /// </summary>
    public class SdlAccount
    {
        public int accountID;
        public string name;
        public int defaultContactID;
        public string VATRegNumber;

        /// <summary>The account of the id; an empty one with that id when there is none.</summary>
        public SdlAccount(int pAccountID)
        {
            // Set before the query, so the object keeps the asked-for id even when no row matches.
            accountID = pAccountID;
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The id goes in as a parameter, never spliced into the command text.
                iDB.CreateCommand("SELECT Name, DefaultContactID, VATRegNumber FROM Accounts WHERE AccountID=@AccountID");
                iDB.AddParameter("@AccountID", DbType.Int32, pAccountID);
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    // No row: name and VATRegNumber stay null and defaultContactID stays 0.
                    if (!reader.Read())
                        return;
                    // Read by column position, so the order here must follow the SELECT list
                    // above.
                    name = iDB.SQLGetString(reader, 0);
                    defaultContactID = iDB.SQLGetId(reader, 1);
                    VATRegNumber = iDB.SQLGetString(reader, 2);
                }
            }
        }
    }
}

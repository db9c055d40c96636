/*
 * Reads the printer set for a POS terminal from POSTerminals into a new SdhTerminal.
 */
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// A POS terminal: the printer its slips and cash drawer go to (empty: the default printer).
    /// </summary>
    public class SdhTerminal
    {
        public string Printer { get; set; } = string.Empty;
    }

    public static class SdhTerminals
    {
        public static SdhTerminal Load(int pPOSTerminalID)
        {
            // Printer starts out empty, and the caller gets it back unchanged when the terminal id
            // has no row.
            SdhTerminal terminal = new SdhTerminal();
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT Printer FROM POSTerminals WHERE POSTerminalID=@POSTerminalID");
                iDB.AddParameter("@POSTerminalID", DbType.Int32, pPOSTerminalID);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                {
                    // Only the first matching row is read; any others are ignored.
                    if (reader.Read())
                        terminal.Printer = iDB.SQLGetString(reader, 0);
                }
            }
            return terminal;
        }
    }
}

using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// A contact person of an account, a row of the table Contacts.
    /// </summary>
    public partial class GarletorContact
    {
        public int ContactID { get; set; }
        public string TelNumberWork { get; set; }
        public string TelNumberCell { get; set; }

        /// <summary>
        /// Every field is left unset, so ContactID is 0.
        /// </summary>
        public GarletorContact()
        {
        }

        /// <summary>The contact of the id; an empty one (ContactID 0) when there is none.</summary>
        public GarletorContact(int pContactID)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                iDB.CreateCommand("SELECT ContactID, TelNumberWork, TelNumberCell FROM Contacts WHERE ContactID=@ContactID");
                iDB.AddParameter("@ContactID", DbType.Int32, pContactID);
                using (DbDataReader reader = iDB.ExecuteReader())
                {
                    // With no row the object stays empty with ContactID 0; nothing is thrown.
                    if (!reader.Read())
                        return;
                    ContactID = iDB.SQLGetId(reader, 0);
                    TelNumberWork = iDB.SQLGetString(reader, 1);
                    TelNumberCell = iDB.SQLGetString(reader, 2);
                }
            }
        }
    }
}

/*
 * Stores one print-queue entry as a row of the SlipQueue table and exposes it through the
 * slip-type interfaces IOrder, IPayout, ICashup, IPlateControl and IDocket, so one object can be
 * handed to whichever slip builder its SlipType needs. The parameterless constructor fills in -1
 * and empty-string sentinels. Save inserts a new row or updates the existing one, depending on
 * whether QueueID is positive, and Load fills the object from one row. The static Delete and
 * PrintFailure methods act on a row by its ID without needing an instance. Lists are flattened
 * into text columns: TransactionIDs as comma-separated numbers, and ProductsPerPrinterList and
 * OrderItems as JSON through the two Json helpers.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using SBase;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using StandalonePOS.Slips.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandalonePOS.Slips
{
    public class QueueItem : IQueueItem, IOrder, IPayout, ICashup, IPlateControl, IDocket
    {
        #region Constructors

        /// <summary>
        /// Runs the parameterless constructor first, so every member has its default before any
        /// load. A non-positive ID skips the database entirely. If Load finds no row, nothing is
        /// overwritten and QueueID stays -1, so a later Save inserts a new row.
        /// </summary>
        public QueueItem(int pQueueID) : this()
        {
            if (pQueueID > 0)
            {
                Load(pQueueID);
            }
        }

        /// <summary>
        /// Uses -1 as the "not set" value for every ID, so Save can tell a new item (QueueID &lt;=
        /// 0) from a stored one. The non-plate lists start empty rather than null, which keeps the
        /// TransactionIDs join in Save from failing on a fresh item. TransactionsToPlate and
        /// AllTransactions are not set here and stay null.
        /// </summary>
        public QueueItem()
        {
            QueueID = -1;
            SlipType = SlipTypes.Order;
            PosTabID = -1;
            UserID = -1;
            POSTerminalID = -1;
            DateQueued = DateTime.Now;
            TransactionIDs = new List<int>();
            CashupID = -1;
            ReservationID = -1;
            AccountName = string.Empty;
            RoomName = string.Empty;
            // A new item defaults to raw printing. For a Docket, SlipQueue only lets raw items
            // into GetSlipsToPrint and only lets non-raw items into
            // GetFormattedDocketSlipsToPrint, so this flag picks the route.
            PrintRaw = true; //default to the RAW ability
            UserFirstName = string.Empty;
            UserLastName = string.Empty;
            SupervisorID = -1;
            ShowDeletedTables = false;
            InvoiceID = -1;
            FailureReason = string.Empty;
            ProductsPerPrinterList = new List<POSProductsPerPrinter>();
            OrderItems = new List<PosTransactionListViewDetails>();
            IsVoid = false;
            IsCashDrawer = false;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Writes every persisted member as a parameter of a single INSERT or UPDATE and reports
        /// success only when exactly one row was affected. An UPDATE whose QueueID matches no row
        /// returns false instead of inserting.
        /// </summary>
        public bool Save()
        {
            bool llRetval = false;

            try
            {
                string sql = string.Empty;

                // The ID is taken from the sequence and stored on the object before the INSERT
                // runs. A second Save call on the same instance therefore takes the UPDATE branch.
                if (QueueID <= 0)
                {
                    QueueID = GarletorSequence.GetNextValue("SlipQueue");
                    sql = @" INSERT INTO SlipQueue ( QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer ) VALUES (  @QueueID,@PosTabID,@UserID,@POSTerminalID,@SlipType,@DateQueued,@TransactionIDs,@CashupID,@ReservationID,@AccountName,@RoomName,@PrintRaw,@UserFirstName,@UserLastName,@SupervisorID,@ShowDeletedTables,@InvoiceID,@FailureReason,@ProductsPerPrinterList,@OrderItems,@IsVoid,@IsCashDrawer )";
                }
                else
                {
                    sql = @" UPDATE SlipQueue SET  PosTabID=@PosTabID,UserID=@UserID,POSTerminalID=@POSTerminalID,SlipType=@SlipType,DateQueued=@DateQueued,TransactionIDs=@TransactionIDs,CashupID=@CashupID,ReservationID=@ReservationID,AccountName=@AccountName,RoomName=@RoomName,PrintRaw=@PrintRaw,UserFirstName=@UserFirstName,UserLastName=@UserLastName,SupervisorID=@SupervisorID,ShowDeletedTables=@ShowDeletedTables,InvoiceID=@InvoiceID,FailureReason=@FailureReason,ProductsPerPrinterList=@ProductsPerPrinterList,OrderItems=@OrderItems,IsVoid=@IsVoid,IsCashDrawer=@IsCashDrawer WHERE QueueID=@QueueID";
                }

                // The handler is disposed by the using block on both success and exception.
                // Exceptions are rethrown unchanged to the caller, so Save does not report failure
                // through a false return for them.
                using (IDatabase ldbConnection = DatabaseHandler.GetDatabaseHandler(""))
                {
                    ldbConnection.CreateCommand(sql, null);
                    ldbConnection.AddParameter("@QueueID", System.Data.DbType.Int32, QueueID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@PosTabID", System.Data.DbType.Int32, PosTabID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@UserID", System.Data.DbType.Int32, UserID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@POSTerminalID", System.Data.DbType.Int32, POSTerminalID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@SlipType", System.Data.DbType.Int32, SlipType, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@DateQueued", System.Data.DbType.DateTime, DateQueued, System.Data.ParameterDirection.Input);
                    // TransactionIDs is flattened to a comma-joined string. For example, [12, 40,
                    // 7] becomes "12,40,7" and an empty list becomes "", which Load turns back
                    // into an empty list. The list must be non-null here.
                    ldbConnection.AddParameter("@TransactionIDs", System.Data.DbType.String, String.Join(",", TransactionIDs.Select(n => n.ToString()).ToArray()), System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@CashupID", System.Data.DbType.Int32, CashupID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@ReservationID", System.Data.DbType.Int32, ReservationID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@AccountName", System.Data.DbType.String, AccountName, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@RoomName", System.Data.DbType.String, RoomName, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@PrintRaw", System.Data.DbType.Boolean, PrintRaw, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@UserFirstName", System.Data.DbType.String, UserFirstName, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@UserLastName", System.Data.DbType.String, UserLastName, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@SupervisorID", System.Data.DbType.Int32, SupervisorID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@ShowDeletedTables", System.Data.DbType.Boolean, ShowDeletedTables, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@InvoiceID", System.Data.DbType.Int32, InvoiceID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@FailureReason", System.Data.DbType.String, FailureReason, System.Data.ParameterDirection.Input);
                    // Both object lists are stored as compact JSON text. An empty list is written
                    // as "[]", and members whose value is null are left out of the JSON.
                    ldbConnection.AddParameter("@ProductsPerPrinterList", System.Data.DbType.String, ConvertJsonToString(ProductsPerPrinterList), System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@OrderItems", System.Data.DbType.String, ConvertJsonToString(OrderItems), System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@IsVoid", System.Data.DbType.Boolean, IsVoid, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@IsCashDrawer", System.Data.DbType.Boolean, IsCashDrawer, System.Data.ParameterDirection.Input);

                    llRetval = ldbConnection.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return llRetval;
        }

        /// <summary>
        /// Reads the row whose QueueID equals pQueueID and copies each column onto this instance.
        /// The return value says whether a row was found. When none matches, no member is touched.
        /// </summary>
        public bool Load(int pQueueID)
        {
            bool llRetval = false;
            try
            {
                string sql = @" SELECT QueueID,PosTabID,UserID,POSTerminalID,SlipType,DateQueued,TransactionIDs,CashupID,ReservationID,AccountName,RoomName,PrintRaw,UserFirstName,UserLastName,SupervisorID,ShowDeletedTables,InvoiceID,FailureReason,ProductsPerPrinterList,OrderItems,IsVoid,IsCashDrawer FROM SlipQueue WHERE QueueID=@QueueID";

                using (IDatabase ldbConnection = DatabaseHandler.GetDatabaseHandler(""))
                {
                    ldbConnection.CreateCommand(sql, null);
                    ldbConnection.AddParameter("@QueueID", System.Data.DbType.Int32, pQueueID, System.Data.ParameterDirection.Input);

                    using (System.Data.Common.DbDataReader reader = ldbConnection.ExecuteReader())
                    {
                        // The assignment inside the condition records whether a row exists and
                        // guards all the column reads. The ordinals 0 to 21 must stay in step with
                        // the column order of the SELECT above.
                        if (llRetval = reader.Read())
                        {
                            QueueID = ldbConnection.SQLGetId(reader, 0);
                            PosTabID = ldbConnection.SQLGetId(reader, 1);
                            UserID = ldbConnection.SQLGetId(reader, 2);
                            POSTerminalID = ldbConnection.SQLGetId(reader, 3);
                            // SlipType is stored as its integer value and cast back, so
                            // renumbering the SlipTypes enum would change the meaning of rows
                            // already queued.
                            SlipType = (SlipTypes)ldbConnection.SQLGetId(reader, 4);
                            DateQueued = ldbConnection.SQLGetDateTime(reader, 5);
                            // Reverses the join done in Save. "12,40,7" splits into three parts
                            // and parses to [12, 40, 7], while an empty column gives an empty
                            // list. Any part that is not an integer makes int.Parse throw, and the
                            // exception is rethrown to the caller.
                            TransactionIDs = ldbConnection.SQLGetString(reader, 6).Length > 0 ? ldbConnection.SQLGetString(reader, 6).Split(',').Select(int.Parse).ToList() : new List<int>();
                            CashupID = ldbConnection.SQLGetId(reader, 7);
                            ReservationID = ldbConnection.SQLGetId(reader, 8);
                            AccountName = ldbConnection.SQLGetString(reader, 9);
                            RoomName = ldbConnection.SQLGetString(reader, 10);
                            PrintRaw = ldbConnection.SQLGetBoolean(reader, 11);
                            UserFirstName = ldbConnection.SQLGetString(reader, 12);
                            UserLastName = ldbConnection.SQLGetString(reader, 13);
                            SupervisorID = ldbConnection.SQLGetId(reader, 14);
                            ShowDeletedTables = ldbConnection.SQLGetBoolean(reader, 15);
                            InvoiceID = ldbConnection.SQLGetId(reader, 16);
                            FailureReason = ldbConnection.SQLGetString(reader, 17);
                            // The JSON columns are parsed back with default serializer settings,
                            // not with the settings Save used to write them.
                            ProductsPerPrinterList = GetObjectFromJson<List<POSProductsPerPrinter>>(ldbConnection.SQLGetString(reader, 18));
                            OrderItems = GetObjectFromJson<List<PosTransactionListViewDetails>>(ldbConnection.SQLGetString(reader, 19));
                            IsVoid = ldbConnection.SQLGetBoolean(reader, 20);
                            IsCashDrawer = ldbConnection.SQLGetBoolean(reader, 21);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return llRetval;
        }

        /// <summary>
        /// Removes the queue row with the given ID. It returns true when at least one row was
        /// deleted, and false for an unknown ID.
        /// </summary>
        public static bool Delete(int pQueueID)
        {
            bool llRetval = false;
            try
            {
                string sql = @"DELETE FROM SlipQueue WHERE QueueID=@QueueID";

                using (IDatabase ldbConnection = DatabaseHandler.GetDatabaseHandler(""))
                {
                    ldbConnection.CreateCommand(sql, null);
                    ldbConnection.AddParameter("@QueueID", System.Data.DbType.Int32, pQueueID, System.Data.ParameterDirection.Input);

                    llRetval = ldbConnection.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return llRetval;
        }

        /// <summary>
        /// Keeps the row in the queue but overwrites only its FailureReason column. It returns true
        /// when a row with that ID existed. SlipQueue.UpdatePOSPrinterQueue calls this when a slip
        /// was not printed and a reason was given.
        /// </summary>
        public static bool PrintFailure(int pQueueID, string pReason)
        {
            bool llRetval = false;
            try
            {
                string sql = @"UPDATE SlipQueue SET FailureReason=@FailureReason WHERE QueueID=@QueueID";

                using (IDatabase ldbConnection = DatabaseHandler.GetDatabaseHandler(""))
                {
                    ldbConnection.CreateCommand(sql, null);
                    ldbConnection.AddParameter("@QueueID", System.Data.DbType.Int32, pQueueID, System.Data.ParameterDirection.Input);
                    ldbConnection.AddParameter("@FailureReason", System.Data.DbType.String, pReason, System.Data.ParameterDirection.Input);

                    llRetval = ldbConnection.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return llRetval;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is the ID of the queued item
        /// </summary>
        public int QueueID { get; set; }

        /// <summary>
        /// This the type we are queueing for printing
        /// </summary>
        public SlipTypes SlipType { get; set; }

        /// <summary>
        /// This is the Id of the POSTabID to which we want to print
        /// </summary>
        public int PosTabID { get; set; }

        /// <summary>
        /// This is the Id of user we are queueing
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// This is the ID of the terminal which is queueing this item
        /// </summary>
        public int POSTerminalID { get; set; }

        /// <summary>
        /// This is the time queued
        /// </summary>
        public DateTime DateQueued { get; set; }

        /// <summary>
        /// This is the list of transactions we are queueing.
        /// </summary>
        public List<int> TransactionIDs { get; set; }

        /// <summary>
        /// This is the CashupID which is queued for printing
        /// </summary>
        public int CashupID { get; set; }

        /// <summary>
        /// This is the ReservationID we are queueing
        /// </summary>
        public int ReservationID { get; set; }

        /// <summary>
        /// This is the Account name for the Reservation / postab.
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// This is the Room name for the Reservation
        /// </summary>
        public string RoomName { get; set; }

        /// <summary>
        /// This determines if the slip is printed RAW
        /// </summary>
        public bool PrintRaw { get; set; }

        /// <summary>
        /// This is the First Name of the user
        /// </summary>
        public string UserFirstName { get; set; }

        /// <summary>
        /// This is the Last Name of the user
        /// </summary>
        public string UserLastName { get; set; }

        /// <summary>
        /// This is the SupervisorID if one is filled in
        /// </summary>
        public int SupervisorID { get; set; }

        /// <summary>
        /// This determines if deleted tables are shown when printing data
        /// </summary>
        public bool ShowDeletedTables { get; set; }

        /// <summary>
        /// This is the InvoiceID we are currently printing or processing
        /// </summary>
        public int InvoiceID { get; set; }

        /// <summary>
        /// This is the Reason why a slip failed to print
        /// </summary>
        public string FailureReason { get; set; }

        /// <summary>
        /// This Determines the items that will print on a specific printer
        /// </summary>
        public List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }

        /// <summary>
        /// This is the order that we want to print out
        /// </summary>
        public List<PosTransactionListViewDetails> OrderItems { get; set; }

        /// <summary>
        /// This determines if this is a void order
        /// </summary>
        public bool IsVoid { get; set; }

        /// <summary>
        /// This determines if this item was simply queued due to a cashdraw open call
        /// </summary>
        public bool IsCashDrawer { get; set; }

        /// <summary>
        /// Neither list is written by Save or read by Load, and the constructor leaves both null.
        /// They only hold values on the instance that sets them.
        /// </summary>
        public List<int> TransactionsToPlate { get; set; }
        public List<int> AllTransactions { get; set; }

        #endregion

        #region Json Methods

        /// <summary>
        /// Serializes any object to single-line JSON, leaving out members whose value is null. Save
        /// uses it for the two list columns.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            var json = new JsonSerializerSettings();
            json.Formatting = Formatting.None;
            json.NullValueHandling = NullValueHandling.Ignore;
            json.MissingMemberHandling = MissingMemberHandling.Ignore;

            return JsonConvert.SerializeObject(pValue, json);
        }

        /// <summary>
        /// Parses JSON into T with Json.NET's default settings. Load and SlipQueue.LoadAll use it
        /// to rebuild the list columns.
        /// </summary>
        public static T GetObjectFromJson<T>(string pValue)
        {
            return JsonConvert.DeserializeObject<T>(pValue);
        }

        #endregion Json Methods
    }
}

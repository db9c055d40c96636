/*
 * Implements IDatabase over Mono.Data.Sqlite: each handler opens its own connection, sets a busy
 * timeout and, on an empty file, runs the Schema resource, unless this thread has begun a
 * transaction on the same connection string, in which case it borrows that connection. SQL passes
 * through DatabaseHandler.ToSqlite when a command is made, and a stored procedure's name is
 * swapped for its resource text. CreateCommand must come before AddParameter, SetCommandTimeout,
 * SetCommandType or the executes, since they all use mCommand. Only the owning handler closes the
 * connection and clears the thread's owner.
 */
using System;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Mono.Data.Sqlite;

namespace DatabaseHandlers
{
    /// <summary>
    /// IDatabase on SQLite. While a transaction is open on this thread, the other handlers that the same
    /// thread opens on the same database share its connection: SQLite locks the whole file for one writer.
    /// </summary>
    class SqliteDatabase : IDatabase
    {
        /// <summary>
        /// Per thread, the handler that last began a transaction; a new handler joins it only when
        /// its connection string matches exactly, including the WAL suffix that GetDatabaseHandler
        /// appends.
        /// </summary>
        [ThreadStatic]
        static SqliteDatabase mTransactionOwner;

        readonly SqliteConnection mConnection;
        /// <summary>
        /// False for a borrowed connection, so Dispose leaves that connection open for the
        /// transaction's owner.
        /// </summary>
        readonly bool mOwnsConnection;
        SqliteCommand mCommand;

        public SqliteDatabase(string pConnection)
        {
            if (mTransactionOwner != null && mTransactionOwner.mConnection.ConnectionString == pConnection)
            {
                mConnection = mTransactionOwner.mConnection;
                return;
            }
            mOwnsConnection = true;
            mConnection = new SqliteConnection(pConnection);
            mConnection.Open();
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA busy_timeout=30000", mConnection))
            {
                // the pragma answers with a row of its own: ask for the tables in a command of their own
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master";
                // A file with no entries in sqlite_master is taken as new, and the whole schema
                // resource runs as one command.
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    cmd.CommandText = DatabaseHandler.GetSqlResource("Schema");
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void CreateCommand(string pSql, DbTransaction pTransaction = null)
        {
            // Disposing the previous command drops its parameters, so every new command starts
            // empty.
            mCommand?.Dispose();
            mCommand = new SqliteCommand(DatabaseHandler.ToSqlite(pSql), mConnection, (SqliteTransaction)pTransaction);
        }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input)
        {
            SqliteParameter parameter = new SqliteParameter(pName, pType) { Direction = pDirection };
            // SQLite keeps its own types: money goes in as a number, dates as text
            if (pValue is decimal d)
                pValue = (double)d;
            // A null value becomes DBNull so the parameter binds as SQL NULL.
            parameter.Value = pValue ?? DBNull.Value;
            mCommand.Parameters.Add(parameter);
        }

        public void SetCommandTimeout(int pSeconds)
        {
            mCommand.CommandTimeout = pSeconds;
        }

        public void SetCommandType(CommandType pType)
        {
            // a stored procedure is the SQL file of its name
            if (pType == CommandType.StoredProcedure)
                mCommand.CommandText = DatabaseHandler.GetSqlResource(mCommand.CommandText.Trim());
        }

        public DbTransaction BeginTransaction()
        {
            // Set before the transaction starts, so every handler this thread creates afterwards
            // with the same string shares this connection and sees its uncommitted writes.
            mTransactionOwner = this;
            return mConnection.BeginTransaction();
        }

        public DbDataReader ExecuteReader()
        {
            return mCommand.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return mCommand.ExecuteNonQuery();
        }

        public string SQLGetString(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? string.Empty : Convert.ToString(pReader.GetValue(pOrdinal));
        }

        public int SQLGetId(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? 0 : Convert.ToInt32(pReader.GetValue(pOrdinal));
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? 0 : Convert.ToDecimal(pReader.GetValue(pOrdinal));
        }

        public bool SQLGetBoolean(DbDataReader pReader, int pOrdinal)
        {
            return !pReader.IsDBNull(pOrdinal) && Convert.ToBoolean(pReader.GetValue(pOrdinal));
        }

        public DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal)
        {
            return pReader.IsDBNull(pOrdinal) ? DateTime.MinValue : Convert.ToDateTime(pReader.GetValue(pOrdinal));
        }

        public void Dispose()
        {
            mCommand?.Dispose();
            if (!mOwnsConnection)
                return;
            // Clears the owner only when it holds this connection; a borrowing handler has already
            // returned above.
            if (mTransactionOwner?.mConnection == mConnection)
                mTransactionOwner = null;
            mConnection.Dispose();
        }
    }
}

/*
 * Declares the database operations the programs use: one handler holds a connection and a single
 * current command, built by CreateCommand and then filled by AddParameter, SetCommandType and
 * SetCommandTimeout before ExecuteReader or ExecuteNonQuery runs it. The SQLGet methods map one
 * column of the current row to a plain value.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    /// <summary>
    /// One connection to the database and the one command it runs at a time.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSql, DbTransaction pTransaction = null);

        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input);

        void SetCommandTimeout(int pSeconds);

        void SetCommandType(CommandType pType);

        DbTransaction BeginTransaction();

        DbDataReader ExecuteReader();

        int ExecuteNonQuery();

        string SQLGetString(DbDataReader pReader, int pOrdinal);

        int SQLGetId(DbDataReader pReader, int pOrdinal);

        decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal);

        bool SQLGetBoolean(DbDataReader pReader, int pOrdinal);

        DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal);
    }
}

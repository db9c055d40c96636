/*
 * Provides the server's shared log and small helpers that turn values into SQL text. WriteLog
 * appends one timestamped line per message under a lock, so concurrent callers in this process do
 * not interleave lines; the exception overload logs the exception's full ToString.
 * CanConnectToHost probes a URL's host and port with a three-second limit, and CountRows runs a
 * COUNT over a table name and clause given as text.
 */
using System;
using System.IO;
using System.Net.Sockets;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SBase
{
    /// <summary>
    /// The server's log and its helpers for SQL text.
    /// </summary>
    public static class Utils
    {
        public enum LogType { Exception, Critical, db, JSon, POS }

        /// <summary>The log file; beside the program unless set.</summary>
        public static string LogFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SBase.log");

        static readonly object mLogLock = new object();

        public static void WriteLog(string pMessage, LogType pLogType = LogType.Exception)
        {
            // The lock serialises writers within this process only; each call opens, appends to
            // and closes the file.
            lock (mLogLock)
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pLogType}: {pMessage}{Environment.NewLine}");
        }

        public static void WriteLog(Exception pException, LogType pLogType = LogType.Exception)
        {
            WriteLog(pException.ToString(), pLogType);
        }

        /// <summary>True when a connection to the URL's host and port can be made.</summary>
        public static bool CanConnectToHost(string pUrl)
        {
            try
            {
                Uri uri = new Uri(pUrl);
                // Wait returns false when 3000 ms pass without a connection; an invalid URL or a
                // refused connection throws and is caught below, so both also give false.
                using (TcpClient client = new TcpClient())
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(3000) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A string as a quoted SQL literal, trimmed when asked.</summary>
        public static string SQLString(string pValue, bool pTrim = false)
        {
            // Quotes are doubled after any trimming, e.g. it's becomes 'it''s', and null becomes
            // ''.
            return "'" + SQLStringPar(pValue, pTrim).Replace("'", "''") + "'";
        }

        /// <summary>A string as a parameter value: never null, trimmed when asked.</summary>
        public static string SQLStringPar(string pValue, bool pTrim)
        {
            string value = pValue ?? string.Empty;
            return pTrim ? value.Trim() : value;
        }

        public static string SQLSetIdStr(int pID)
        {
            return pID.ToString();
        }

        public static string SQLObjectGetId(int pID)
        {
            return pID.ToString();
        }

        public static string SQLNull()
        {
            return "NULL";
        }

        public static double SQLGetDouble(object pValue)
        {
            return pValue == null || pValue == DBNull.Value ? 0 : Convert.ToDouble(pValue);
        }

        public static int CountRows(string pTableName, string pWhereClause)
        {
            using (IDatabase iDB = DatabaseHandler.GetDatabaseHandler())
            {
                // The table name and clause are joined into the SQL as given, e.g. ("Tabs", "WHERE
                // Closed=0") gives SELECT COUNT(*) FROM Tabs WHERE Closed=0.
                iDB.CreateCommand("SELECT COUNT(*) FROM " + pTableName + " " + pWhereClause);
                using (System.Data.Common.DbDataReader reader = iDB.ExecuteReader())
                    return reader.Read() ? iDB.SQLGetId(reader, 0) : 0;
            }
        }
    }
}

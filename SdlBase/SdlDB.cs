using System;
using System.IO;
using SdlBase.LordaliaWCF;

namespace SdlBase
{
    /// <summary>
    /// The desktop client's link to its server, and its log.
    /// </summary>
    public static class SdlDB
    {
        public enum LogType { Error, WinApp }

        /// <summary>The server link.</summary>
        public static DBServerClient DBServer { get; set; }

        /// <summary>Whether there is a server link.</summary>
        public static bool Active => DBServer != null;

        /// <summary>The log file; beside the program unless set.</summary>
        public static string LogFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SdlBase.log");

        /// <summary>
        /// Appends are serialised so that lines written from several threads do not interleave or
        /// collide on the open file.
        /// </summary>
        static readonly object mLogLock = new object();

        /// <summary>
        /// Only the exception's message is written; its stack trace and inner exceptions are not
        /// kept.
        /// </summary>
        public static void WriteLog(Exception pException, LogType pLogType)
        {
            // posts report back on threads of their own
            lock (mLogLock)
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pLogType}: {pException.Message}{Environment.NewLine}");
        }
    }
}

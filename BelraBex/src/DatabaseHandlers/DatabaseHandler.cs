using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers
{
    /// <summary>
    /// Hands out connections to the database (SQLite in place of SQL Server).
    /// </summary>
    public static class DatabaseHandler
    {
        /// <summary>The connection used when none is named: the setting "Database" of the program's config.</summary>
        public static string DefaultConnection { get; set; } =
            ConfigurationManager.ConnectionStrings["Database"]?.ConnectionString ?? "Data Source=Program.db";

        /// <summary>
        /// Each call gives a new handler, which shares the thread's open transaction when the
        /// strings match. The caller must dispose it. An empty name means DefaultConnection.
        /// </summary>
        public static IDatabase GetDatabaseHandler(string pConnection = "")
        {
            // WAL: a reader left open on one connection does not block the writes of another (as on SQL Server)
            return new SqliteDatabase((String.IsNullOrEmpty(pConnection) ? DefaultConnection : pConnection) + ";Journal Mode=WAL");
        }

        /// <summary>
        /// Booleans go into SQL text as the integers 1 and 0.
        /// </summary>
        public static string SQLBoolean(bool pValue)
        {
            return pValue ? "1" : "0";
        }

        /// <summary>The text of an SQL file that ships in this assembly (the schema, the stored procedures).</summary>
        internal static string GetSqlResource(string pName)
        {
            // The name is looked up with ".sql" added, so "Schema" looks for the manifest resource
            // "Schema.sql".
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(pName + ".sql"))
            {
                if (stream == null)
                    throw new Exception("No such stored procedure: " + pName);
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The groups are q for the EXISTS query, u for the update, i for "INSERT INTO
        /// table(columns)" and v for the VALUES list. The lazy matches stop at the first following
        /// keyword.
        /// </summary>
        static readonly Regex mIfExists = new Regex(
            @"IF EXISTS\s*\((?<q>.*?)\)\s*BEGIN\s+(?<u>.*?)\s+END\s+ELSE\s+BEGIN\s+(?<i>INSERT\s+INTO.*?\))\s*VALUES\s*\((?<v>.*?)\)\s*END",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>Rewrites the T-SQL that the code uses and SQLite lacks.</summary>
        internal static string ToSqlite(string pSql)
        {
            // The word boundary leaves names that only end in ISNULL, such as XISNULL(, untouched.
            string sql = Regex.Replace(pSql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
            // The (NOLOCK) table hint is dropped; SQLite has no table hints.
            sql = Regex.Replace(sql, @"\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            // An upsert becomes "update; INSERT INTO t(cols) SELECT v WHERE NOT EXISTS (q);". The
            // update runs first and touches nothing when the row is absent, and the insert then
            // adds the row only in that case. For example, IF EXISTS (SELECT 1 FROM T WHERE Id=1)
            // BEGIN UPDATE T SET V=2 WHERE Id=1 END ELSE BEGIN INSERT INTO T (Id, V) VALUES (1, 2)
            // END becomes UPDATE T SET V=2 WHERE Id=1; INSERT INTO T (Id, V) SELECT 1, 2 WHERE NOT
            // EXISTS (SELECT 1 FROM T WHERE Id=1);
            return mIfExists.Replace(sql, m => $"{m.Groups["u"].Value}; {m.Groups["i"].Value} SELECT {m.Groups["v"].Value} WHERE NOT EXISTS ({m.Groups["q"].Value});");
        }
    }
}

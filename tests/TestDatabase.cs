/*
 * Builds the test database's settings from ST_DB_* variables, re-reading them on every property
 * access, with fixed defaults. ConnectionString and Db() draw on the same properties, so one
 * override reaches both.
 */
using System;
using NormeVex.SqlDataTools;

namespace SuperTicker.Tests
{
    /// <summary>
    /// The test database that .ci/run creates; ST_DB_* environment variables override it.
    /// </summary>
    public static class TestDatabase
    {
        public static string Server => Get("ST_DB_SERVER", "127.0.0.1");
        /// <summary>
        /// Parsed on every read, so a non-numeric ST_DB_PORT throws FormatException here rather
        /// than when connecting.
        /// </summary>
        public static int Port => int.Parse(Get("ST_DB_PORT", "3306"));
        public static string Database => Get("ST_DB_NAME", "superticker");
        public static string User => Get("ST_DB_USER", "superticker");
        public static string Password => Get("ST_DB_PASSWORD", "superticker");

        public static string ConnectionString =>
            string.Format("server={0};port={1};user id={2};password={3};database={4}", Server, Port, User, Password, Database);

        public static DataInstance Db() => new DataInstance(Server, Port, User, Password, Database);

        private static string Get(string name, string fallback)
        {
            // Only an unset variable falls back; a variable set to any value, even blank, is used
            // as is.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }
    }
}

namespace NormeVex.SqlDataTools
{
    using System.Data;
    using MySql.Data.MySqlClient;
    using System;

    /// <summary>
    /// Provides methods to simplify interactions with MariaDB "global" instance
    /// </summary>
    public class GlobalDataInstance : DataInstance
    {
        /// <summary>
        /// Constructor. Sets up low-level ADO.NET data provider objects that
        /// are needed to communicate with the global MariaDB instance.
        /// </summary>
        public GlobalDataInstance() :
            base(GlobalDatabase, GlobalConnectionString) { }
        /// <summary>
        /// Updates the server for global connection string
        /// </summary>
        public static void UpdateServer(string server, int port, string user, string password, string database, int timeout = 15)
        {
            // The constructor copies both values into the base at creation, so instances made
            // before this call keep the old server and database; only instances created afterwards
            // see the new settings.
            GlobalDatabase = database;
            GlobalConnectionString = CreateConnectionString(server, port, user, password, database, timeout);
        }

        /// <summary>
        /// Tests SQL connection, returns true if connection succeeded
        /// </summary>
        public static bool Test()
        {
            // Disposing the connection at the end of the block closes it again, so the test leaves
            // no connection open.
            using (MySqlConnection cn = new MySqlConnection(GlobalConnectionString))
            {
                try
                {
                    // Any failure to open, such as an unreachable server, bad credentials or an
                    // unset connection string, is reported as false instead of being thrown.
                    cn.Open();
                }
                catch (Exception)
                {
                    return false;
                }
                return cn.State == ConnectionState.Open;
            }
        }
        /// <summary>
        /// Gets the current global database
        /// </summary>
        public static string GlobalDatabase { get; private set; }
        /// <summary>
        /// Gets current global connection string
        /// </summary>
        public static string GlobalConnectionString { get; private set; }
    }
}

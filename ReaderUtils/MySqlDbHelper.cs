using System;
using System.Data;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace ReaderUtils
{
    /// <summary>
    /// Wraps one MySqlConnection. Connect is idempotent and reports failure through IsOk and
    /// LastException rather than throwing.
    /// </summary>
    public class MySqlDbHelper
    {
        private readonly string _name;

        /// <summary>
        /// Gets the name property for the instance.
        /// </summary>
        /// <value>
        /// My name.
        /// </value>
        public string MyName { get { return _name; } }

        /// <summary>
        /// Kept only for reference. After construction the connection string is not rebuilt from
        /// these fields.
        /// </summary>
        readonly private string MySQLServer = "";
        readonly private string MySQLUserid = "";
        readonly private string MySQLPassword = "";
        readonly private string MySQLPort = "";
        readonly private string MySQLDbName = "";

        /// <summary>
        /// The connection
        /// </summary>
        readonly MySqlConnection conn;

        /// <summary>
        /// Flag to indicate if the last connect attempt succeeded.
        /// </summary>
        public bool IsOk;

        /// <summary>
        /// Initializes a new instance of the <see cref="MySqlDbHelper"/> class.
        /// </summary>
        /// <param name="serverName">
        /// The MySQL server name or Ip address.
        /// </param>
        /// <param name="port">
        /// The MySQL port the database is running on.
        /// </param>
        /// <param name="dbName">
        /// The database name.
        /// </param>
        /// <param name="userid">
        /// The MySQL userid.
        /// </param>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <param name="instanceName">An optional named to be assigned to this instance</param>
        public MySqlDbHelper(string serverName, string port, string dbName, string userid, string password,
                             string instanceName = "")
        {
            _name = instanceName;
            MySQLServer = serverName;
            MySQLUserid = userid;
            MySQLPassword = password;
            MySQLPort = port;
            MySQLDbName = dbName;

            // Build the connection string
            string dbConnectString = string.Format(
                "data source={0};user id={1};password={2};database={3};port={4};Connect Timeout=30;",
                MySQLServer, MySQLUserid, MySQLPassword, MySQLDbName, MySQLPort);

            // The connection is created here but not opened. The first Connect or ConnectAsync
            // opens it.
            conn = new MySqlConnection(dbConnectString);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MySqlDbHelper" /> class.
        /// </summary>
        /// <param name="existingConn">The existing connection to use.</param>
        /// <param name="instanceName">An optional named to be assigned to this instance</param>
        /// <exception cref="ArgumentNullException"></exception>
        public MySqlDbHelper(MySqlConnection existingConn, string instanceName = "")
        {
            if (existingConn == null)
            {
                // Fails fast, because every later member dereferences conn.
                throw new ArgumentNullException(nameof(existingConn),
                                                "The connection passed to MySqlDbHelper constructor cannot be null.");
            }

            conn = existingConn;

            // Splits the existing connection string so that the fields mirror whatever the
            // caller's connection was built with.
            var connBuilder = new MySqlConnectionStringBuilder(conn.ConnectionString);

            _name = instanceName;

            MySQLServer = connBuilder.Server;
            MySQLUserid = connBuilder.UserID;
            MySQLPassword = connBuilder.Password;
            // Port is a uint in the builder. It is stored as text to match the other constructor.
            MySQLPort = connBuilder.Port.ToString();
            MySQLDbName = connBuilder.Database;
        }

        /// <summary>
        ///     The most recently occurring exception.
        /// </summary>
        public Exception LastException { get; set; }

        /// <summary>
        /// The current state of the connection.
        /// </summary>
        /// <returns>
        /// The current state of the connection.
        /// </returns>
        public ConnectionState State { get { return conn?.State ?? ConnectionState.Closed; } }

        /// <summary>
        /// Flag to indicate if the confirmed connection state is Open.
        /// </summary>
        public bool IsConnectionOpen { get { return State == ConnectionState.Open; } }

        /// <summary>
        ///     Gets the connection for this object.
        /// </summary>
        /// <param name="confirmConnect">if set to <c>true</c> [confirm connect].</param>
        /// <returns>The connection</returns>
        public MySqlConnection GetConnection(bool confirmConnect = true)
        {
            // With the default of true the caller gets an open connection, or else the same object
            // with IsOk false. It never throws for a failed open.
            if (confirmConnect)
                Connect();

            return conn;
        }

        /// <summary>
        /// Connect to MySQL database instance.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            try
            {
                // Open is attempted only from Closed. Other states such as Connecting or Broken
                // are left alone, and IsOk then reflects whether the state is Open.
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                IsOk = (conn.State == ConnectionState.Open);
            }
            catch (Exception ex)
            {
                // A failed open is swallowed and recorded in LastException. Callers must check the
                // return value.
                IsOk = false;
                LastException = ex;
            }
            return IsOk;
        }

        /// <summary>
        /// Disconnect from the database.
        /// </summary>
        public void Disconnect()
        {
            conn.Close();
        }

        /// <summary>
        /// Cleans up any resources used by the class.
        /// </summary>
        public void Cleanup()
        {
            // Once disposed, the connection should not be reopened through this helper.
            conn?.Close();
            conn?.Dispose();

            IsOk = false;
        }

        /// <summary>
        /// KeyName is parameterised, so key text needs no escaping.
        /// </summary>
        private const string configKeySql = "SELECT KeyValue FROM smc_preferences WHERE KeyName = @keyName";

        /// <summary>
        /// Gets the configuration value from the database.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public string GetConfigValue(string keyName, string defaultValue)
        {
            var value = defaultValue;
            // If the connection fails, the default value is returned silently, with the cause only
            // in LastException.
            if (this.Connect())
            {
                using (var cmd = new MySqlCommand(configKeySql, GetConnection()))
                {
                    cmd.Parameters.AddWithValue("keyName", keyName);
                    var val = cmd.ExecuteScalar();

                    // ExecuteScalar gives null when no row matches, and DBNull for a NULL value.
                    // Both leave the default.
                    if (val != null && val != DBNull.Value)
                    {
                        value = Convert.ToString(val);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Gets the connection for this object.
        /// </summary>
        /// <param name="confirmConnect">if set to <c>true</c> [confirm connect].</param>
        /// <returns>The connection</returns>
        public async Task<MySqlConnection> GetConnectionAsync(bool confirmConnect = true)
        {
            if (confirmConnect)
                await ConnectAsync();

            return conn;
        }

        /// <summary>
        /// Connect to MySQL database instance.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                // This applies the same Closed-only rule as Connect.
                if (conn.State == ConnectionState.Closed)
                {
                    await conn.OpenAsync();
                }
                IsOk = (conn.State == ConnectionState.Open);
            }
            catch (Exception ex)
            {
                IsOk = false;
                LastException = ex;
            }
            return IsOk;
        }

        /// <summary>
        /// Disconnect from the database.
        /// </summary>
        public async Task DisconnectAsync()
        {
            await conn.CloseAsync();
        }

        /// <summary>
        /// Cleans up any resources used by the class.
        /// </summary>
        public async Task CleanupAsync()
        {
            // IsOk is cleared first, so callers see not-ok even while the close is still pending.
            IsOk = false;
            if (conn != null)
            {
                await conn.CloseAsync();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Gets the configuration value from the database.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public async Task<string> GetConfigValueAsync(string keyName, string defaultValue)
        {
            var result = defaultValue;
            if (await this.ConnectAsync())
            {
                // GetConnection runs the synchronous Connect again. The connection is already open
                // at this point, so that call only refreshes IsOk.
                using (var cmd = new MySqlCommand(configKeySql, GetConnection()))
                {
                    cmd.Parameters.AddWithValue("keyName", keyName);
                    var val = await cmd.ExecuteScalarAsync();

                    if (val != null && val != DBNull.Value)
                    {
                        result = Convert.ToString(val);
                    }
                }
            }
            return result;
        }
    }
}

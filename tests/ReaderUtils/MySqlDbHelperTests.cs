/*
 * Runs MySqlDbHelper and the remote preferences service against the test database. Rows are
 * written into smc_preferences under GUID-based names and deleted by those names in finally
 * blocks. Helper and Sql are also used by ProgramTests. Helper builds a helper from the test
 * settings, optionally with another password. Sql runs one statement with its values bound as @p0,
 * @p1 and so on.
 */
using System;
using System.ServiceModel;
using System.Linq;
using System.Threading.Tasks;
using FlowPreferences;
using global::ReaderUtils;
using global::ReaderUtils.FlowRemotePreferences;
using MySql.Data.MySqlClient;
using Xunit;

namespace SuperTicker.Tests.ReaderUtils
{
    public class MySqlDbHelperTests
    {
        /// <summary>
        /// A null password uses the configured one; any other string replaces it, as the bad-login
        /// test does.
        /// </summary>
        internal static MySqlDbHelper Helper(string password = null) =>
            new MySqlDbHelper(TestDatabase.Server, TestDatabase.Port.ToString(), TestDatabase.Database, TestDatabase.User, password ?? TestDatabase.Password);

        internal static int Sql(string sql, params object[] values)
        {
            using (var conn = new MySqlConnection(TestDatabase.ConnectionString))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                // The parameter names follow the position in values, so the SQL refers to the
                // first value as @p0.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                // Returns the number of rows affected.
                return cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public async Task ConfigValuesComeFromSmcPreferencesWithTheDefaultForAMissingKeyOrABadLogin()
        {
            // The GUID keeps the key unique, so runs and tests cannot see each other's rows.
            var key = "ru-" + Guid.NewGuid();
            // The row goes in the ReaderUtils group, where the lookups below are expected to find
            // it.
            Sql("INSERT INTO smc_preferences (KeyGroupName, KeyName, KeyValue) VALUES ('ReaderUtils', @p0, 'on')", key);
            try
            {
                var db = Helper();
                Assert.Equal("on", db.GetConfigValue(key, "off"));
                // A key with no row gives the default passed in.
                Assert.Equal("off", db.GetConfigValue("missing " + key, "off"));
                Assert.Equal("on", await db.GetConfigValueAsync(key, "off"));
                Assert.Equal("off", await db.GetConfigValueAsync("missing " + key, "off"));
                Assert.True(db.IsOk);

                var bad = Helper("wrong password");
                // A wrong password makes Connect fail and leaves the MySqlException in
                // LastException. Lookups then return the default instead of throwing.
                Assert.False(bad.Connect());
                Assert.False(bad.IsOk);
                Assert.IsType<MySqlException>(bad.LastException);
                Assert.Equal("off", bad.GetConfigValue(key, "off"));
                Assert.Equal("off", await bad.GetConfigValueAsync(key, "off"));
            }
            finally { Sql("DELETE FROM smc_preferences WHERE KeyName=@p0", key); }
        }

        [Fact]
        public async Task TheRemotePreferencesClientGetsThePreferenceRowsFromTheFlowService()
        {
            var group = "flow-" + Guid.NewGuid();
            // One statement inserts two rows of the same group, using @p0 twice.
            Sql("INSERT INTO smc_preferences (KeyGroupName, KeyName, KeyValue) VALUES (@p0, 'Server', '127.0.0.1'), (@p0, 'Port', '8080')", group);
            try
            {
                var address = new Uri("http://127.0.0.1:" + NormeVex.TcpTests.FreePort() + "/RemotePreferences");
                // Mono's WCF leaves a TransactionScope on the thread that opens a host or client, which
                // would take over that thread's later MySQL connections, so they get a thread of their own.
                var items = (await Task.Factory.StartNew(() => GetKeys(address), TaskCreationOptions.LongRunning)).Where(x => x.KeyGroupName == group);
                Assert.Equal(new[] { "Port=8080", "Server=127.0.0.1" }, items.Select(x => x.KeyName + "=" + x.KeyValue));
            }
            finally { Sql("DELETE FROM smc_preferences WHERE KeyGroupName=@p0", group); }
        }

        static RemotePreferenceItem[] GetKeys(Uri address)
        {
            // The service object is built directly with the connection string and hosted at the
            // given address.
            var host = new ServiceHost(new RemotePreferencesService(TestDatabase.ConnectionString), address);
            try
            {
                // An empty relative address puts the endpoint at the host's base address.
                host.AddServiceEndpoint(typeof(IRemotePreferences), new BasicHttpBinding(), "");
                host.Open();
                var client = new RemotePreferencesClient(new BasicHttpBinding(), new EndpointAddress(address));
                var items = client.GetPreferenceKeys();
                client.Close();
                return items;
            }
            finally { host.Abort(); }
        }
    }
}

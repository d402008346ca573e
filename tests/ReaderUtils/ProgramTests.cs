/*
 * Runs ReaderUtils code that reads the entry assembly inside the ProgramDomain fixture's compiled
 * program. Plain values come back across the domain boundary, and the tests assert on them and on
 * the rows that code wrote. One fixture instance is shared by the class's tests, so they all see
 * the same product name and Guid, and cleanup deletes rows by those values. Row turns a query
 * result into a string. Forward acts as a database server that can be stopped.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using global::ReaderUtils;
using MySql.Data.MySqlClient;
using Xunit;

namespace SuperTicker.Tests.ReaderUtils
{
    /// <summary>App values, source ids and heartbeats, run inside the compiled program (see ProgramDomain).</summary>
    public class ProgramTests : IClassFixture<ProgramDomain>
    {
        readonly ProgramDomain program;
        public ProgramTests(ProgramDomain program) { this.program = program; }

        /// <summary>
        /// Reads up to 100 rows, with fields joined by commas and rows by semicolons. A row (5,
        /// 'G', NULL) gives "5,G," because DBNull formats as an empty string.
        /// </summary>
        static string Row(string sql, object id)
        {
            using (var conn = new MySqlConnection(TestDatabase.ConnectionString))
            using (var cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("id", id);
                using (var reader = cmd.ExecuteReader())
                    return string.Join(";", Enumerable.Range(0, 100).TakeWhile(_ => reader.Read())
                        .Select(_ => string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i)))));
            }
        }

        // Forwards a port to the database server until stopped: a server that comes up, then goes down.
        static TcpListener Forward(int port)
        {
            // Each accepted client gets its own connection to the real server, and bytes are
            // copied in both directions.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var server = new TcpClient(TestDatabase.Server, TestDatabase.Port);
                    _ = client.GetStream().CopyToAsync(server.GetStream());
                    _ = server.GetStream().CopyToAsync(client.GetStream());
                }
            });
            return listener;
        }

        [Fact]
        public void AppValuesComeFromTheEntryAssembly()
        {
            // The lambda runs in the program's domain, and the string array comes back as a copy.
            var values = (string[])program.Run(() => new[] { ReaderHelper.AppName, ReaderHelper.AppVersion, ReaderHelper.AppGuid,
                ReaderHelper.AppDescription, ReaderHelper.CompanyName });
            // The assembly's Guid is expected back in upper case.
            Assert.Equal(new[] { program.Product, "2.1.0.7", program.Guid.ToUpper(), "Ticker", "SuperTicker" }, values);
        }

        [Fact]
        public void GetSourceIdAddsAnIdOnceAndFindsItAgainByTypeAndCustomId()
        {
            var r = (object[])program.Run(() =>
            {
                var tracking = new SourceTracking(MySqlDbHelperTests.Helper());
                var results = new object[12];
                results[0] = tracking.GetSourceId("Weather One", "W1", SourceTracking.SourceType.Weather, "http://127.0.0.1/w");
                results[1] = tracking.IsNew;
                results[2] = tracking.GetSourceId("Other", "O", SourceTracking.SourceType.Weather);
                results[3] = tracking.IsNew;
                results[4] = tracking.GetSourceId("Custom", "C", SourceTracking.SourceType.Weather, null, "c1");
                results[5] = tracking.IsNew;
                results[6] = tracking.GetSourceIdAsync("Story", "S", SourceTracking.SourceType.Story, null, "c2").Result;
                results[7] = tracking.IsNew;
                results[8] = tracking.GetSourceIdAsync("Story", "S", SourceTracking.SourceType.Story, null, "c2").Result;
                results[9] = tracking.IsNew;
                results[10] = tracking.GetSourceId("Story", "S", SourceTracking.SourceType.Story);
                results[11] = tracking.IsNew;
                return results;
            });
            try
            {
                // The first lookup creates an id. "Other" with the same type and no custom id
                // finds that same id. Custom id c1 creates a new one. Story c2 is new and is found
                // again on the second call. Story with no custom id is new again.
                Assert.Equal(new object[] { true, r[0], false, true, true, r[6], false, true }, new[] { r[1], r[2], r[3], r[5], r[7], r[8], r[9], r[11] });
                // Four distinct ids: Weather, Weather c1, Story c2 and Story with no custom id.
                Assert.Equal(4, new[] { r[0], r[4], r[6], r[10] }.Distinct().Count());
                // The row records the program's product as app_name. customID is NULL, so the row
                // string ends with a comma.
                Assert.Equal("Weather,Weather One,W1," + program.Product + ",http://127.0.0.1/w,",
                    Row("SELECT data_type, name, short_name, app_name, url, customID FROM data_source WHERE ID=@id", r[0]));
                Assert.Equal("Story,c2", Row("SELECT data_type, customID FROM data_source WHERE ID=@id", r[6]));
            }
            finally { MySqlDbHelperTests.Sql("DELETE FROM data_source WHERE app_guid=@p0", program.Guid.ToUpper()); }
        }

        [Fact]
        public void HeartBeatInsertsThenUpdatesOneRowAndReportsAMissingServerOrSchema()
        {
            // The last column is 1 when NextRunTime is later than StatusTime.
            const string rows = "SELECT id, Status, StatusDetail, Version, NextRunTime > StatusTime FROM utility_status WHERE UtilityName=@id AND Module='Super Ticker' ORDER BY id";
            var r = (object[])program.Run(() =>
            {
                var db = TestDatabase.Database;
                var status = new AgentStatus(TestDatabase.Server, TestDatabase.Port, db, TestDatabase.User, TestDatabase.Password);
                var results = new object[11];
                // The first heartbeat with true adds a row with status G.
                results[0] = status.HeartBeat(true, "started", 5);
                results[1] = Row(rows, ReaderHelper.AppName);
                // A second row is added for the same utility. The test then expects the next
                // heartbeat to leave only the original row, updated to R and stopped.
                MySqlDbHelperTests.Sql("INSERT INTO utility_status (Module, UtilityName, Status) VALUES ('Super Ticker', @p0, 'G')", ReaderHelper.AppName);
                results[2] = status.HeartBeat(false, "stopped", 5);
                results[3] = Row(rows, ReaderHelper.AppName);

                var port = NormeVex.TcpTests.FreePort();
                var down = new AgentStatus("127.0.0.1", port, db, TestDatabase.User, TestDatabase.Password);
                // Nothing listens on this port, so the heartbeat fails and errMsg is set.
                results[4] = down.HeartBeat(true, "", 5);
                results[5] = down.errMsg;
                // the server comes up, then goes down again
                var forward = Forward(port);
                // Through the forwarder the same port reaches the real server, and the heartbeat
                // succeeds.
                results[8] = down.HeartBeat(true, "up", 5);
                forward.Stop();
                // Emptying the pools forces a new connection, which now meets the closed port.
                MySqlConnection.ClearAllPools();
                results[9] = down.HeartBeat(true, "", 5);
                results[10] = down.errMsg.StartsWith("Error connecting to the database");
                // Built from a connection string pointing at information_schema, which has no
                // utility_status table, so the schema is reported as invalid.
                var other = new AgentStatus(string.Format("server={0};port={1};user id={2};password={3};database=information_schema",
                    TestDatabase.Server, TestDatabase.Port, TestDatabase.User, TestDatabase.Password));
                results[6] = other.HeartBeat(true, "", 5);
                results[7] = other.errMsg;
                return results;
            });
            try
            {
                // The id is taken from the first read so the second read can be checked against
                // it: the same id means an update, not an insert.
                var id = ((string)r[1]).Split(',')[0];
                Assert.Equal(id + ",G,started,2.1.0.7,1", r[1]);
                Assert.Equal(id + ",R,stopped,2.1.0.7,1", r[3]);
                Assert.Equal(new object[] { true, true, false, "Database not setup", false, "Invalid database schema", true, false, true },
                    new[] { r[0], r[2], r[4], r[5], r[6], r[7], r[8], r[9], r[10] });
            }
            finally { MySqlDbHelperTests.Sql("DELETE FROM utility_status WHERE UtilityName=@p0", program.Product); }
        }
    }
}

using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Threading.Tasks;
using ReaderUtils;

namespace ReaderUtils
{
    public class SourceTracking
    {
        /// <summary>
        /// This is shared per instance. Concurrent calls can overwrite each other's IsNew.
        /// </summary>
        private bool isNewId = false;

        private MySqlDbHelper db = null;

        /// <summary>
        /// Indicates if the last call to GetSourceId (or Async) created a new id record.
        /// </summary>
        public bool IsNew { get { return isNewId; } }

        private readonly string appGuid = "";
        private readonly string appName = "";

        /// <summary>
        /// The source type as defined in the database data for data source types.
        /// </summary>
        public enum SourceType
        {
            Weather, Story, Score, Event, Election, Closing, Finance, Traffic, Alert, Media, Program, Custom
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceTracking" /> class.
        /// </summary>
        /// <param name="dbHelper">The database helper instance to use for database functions.</param>
        public SourceTracking(MySqlDbHelper dbHelper)
        {
            db = dbHelper;

            // The lookup key is the entry assembly's Guid, so different programs get separate ids
            // for the same source type.
            appGuid = ReaderUtils.ReaderHelper.AppGuid;
            appName = ReaderUtils.ReaderHelper.AppName;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SourceTracking" /> class.
        /// </summary>
        /// <param name="conn">The existing database connection.</param>
        /// <param name="instanceName">An optional named to be assigned to this instance</param>
        /// <exception cref="System.ArgumentNullException">conn;The connection passed to MySqlDbHelper constructor cannot be null.</exception>
        public SourceTracking(MySqlConnection conn, string instanceName = "")
        {
            db = new MySqlDbHelper(conn, instanceName);

            appGuid = ReaderUtils.ReaderHelper.AppGuid;
            appName = ReaderUtils.ReaderHelper.AppName;
        }


        /// <summary>
        /// Gets the source identifier.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <param name="sourceNameAbbreviation">The source name abbreviation.</param>
        /// <param name="sType">Type of the source.</param>
        /// <param name="url">The URL. (Default is null)</param>
        /// <param name="customId">The custom identifier. (Default is null)</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">The database helper parameter is null so the source ID cannot be determined.</exception>
        /// <exception cref="System.Exception">Failed trying to connect to database to find the source id.</exception>
        public int GetSourceId(string sourceName, string sourceNameAbbreviation, SourceType sType, string url = null,
                               string customId = null)
        {

            // Only reachable through the first constructor. The second one throws
            // ArgumentNullException first.
            if (db == null)
                throw new InvalidOperationException("The database helper parameter is null so the source ID cannot be determined.");

            // Records whether the caller had the connection open, so that only a connection opened
            // here is closed again.
            var wasClosed = (db.IsConnectionOpen == false);

            // Open the db connection if needed.
            if (db.Connect() == false)
                throw new Exception("Failed trying to connect to database to find the source id.");

            int sourceId = 0;

            const string sqlLookup = "SELECT `ID` FROM `data_source` WHERE `app_guid`=@appGuid AND `data_type`=@dataType {0};";
            // With no customId only a row of that type without a customId matches.
            var sqlCustomId = string.IsNullOrEmpty(customId) ? " AND IFNULL(`customID`,'')=''" : " AND `customID`=@customId";
            const string sqlAdd = "INSERT INTO `data_source` (`data_type`,`name`,`short_name`,`app_guid`,`app_name`,`url`,`customID`) VALUES (@dataType, @sourceName, @shortName, @appGuid, @appName, @url, @customId);";

            try
            {
                // Lookup the source id for the source
                using (var cmd = new MySqlCommand(string.Format(sqlLookup, sqlCustomId), db.GetConnection()))
                {
                    cmd.Parameters.AddWithValue("appGuid", appGuid);
                    cmd.Parameters.AddWithValue("dataType", sType.ToString());
                    // The customId parameter is always added. It is unused by the lookup without one,
                    // and it is reused by the INSERT.
                    cmd.Parameters.AddWithValue("customId", customId);

                    var result = cmd.ExecuteScalar();
                    // Lookup and insert are not atomic. Two concurrent callers can both miss and
                    // insert duplicate rows.
                    if (result == null || result == DBNull.Value)
                    {
                        // Add a new ID
                        isNewId = true;
                        // The lookup parameters stay on the command, so the INSERT reuses appGuid,
                        // dataType and customId.
                        cmd.CommandText = sqlAdd;
                        cmd.Parameters.AddWithValue("sourceName", sourceName);
                        cmd.Parameters.AddWithValue("shortName", sourceNameAbbreviation);
                        cmd.Parameters.AddWithValue("appName", appName);
                        cmd.Parameters.AddWithValue("url", url);
                        cmd.ExecuteNonQuery();
                        // LastInsertedId is the auto-increment id of this insert, narrowed to int.
                        sourceId = Convert.ToInt32(cmd.LastInsertedId);
                    }
                    else
                    {
                        isNewId = false;
                        sourceId = Convert.ToInt32(result);
                    }
                }
            }
            finally
            {
                // Only a connection opened here is closed, also when the lookup or insert throws.
                if (wasClosed)
                {
                    db.Disconnect();
                }
            }

            return sourceId;
        }

        /// <summary>
        /// Gets the source identifier.
        /// </summary>
        public async Task<int> GetSourceIdAsync(string sourceName, string sourceNameAbbreviation, SourceType sType, string url = null, string customId = null)
        {
            if (db == null)
                throw new InvalidOperationException("The database helper parameter is null so the source ID cannot be determined.");

            var wasClosed = (db.IsConnectionOpen == false);

            // Open the db connection if needed.
            if (await db.ConnectAsync() == false)
                throw new Exception("Failed trying to connect to database to find the source id.");

            int sourceId = 0;

            const string sqlLookup = "SELECT `ID` FROM `data_source` WHERE `app_guid`=@appGuid AND `data_type`=@dataType {0};";
            string sqlCustomId = String.IsNullOrEmpty(customId) ? " AND IFNULL(`customID`,'')=''" : " AND `customID`=@customId";
            const string sqlAdd = "INSERT INTO `data_source` (`data_type`,`name`,`short_name`,`app_guid`,`app_name`,`url`,`customID`) VALUES (@dataType, @sourceName, @shortName, @appGuid, @appName, @url, @customId);";

            try
            {
                // Lookup the source id for the source
                using (var cmd = new MySqlCommand(string.Format(sqlLookup, sqlCustomId), await db.GetConnectionAsync()))
                {
                    cmd.Parameters.AddWithValue("appGuid", appGuid);
                    cmd.Parameters.AddWithValue("customId", customId);
                    cmd.Parameters.AddWithValue("dataType", sType.ToString());

                    // This runs synchronously even in the async path and blocks the thread during the
                    // lookup.
                    Object result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        // Add a new ID
                        isNewId = true;
                        cmd.CommandText = sqlAdd;
                        cmd.Parameters.AddWithValue("sourceName", sourceName);
                        cmd.Parameters.AddWithValue("shortName", sourceNameAbbreviation);
                        cmd.Parameters.AddWithValue("appName", appName);
                        cmd.Parameters.AddWithValue("url", url);
                        await cmd.ExecuteNonQueryAsync();
                        sourceId = Convert.ToInt32(cmd.LastInsertedId);
                    }
                    else
                    {
                        isNewId = false;
                        sourceId = Convert.ToInt32(result);
                    }
                }
            }
            finally
            {
                if (wasClosed)
                {
                    await db.DisconnectAsync();
                }
            }

            return sourceId;
        }
    }
}

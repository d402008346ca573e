using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Net.Sockets;
using ReaderUtils;

namespace ReaderUtils
{
	// ##################################################################################
	// Helper functions to assist with monitor utility heartbeat support needed in ver2.
	// ##################################################################################

	/// <summary>
	/// Utility status and heartbeat monitor helper functions.
	/// </summary>
	public class AgentStatus
	{
		/// <summary>
		/// Name of the Utility module that's been installed.
		/// </summary>
		/// <value>
		/// The name of the utility.
		/// </value>
		public string UtilityName { get; set; }

		/// <summary>
		/// Name of the module owning the utility (Flow, Director, etc.).
		/// </summary>
		/// <value>
		/// The name of the module.
		/// </value>
		public string ModuleName { get; set; }

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		public string Version { get; set; }

		/// <summary>
		/// Gets or sets the ip address.
		/// </summary>
		/// <value>
		/// The ip address.
		/// </value>
		public string IpAddress { get; set; }

		/// <summary>
		/// Gets or sets the name of the system.
		/// </summary>
		/// <value>
		/// The name of the system.
		/// </value>
		public string SystemName { get; set; }

		// Database related declarations
		private MySqlConnection m_dbConn;
		/// <summary>
		/// One command object is reused for every statement. The parameters must be cleared before
		/// each new CommandText.
		/// </summary>
		private MySqlCommand m_dbCommand;
		/// <summary>
		/// Holds the last failure text, because the methods only return bool.
		/// </summary>
		public String errMsg = string.Empty;

		private bool m_dbOK;
		private string m_databaseName = string.Empty;


		/// <summary>
		/// Creates default object with empty values.  Database hookup is required prior to calling "PulseHeartBeat"
		/// for methods to operate.
		/// </summary>
		public AgentStatus()
		{
			// Without a connection string HeartBeat always fails with "Database not setup".
			m_dbOK = false;
		}

		/// <summary>
		/// Creates the object with values needed to connect to the database.
		/// </summary>
		/// <param name="MySQLServer">Name of the mySQL Server.</param>
		/// <param name="MySQLPort">Port number for the mySQL server.</param>
		/// <param name="DatabaseName">Name of the database where the status values are stored.</param>
		/// <param name="MySQLUserid">The database server user id.</param>
		/// <param name="MySQLPassword">The database server password.</param>
		public AgentStatus(string MySQLServer, int MySQLPort, string DatabaseName, string MySQLUserid,
						   string MySQLPassword)
		{
			// Format the connection string
			string dbConnectString = string.Format("data source={0};user id={1};password={2};database={3};port={4};Connect Timeout=30;Default Command Timeout=60", MySQLServer, MySQLUserid, MySQLPassword, DatabaseName, MySQLPort);
			Init(dbConnectString);
		}

		/// <summary>
		/// Create object with values needed to connect to database.
		/// </summary>
		/// <param name="connectionString">Connection string for the Flow database.</param>
		public AgentStatus(string connectionString)
		{
			Init(connectionString);
		}


		/// <summary>
		/// Completes the initialize process.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		private void Init(string connectionString)
		{
			// Fill in member variables.
			ModuleName = "Super Ticker";
			// UtilityName and ModuleName together identify the heartbeat row, so two programs with
			// the same product name share one row.
			UtilityName = ReaderUtils.ReaderHelper.AppName;
			Version = ReaderUtils.ReaderHelper.AppVersion;
			IpAddress = ReaderUtils.ReaderHelper.GetMyIPaddress();
			SystemName = Environment.MachineName;


			// Grab the database name from the connection string
			OdbcConnectionStringBuilder conBuilder = new OdbcConnectionStringBuilder();
			// An ODBC builder is used only to parse the key/value pairs. The key must be spelled
			// "database" exactly for the schema check to find it.
			conBuilder.ConnectionString = connectionString;
			if (conBuilder.ContainsKey("database"))
			{
				m_databaseName = conBuilder["database"].ToString();
			}

			// Establish database connection
			try
			{
				// If this throws, m_dbConn stays null and DBConnect then fails on its State
				// access. That failure is caught and reported as a connection error.
				m_dbConn = new MySqlConnection(connectionString);
			}
			catch (Exception ex)
			{
				errMsg = ex.Message;
			}

			m_dbCommand = new MySqlCommand();
			if (m_dbCommand != null)
			{
				m_dbCommand.CommandType = System.Data.CommandType.Text;
				m_dbCommand.Connection = m_dbConn;
			}

			// A trial connect marks the helper usable. If the server is down at construction time,
			// HeartBeat tries again, so a server that recovers is used.
			if (DBConnect())
			{
				m_dbOK = true;
				DBDisconnect();
			}
			else
			{
				m_dbOK = false;
			}
		}


		/// <summary>
		/// Heartbeats the specified system OK.
		/// </summary>
		/// <param name="ok">if set to <c>true</c> then the system is up and running.</param>
		/// <param name="message">The message to be set.</param>
		/// <param name="minutes">The number of minutes for the heart beat interval.</param>
		/// <returns></returns>
		public bool HeartBeat(bool ok, string message, int minutes)
		{
			// A helper whose trial connect failed tries again here; without a connection string it
			// never succeeds.
			if (!m_dbOK && !(m_dbOK = DBConnect()))
			{
				errMsg = "Database not setup";
				return false;
			}

			MySqlDataReader rdr = null;
			// The status is stored as "G" when ok is true and "R" otherwise.
			string statusCode = (ok ? "G" : "R");

			try
			{
				if (DBConnect())
				{

					// Before we attempt anything, make sure we have the correct database. This
					// is a weak test, so we might not being doing the right thing in the end.
					m_dbCommand.CommandText = "SELECT count(*) FROM information_schema.tables WHERE table_schema = @schemaName AND table_name = 'utility_status'";

					m_dbCommand.Parameters.Clear();
					m_dbCommand.Parameters.AddWithValue("schemaName", m_databaseName);

					rdr = m_dbCommand.ExecuteReader();

					// A COUNT query always returns one row. The else branch only closes the
					// reader.
					if (rdr.HasRows == true)
					{
						rdr.Read();
						int utilStatusCount = rdr.GetInt32(0);
						rdr.Close();

						// Did not find "utility_status" table. Close connection and return.
						if (utilStatusCount == 0)
						{
							errMsg = "Invalid database schema";
							DBDisconnect();
							return false;
						}
					}
					else
					{
						rdr.Close();
					}

					// Check to see of the utility status row we are working with exist - Module + UtilityName 
					m_dbCommand.CommandText = "SELECT id FROM utility_status WHERE UtilityName = @utilityName AND Module = @module";

					m_dbCommand.Parameters.Clear();
					m_dbCommand.Parameters.AddWithValue("utilityName", UtilityName);
					m_dbCommand.Parameters.AddWithValue("module", ModuleName);

					rdr = m_dbCommand.ExecuteReader();
					// The first id returned is the one kept and updated. Every further id is
					// collected for deletion.
					if (rdr.HasRows == true)
					{
						rdr.Read();
						int statusUtilId = rdr.GetInt32(0);

						// Cleanup duplicate heartbeat records. If there are more than 1 records then cleanup
						// the extras before updating the remaining record.
						int rowId = statusUtilId;
						List<int> duplicateIds = new List<int>();
						// The reader must be fully drained and closed before any other command
						// runs on this connection.
						while (rdr.Read() == true)
						{
							if (!rdr.IsDBNull(0))
							{
								rowId = rdr.GetInt32(0);
								duplicateIds.Add(rowId);
							}
						}

						if (rdr.IsClosed == false)
						{
							rdr.Close();
						}

						foreach (int duplicateId in duplicateIds)
						{
							// The ids come from the database as integers, so formatting them into
							// the SQL text cannot change the statement.
							m_dbCommand.CommandText = string.Format("DELETE FROM utility_status WHERE id = {0}", duplicateId);
							m_dbCommand.ExecuteNonQuery();
						}


						// Update a current record
						m_dbCommand.CommandText = string.Format("UPDATE utility_status SET StatusDetail=@statusDetail, Status=@status, StatusTime=CURRENT_TIMESTAMP, NextRunTime=CURRENT_TIMESTAMP+INTERVAL {0} MINUTE, Version=@ver, SystemIP=@sysIP, SystemName=@sysName WHERE id=@id", minutes);

						m_dbCommand.Parameters.Clear();
						m_dbCommand.Parameters.AddWithValue("statusDetail", message);
						m_dbCommand.Parameters.AddWithValue("status", statusCode);
						m_dbCommand.Parameters.AddWithValue("ver", Version);
						m_dbCommand.Parameters.AddWithValue("sysIP", IpAddress);
						// The machine name is read again here instead of using SystemName, so
						// changes to that property are not written.
						m_dbCommand.Parameters.AddWithValue("sysName", Environment.MachineName);
						m_dbCommand.Parameters.AddWithValue("id", statusUtilId);

						m_dbCommand.ExecuteNonQuery();
					}
					else
					{
						// With no matching row, a new one is inserted. StatusTime is expected to
						// take its column default.
						rdr.Close();

						// Create a new record
						m_dbCommand.CommandText = string.Format(@"INSERT INTO utility_status 
                            (Module,  UtilityName, Status, StatusDetail, Version, SystemIP, SystemName, NextRunTime) VALUES 
                            (@module, @utilityName, @status, @statusDetail, @ver, @sysIP, @sysName, CURRENT_TIMESTAMP+INTERVAL {0} MINUTE)", 
                            minutes);
						
						m_dbCommand.Parameters.Clear();
						m_dbCommand.Parameters.AddWithValue("module", ModuleName);
						m_dbCommand.Parameters.AddWithValue("utilityName", UtilityName);
						m_dbCommand.Parameters.AddWithValue("status", statusCode);
						m_dbCommand.Parameters.AddWithValue("statusDetail", message);
						m_dbCommand.Parameters.AddWithValue("ver", Version);
						m_dbCommand.Parameters.AddWithValue("sysIP", IpAddress);
						m_dbCommand.Parameters.AddWithValue("sysName", Environment.MachineName);

						m_dbCommand.ExecuteNonQuery();
					}
				}
				else
				{
					// DBConnect has set errMsg.
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any open reader is closed first so that DBDisconnect can close the connection.
				if (rdr != null)
				{
					if (rdr.IsClosed == false)
					{
						rdr.Close();
					}
				}
				errMsg = ex.Message;
				// Each heartbeat opens and closes its own connection. Nothing stays open between
				// calls.
				DBDisconnect();
				return false;
			}

			DBDisconnect();
			return true;
		}

		#region Database Support

		/// <summary>
		/// Connect to database.
		/// </summary>
		/// <returns>false if connection to DB failed, true otherwise</returns>
		private bool DBConnect()
		{
			// Connect to mySQL
			try
			{
				// Any state other than Open leads to an Open call. From Broken or Connecting, that
				// can throw and is reported as a connection failure.
				if (m_dbConn.State != System.Data.ConnectionState.Open)
				{
					m_dbConn.Open();
				}
			}
			catch (Exception ex)
			{
				errMsg = "Error connecting to the database: " + ex.Message;
				return false;
			}

			return true;
		}


		/// <summary>
		/// Disconnect from database.
		/// </summary>
		/// <returns>false if disconnect from DB failed, true otherwise</returns>
		private bool DBDisconnect()
		{
			// Disconnect from mySQL
			try
			{
				if (m_dbConn != null)
				{
					m_dbConn.Close();
				}
			}
			catch (Exception ex)
			{
				errMsg = "Error disconnecting to the database: " + ex.Message;
				return false;
			}

			return true;
		}

		#endregion
	}

}

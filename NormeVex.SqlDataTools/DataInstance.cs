using MineRia;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace NormeVex.SqlDataTools
{
    public class DataInstance : IDisposable
    {
        public string SchemaName { get; private set; }

        /// <summary>
        /// Callbacks receive the open reader and must finish with it before returning, because the
        /// reader is disposed as soon as the callback returns.
        /// </summary>
        public delegate void QueryCallback(DataInstance db, MySqlDataReader reader, int offset, dynamic context);
        public delegate T QueryCallback<T>(DataInstance db, MySqlDataReader reader, int offset, dynamic context);
        /// <summary>
        /// The index is the record's position plus the offset passed to the query; context is the
        /// caller's own value, passed through unchanged.
        /// </summary>
        public delegate T PostStepDelegate<T>(DataInstance db, int index, dynamic record, dynamic context);

        string ConnectionString;
        MySqlConnection _connection;
        MySqlCommand _command;

        public DataInstance(string database, string connectionString)
        {
            SchemaName = database;
            ConnectionString = connectionString;
        }

        /***
         * Constructs a database instance from MySql connection settings.
         **/
        public DataInstance(string server, int port, string user, string password, string database, int timeout = 15)
        {
            SchemaName = database;
            ConnectionString = CreateConnectionString(server, port, user, password, database, timeout);
        }

        public static string CreateConnectionString(string server, int port, string user, string password, string database, int timeout = 15)
        {
            // Values above 1000 are taken as milliseconds and converted to seconds, for example
            // 30000 becomes 30; values up to 1000 are used as seconds. Integer division truncates,
            // so 1500 becomes 1.
            if (timeout > 1000)
            {
                timeout /= 1000;
            }
            // The values are inserted into the connection string as they are, so a value
            // containing a semicolon would split into an extra setting.
            return string.Format("data source={0};port={1};user id={2};password={3};database={4};Connect Timeout={5};pooling=true;Allow User Variables=True", server, port, user, password, database, timeout);
        }

        public void Dispose()
        {
            CloseConnection();
        }

        private bool Connect()
        {
            try
            {
                // A connection that has closed or broken is dropped together with its command, so
                // the next block opens a fresh one instead of reusing a dead handle.
                if (_connection != null)
                {
                    if (_connection.State == ConnectionState.Broken || _connection.State == ConnectionState.Closed)
                    {
                        CloseConnection();
                    }
                }
                if (_connection == null)
                {
                    CloseConnection();
                    _connection = new MySqlConnection(ConnectionString);
                    _connection.Open();
                }
                // One command object is shared by every call on this instance; each call resets
                // its text and parameters before use.
                if (_connection.State == ConnectionState.Open && _command == null)
                {
                    _command = _connection.CreateCommand();
                }
                // False means no usable command exists; callers then skip the statement and return
                // 0, null or default(T) rather than throwing.
                return (_command != null);
            }
            catch (Exception err)
            {
                ErrorLog.Log("DataInstance.Connect", err);
                return false;
            }
        }

        private void CloseConnection()
        {
            if (_command != null)
            {
                _command.Dispose();
                _command = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /***
         * Starts a transaction.
         **/
        public void StartTransaction()
        {
            Execute("START TRANSACTION");
        }

        /***
         * Rolls back a transaction.
         **/
        public void Rollback()
        {
            Execute("ROLLBACK");
        }

        /***
         * Commits a transaction.
         **/
        public void Commit()
        {
            Execute("COMMIT");
        }

        public bool TableExists(string tableName)
        {
            // COUNT(*) comes back from MySQL as a 64-bit integer, hence the cast to long; if the
            // connection cannot be opened QueryValue returns null and this cast throws.
            return (long)QueryValue(
            @"SELECT COUNT(*)
                                        FROM information_schema.COLUMNS 
                                        WHERE TABLE_SCHEMA = @schemaName 
                                        AND TABLE_NAME = @tableName",
                new Tuple<string, dynamic>[] {
                    new Tuple<string, dynamic>("@schemaName", SchemaName),
                    new Tuple<string, dynamic>("@tableName", tableName)
                }
            ) > 0;
        }

        public bool FieldExists(string tableName, string fieldName)
        {
            return (long)QueryValue(
            @"SELECT COUNT(*)
                                        FROM information_schema.COLUMNS 
                                        WHERE TABLE_SCHEMA = @schemaName 
                                        AND TABLE_NAME = @tableName 
                                        AND COLUMN_NAME = @fieldName",
                new Tuple<string, dynamic>[] {
                    new Tuple<string, dynamic>("@schemaName", SchemaName),
                    new Tuple<string, dynamic>("@tableName", tableName),
                    new Tuple<string, dynamic>("@fieldName", fieldName)
                }
            ) > 0;
        }

        /***
         * The base command execution function.
         **/
        public int Execute(string commandString, IEnumerable<Tuple<string, dynamic>> parameters = null)
        {
            if (Connect())
            {
                // Text, type and parameters are all reset because the command object is reused
                // from the previous call.
                _command.CommandText = commandString;
                _command.CommandType = CommandType.Text;
                _command.Parameters.Clear();
                if (parameters != null)
                {
                    foreach (Tuple<string, dynamic> param in parameters)
                        _command.Parameters.AddWithValue(param.Item1, param.Item2);
                }
                // Returns the number of rows the statement affected, or 0 when no connection could
                // be made.
                return _command.ExecuteNonQuery();
            }
            return 0;
        }

        /***
         * The base query function.
         **/
        public void Query(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, QueryCallback fn = null, dynamic context = null)
        {
            if (Connect())
            {
                _command.CommandText = commandString;
                _command.CommandType = CommandType.Text;
                _command.Parameters.Clear();
                if (parameters != null)
                {
                    foreach (Tuple<string, dynamic> param in parameters)
                        _command.Parameters.AddWithValue(param.Item1, param.Item2);
                }
                using (MySqlDataReader reader = _command.ExecuteReader())
                {
                    if (fn != null)
                        fn(this, reader, offset, context);
                }
            }
        }

        /***
         * Assuming a non-parameterized query will return an object with the Get methods,
         * returns the first result.
         * 
         * Returns a CustomDynamic, representing positional and named results accessible from Get methods.
         **/
        public dynamic QuerySingle(string commandString, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return QuerySingle(commandString, null, offset, postStep, context);
        }

        /**
         * Assuming a parameterized query will return an object with the Get methods,
         * returns the first result.
         * 
         * Returns a CustomDynamic, representing positional and named results accessible from Get methods.
         **/
        public dynamic QuerySingle(string commandString, string parameterName, dynamic parameterValue, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return QuerySingle(commandString, new Tuple<string, dynamic>[] { new Tuple<string, dynamic>(parameterName, parameterValue) }, offset, postStep, context);
        }

        /***
         * Assuming an object is returned, returns the first result.
         **/
        public dynamic QuerySingle(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            // The post step and caller context are wrapped in one anonymous object so the fixed
            // callback signature can carry both; ProcessResult unwraps them as postStep and
            // context.
            return Query<dynamic>(commandString, parameters, offset, ProcessResult<dynamic>, new { postStep, context });
        }

        /***
         * Assuming a non-parameterized query will return an object with the Get methods,
         * returns the first result as the object type T.
         **/
        public T QuerySingle<T>(string commandString, PostStepDelegate<T> postStep = null, dynamic context = null)
        {
            return QuerySingle<T>(commandString, null, 0, postStep, context);
        }

        /**
         * Assuming a parameterized query will return an object with the Get methods,
         * returns the first result as the object type T.
         **/
        public T QuerySingle<T>(string commandString, string parameterName, dynamic parameterValue, int offset = 0, PostStepDelegate<T> postStep = null, dynamic context = null)
        {
            return QuerySingle<T>(commandString, new Tuple<string, dynamic>[] { new Tuple<string, dynamic>(parameterName, parameterValue) }, offset, postStep, context);
        }

        /***
         * Assuming an object is returned, returns the first result as the object type T.
         **/
        public T QuerySingle<T>(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, PostStepDelegate<T> postStep = null, dynamic context = null)
        {
            return Query<T>(commandString, parameters, offset, ProcessResult<T>, new { postStep, context });
        }

        /***
         * Assuming a non-parameterized query will return a single numeric or string value,
         * returns the first column of the first result.
         * 
         * Returns a dynamic data type of the first column of the first result.
         **/
        public dynamic QueryValue(string commandString, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return QueryValue(commandString, null, 0, postStep, context);
        }

        /***
         * Assuming a parameterized query will return a single numeric or string value,
         * returns the first column of the first result.
         * 
         * Returns a dynamic data type of the first column of the first result.
         **/
        public dynamic QueryValue(string commandString, string parameterName, dynamic parameterValue, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return QueryValue(commandString, new Tuple<string, dynamic>[] { new Tuple<string, dynamic>(parameterName, parameterValue) }, offset, postStep, context);
        }

        /***
         * Assuming a single value will be returned, returns the first column of the first result.
         * 
         * Returns a dynamic data type of the first column of the first result.
         **/
        public dynamic QueryValue(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return Query<dynamic>(commandString, parameters, offset, ProcessSingleValue, new { postStep, context });
        }

        /***
         * Assuming a non-parameterized query will return multiple results,
         * assign each result to a CustomDynamic object and return them as a list.
         * 
         * Returns a list of CustomDynamic objects.
         **/
        public IList<dynamic> QuerySet(string commandString, PostStepDelegate<dynamic> postStep = null,  int offset = 0, dynamic context = null)
        {
            return QuerySet(commandString, null, offset, postStep, context);
        }

        /***
         * Assuming a parameterized query will return multiple results,
         * assign each result to a CustomDynamic object and return them as a list.
         * 
         * Returns a list of CustomDynamic objects.
         **/
        public IList<dynamic> QuerySet(string commandString, string parameterName, dynamic parameterValue, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            return QuerySet(commandString, new Tuple<string, dynamic>[] { new Tuple<string, dynamic>(parameterName, parameterValue) }, offset, postStep, context);
        }

        /***
         * Assuming multiple results will be returned,
         * assign each result to a CustomDynamic object and return them as a list.
         * 
         * Returns a list of CustomDynamic objects.
         **/
        public IList<dynamic> QuerySet(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, PostStepDelegate<dynamic> postStep = null, dynamic context = null)
        {
            // This context also carries offset, but ProcessResultSet reads only postStep and
            // context and takes the offset from its own parameter.
            return Query<IList<dynamic>>(commandString, parameters, offset, ProcessResultSet<dynamic>, new { postStep, context, offset });
        }

        /***
         * Assuming multiple results will be returned,
         * assign each result to an object of type T and return them as a list.
         * 
         * Returns a list of objects of type T.
         **/
        public IList<T> QuerySet<T>(string commandString, int offset, PostStepDelegate<T> postStep, dynamic context = null)
        {
            return QuerySet<T>(commandString, null, offset, postStep, context);
        }

        /***
         * Assuming a parameterized query will return multiple results,
         * assign each result to an object of type T and return them as a list.
         * 
         * Returns a list of objects of type T.
         **/
        public IList<T> QuerySet<T>(string commandString, string parameterName, dynamic parameterValue, int offset, PostStepDelegate<T> postStep = null, dynamic context = null)
        {
            return QuerySet<T>(commandString, new Tuple<string, dynamic>[] { new Tuple<string, dynamic>(parameterName, parameterValue) }, offset, postStep, context);
        }

        /**
         * Assuming multiple results will be returned,
         * assign each result to an object of type T and return them as a list.
         * 
         * Returns a list of objects of type T.
         **/
        public IList<T> QuerySet<T>(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset, PostStepDelegate<T> postStep = null, dynamic context = null)
        {
            return Query<IList<T>>(commandString, parameters, offset, ProcessResultSet<T>, new { postStep, context });
        }

        private static dynamic ProcessSingleValue(DataInstance db, MySqlDataReader reader, int offset, dynamic context)
        {
            // Only the first column of the first row is read; an empty result, a result with no
            // columns and a database NULL all give null. A value goes through the post step, if
            // one is given, after the reader is closed, as in ProcessResult.
            if (reader.Read() && reader.FieldCount > 0 && !reader.IsDBNull(0))
            {
                var value = reader.GetValue(0);
                if (context == null || context.postStep == null)
                    return value;
                reader.Close();
                return context.postStep(db, offset, value, context.context);
            }
            return null;
        }

        private static T ProcessResult<T>(DataInstance db, MySqlDataReader reader, int offset, dynamic context)
        {
            if (reader.Read())
            {
                dynamic record = new CustomDynamic();
                IDictionary<string, dynamic> recordAsDictionary = record as IDictionary<string, dynamic>;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    var value = reader.GetValue(i);
                    // Database NULL values are stored as null instead of DBNull; a repeated column
                    // name in one row makes Add throw.
                    recordAsDictionary.Add(name, (reader.IsDBNull(i) ? null : value));
                }

                // Without a post step the CustomDynamic record is returned as T, so T must accept
                // it; when no row exists the method returns default(T).
                if (context == null || context.postStep == null)
                {
                    return record;
                }

                // The record is fully built before the post step runs, so the reader is closed
                // here; this frees the shared connection so the post step can issue its own
                // queries through db. Without the close, a nested query on the same connection
                // would fail while this reader is still open.
                reader.Close();
                return context.postStep(db, offset, record, context.context);
            }
            return default(T);
        }

        private static IList<T> ProcessResultSet<T>(DataInstance db, MySqlDataReader reader, int offset, dynamic context)
        {
            List<dynamic> results = new List<dynamic>();
            while (reader.Read())
            {
                dynamic record = new CustomDynamic();
                IDictionary<string, dynamic> recordAsDictionary = record as IDictionary<string, dynamic>;
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    var value = reader.GetValue(i);
                    recordAsDictionary.Add(name, (reader.IsDBNull(i) ? null : value));
                }

                results.Add(record);
            }

            if (context == null || context.postStep == null)
            {
                // Without a post step, the records are CustomDynamic objects cast to T, so T must
                // be a type a CustomDynamic converts to, such as dynamic or object; an empty set
                // gives an empty list rather than null.
                if (results.Count > 0)
                    return results.Cast<T>().ToList();

                return new List<T>();
            }

            // All rows are copied into results first, and only then is the reader closed and the
            // post step run, so each post step may query through db on the same connection. Moving
            // the post step inside the read loop would run it while the reader still holds the
            // connection.
            reader.Close();
            List<T> parsedResults = new List<T>();
            for (int i = 0; i < results.Count; i++)
                parsedResults.Add(context.postStep(db, offset + i, results[i], context.context));
            return parsedResults;
        }

        public T Query<T>(string commandString, IEnumerable<Tuple<string, dynamic>> parameters, int offset = 0, QueryCallback<T> fn = null, dynamic context = null)
        {
            // The timer wraps the whole query, including opening the connection and running the
            // callback.
            using (var timer = new FunctionTimer("DataInstance.Query", 200))
            {
                if (Connect())
                {
                    _command.CommandText = commandString;
                    _command.CommandType = CommandType.Text;
                    _command.Parameters.Clear();
                    if (parameters != null)
                    {
                        foreach (Tuple<string, dynamic> param in parameters)
                            _command.Parameters.AddWithValue(param.Item1, param.Item2);
                    }
                    // The reader is disposed when the callback returns, so a callback that returns
                    // something still reading from it gets a closed reader.
                    using (MySqlDataReader reader = _command.ExecuteReader())
                    {
                        if (fn != null)
                            return fn(this, reader, offset, context);
                    }
                }
                // Reached when the connection fails or no callback is given; callers get
                // default(T), which is null for reference types.
                return default(T);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Linq;
using System.Threading;
using MineRia;

namespace NormeVex.Data
{
    /// <summary>
    /// Class to handle Entity Framework ObjectContext and reuse them. The Main goal is to avoid
    /// the long startup time of the ObjectContext.
    /// </summary>
    /// <typeparam name="TContext">TContext derived from ObjectContext</typeparam>
    public class DbAccess<TContext> : ViewModel.ModelBase where TContext : ObjectContext
    {
        private Func<string, TContext> creationFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="creationFunc">lambda that creates a new TContext from a connection string</param>
        /// <param name="connectionString">Connection string</param>
        /// <param name="useConnectionPool">Use connection pool</param>
        /// <param name="useUtf8mb4CharSet">Set it to false to not force usage of Utf8mb4 if available</param>
        public DbAccess(Func<string, TContext> creationFunc, string connectionString = null, bool useConnectionPool = true, bool useUtf8mb4CharSet = true)
        {
            this.creationFunc = creationFunc;
            ConnectionString = connectionString;
            UseConnectionPool = useConnectionPool;
            UseUtf8mb4CharSet = useUtf8mb4CharSet;
        }

        object contextPoolLock = new object();
        Queue<TContext> contextPool = new Queue<TContext>();

        TContext _GlobalContext = null;
        /// <summary>
        /// A global shared context.
        /// </summary>
        public TContext GlobalContext
        {
            get
            {
                if (_GlobalContext == null)
                {
                    _GlobalContext = CreateContext();
                }
                return _GlobalContext;
            }
        }

        /// <summary>
        /// The connection string to the database.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Try to use a connection pool. Disabling only creates new connection when requested and closes them 
        /// when the database query is done. This is safer but slower and will produce increased MySql connections.
        /// http://msdn.microsoft.com/en-us/library/79b3xss3(vs.80).aspx
        /// </summary>
        public bool UseConnectionPool { get; private set; }

        /// <summary>
        /// Forces the utf8mb4 charset that supports Unicode to be used instead of utf8 that is outdated.
        /// </summary>
        public bool UseUtf8mb4CharSet { get; private set; }

        bool _IsQuerying = false;
        public bool IsQuerying
        {
            get { return _IsQuerying; }
            set
            {
                _IsQuerying = value;
                NotifyPropertyChanged("IsQuerying");
            }
        }

        int QueryCount = 0;
        // A change of QueryCount and the change of IsQuerying it brings happen as one step.
        object queryCountLock = new object();

        /// <summary>
        /// Hands out a context for one query. With pooling on, an open pooled context is reused;
        /// otherwise a new one is created, so the slow ObjectContext startup is paid only when the
        /// pool is empty.
        /// </summary>
        TContext GetContext()
        {
            lock (contextPoolLock)
            {
                if (UseConnectionPool == false || contextPool.Count == 0)
                {
                    var ctx = CreateContext();
                    if (ctx != null)
                    {
                        var entityStringBuilder = new EntityConnectionStringBuilder(ConnectionString);

                        var mysqlStringBuilder = new DbConnectionStringBuilder();
                        mysqlStringBuilder.ConnectionString = entityStringBuilder.ProviderConnectionString;

                        // Only rewrites the charset when the connection string names one and it is
                        // not already utf8mb4; a string without a CharSet key is left as it is.
                        if (UseUtf8mb4CharSet && mysqlStringBuilder.ContainsKey("CharSet") && (string)mysqlStringBuilder["CharSet"] != "utf8mb4")
                        {
                            // Asks the server whether utf8mb4 exists before switching, so an older
                            // server keeps its current charset instead of failing to connect.
                            if (ctx.ExecuteStoreQuery<string>("SELECT CHARACTER_SET_NAME FROM INFORMATION_SCHEMA.CHARACTER_SETS WHERE CHARACTER_SET_NAME='utf8mb4';").Count() > 0)
                            {
                                // The first context was opened with the old charset, so it is
                                // disposed and rebuilt from the rewritten string.
                                ctx.Dispose();

                                mysqlStringBuilder["CharSet"] = "utf8mb4";

                                entityStringBuilder.ProviderConnectionString = mysqlStringBuilder.ConnectionString;

                                // Storing the rewritten string means every later CreateContext
                                // call, GlobalContext included if created afterwards, uses utf8mb4
                                // and the server check is skipped.
                                ConnectionString = entityStringBuilder.ToString();

                                ctx = CreateContext();
                            }
                        }
                        return ctx;
                    }
                    return ctx;
                }
                // A pooled context may have been closed or broken since it was returned, so only
                // an open connection is handed out.
                var pooled = contextPool.Dequeue();
                if (pooled == null || pooled.Connection == null || pooled.Connection.State != ConnectionState.Open)
                {
                    if (pooled != null)
                        pooled.Dispose();
                    // Discards the stale context and tries again; the recursion ends when the pool
                    // runs out of stale entries and a new context is created. The lock is
                    // reentrant on the same thread, so the nested call does not deadlock.
                    return GetContext();
                }
                return pooled;
            }
        }

        /// <summary>
        /// Pooled contexts are kept open and reused, so tracked entities from earlier queries stay
        /// attached. Null contexts are ignored so a failed creation never enters the pool.
        /// </summary>
        void ReturnContext(TContext context)
        {
            if (context != null)
            {
                lock (contextPoolLock)
                {
                    if (UseConnectionPool)
                        contextPool.Enqueue(context);
                    else
                        context.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks to see if it is able to connect to the database.
        /// </summary>
        /// <returns>True, if the database can be reached.</returns>
        public bool TestConnection()
        {
            return TestConnection(ConnectionString);
        }

        /// <summary>
        /// Checks to see if it is able to connect to the database.
        /// </summary>
        /// <returns>True, if the database can be reached.</returns>
        public bool TestConnection(string connectionString)
        {
            try
            {
                // The context is created from the given string rather than ConnectionString, so a
                // candidate string can be checked before it is stored.
                using (TContext context = creationFunc(connectionString))
                    return context.DatabaseExists();
            }
            catch (Exception err)
            {
                MineRia.ErrorLog.Log("DbAccess.TestConnection", err);
                return false;
            }
        }


        /// <summary>
        /// Creates a new TContext, initializes the database if it doesn't exist and sets the connection
        /// to Open if requested.
        /// </summary>
        public TContext CreateContext(string connectionString, bool openConnection = true, bool createIfDosentExist = true)
        {
            // Failures are logged and turned into a null result; callers must check for null
            // instead of catching.
            TContext context = null;
            using (var log = new Logger("DbAccess.CreateContext"))
                try
                {
                    context = creationFunc(connectionString);

                    // A missing or broken connection yields null without attempting database
                    // creation.
                    if (context.Connection == null || context.Connection.State == ConnectionState.Broken)
                    {
                        log.Error("Connection to the database has been lost.");
                        context.Dispose();
                        return null;
                    }

                    // DatabaseExists is checked first so CreateDatabase runs only for a missing
                    // database and only when creation is allowed.
                    if (!context.DatabaseExists() && createIfDosentExist)
                    {
                        context.CreateDatabase();
                    }

                    if (openConnection)
                    {
                        context.Connection.Open();
                    }

                    return context;
                }
                catch (Exception err)
                {
                    log.Exception(err);
                    if (context != null)
                        context.Dispose();
                    return default(TContext);
                }
        }


        /// <summary>
        /// Creates a new context without catching any exceptions, this is used to retrieve error information about creation.
        /// </summary>
        public TContext CreateContextNoCatch(string connectionString, bool openConnection = true, bool createIfDosentExist = false)
        {
            // Unlike CreateContext, exceptions propagate so the caller can show why creation
            // failed, and database creation is off by default.
            using (var timer = new FunctionTimer("CreateContextNoCatch"))
            {
                TContext context = creationFunc(connectionString);

                if (context.Connection == null || context.Connection.State == ConnectionState.Broken)
                {
                    MineRia.ErrorLog.Log(MineRia.ErrorLogType.Error, "Connection to the database has been lost.");
                    context.Dispose();
                    return default(TContext);
                }

                try
                {
                    if (createIfDosentExist && !context.DatabaseExists())
                    {
                        context.CreateDatabase();
                    }

                    if (openConnection)
                    {
                        context.Connection.Open();
                    }
                }
                catch
                {
                    context.Dispose();
                    throw;
                }

                return context;
            }
        }

        /// <summary>
        /// Uses the current ConnectionString, which GetContext may already have switched to
        /// utf8mb4.
        /// </summary>
        public TContext CreateContext(bool openConnection = true)
        {
            return CreateContext(ConnectionString, openConnection);
        }
        public T RunQuery<T>(Func<TContext, T> fn)
        {
            try
            {
                // QueryCount tracks overlapping queries across threads; IsQuerying turns on only
                // at the first and off only when the last one ends. Each increment is paired with
                // a decrement in finally, so an exception cannot leave the flag stuck.
                lock (queryCountLock)
                    if (Interlocked.Increment(ref QueryCount) == 1)
                    {
                        IsQuerying = true;
                    }

                var context = GetContext();
                try
                {
                    if (context == null)
                    {
                        MineRia.ErrorLog.Log(MineRia.ErrorLogType.Error, "Could not connect to database.");
                    }
                    else
                    {
                        // The context returns to the pool in the inner finally before the result
                        // reaches the caller, so the result must not rely on the context staying
                        // private to this call.
                        return fn(context);
                    }
                }
                finally
                {
                    ReturnContext(context);
                }
            }
            catch (Exception err)
            {
                MineRia.ErrorLog.Log("DbAccess.RunQuery", err);
            }
            finally
            {
                lock (queryCountLock)
                    if (Interlocked.Decrement(ref QueryCount) == 0)
                    {
                        IsQuerying = false;
                    }
            }
            // Reached on a null context or an exception; both give default(T), which can't be told
            // apart from a real default result.
            return default(T);
        }


        /// <summary>
        /// Thread safe if context is threadsafe.
        /// </summary>
        public bool RunQuery(TContext context, Action<TContext> fn)
        {
            try
            {
                lock (queryCountLock)
                    if (Interlocked.Increment(ref QueryCount) == 1)
                    {
                        IsQuerying = true;
                    }

                if (context == null)
                {
                    MineRia.ErrorLog.Log(MineRia.ErrorLogType.Error, "Could not connect to database.");
                }
                else
                {
                    fn(context);
                }
                // A null context is logged but still reports true; only an exception from fn gives
                // false.
                return true;
            }
            catch (Exception err)
            {
                MineRia.ErrorLog.Log("DbAccess.RunQuery", err);
            }
            finally
            {
                lock (queryCountLock)
                    if (Interlocked.Decrement(ref QueryCount) == 0)
                    {
                        IsQuerying = false;
                    }
            }
            return false;
        }


        /// <summary>
        /// Thread safe.
        /// </summary>
        public bool RunQuery(Action<TContext> fn)
        {
            var context = GetContext();
            if (context == null)
            {
                return false;
            }

            try
            {
                return RunQuery(context, fn);
            }
            finally
            {
                ReturnContext(context);
            }
        }

        /// <summary>
        /// The context is newly created, never pooled, and not disposed here; fn takes ownership of
        /// it.
        /// </summary>
        public bool StartQuery(Action<TContext> fn)
        {
            try
            {
                var context = CreateContext();
                if (context != null)
                {
                    fn(context);

                    return true;
                }
            }
            catch (Exception err)
            {
                MineRia.ErrorLog.Log("DbAccess.StartQuery", err);
            }
            return false;
        }


        /// <summary>
        /// Calls context.refresh on the object. Assumes context is threadsafe.
        /// </summary>
        public void Refresh(TContext context, object obj)
        {
            context.Refresh(RefreshMode.StoreWins, obj);
        }


        /// <summary>
        /// Calls context.SaveChanges().  Assumes context is threadsafe.
        /// </summary>
        public void Save(TContext context, object obj)
        {
            try
            {
                // Changes are accepted once they are saved.
                context.SaveChanges(SaveOptions.DetectChangesBeforeSave);
                context.AcceptAllChanges();
                context.Refresh(RefreshMode.StoreWins, obj);
            }
            catch (OptimisticConcurrencyException)
            {
                // On a concurrency conflict the client values are kept and saved again over the
                // store values; a second conflict propagates to the caller.
                context.Refresh(RefreshMode.ClientWins, obj);
                context.SaveChanges();
                MineRia.ErrorLog.Log(MineRia.ErrorLogType.Warning, "DbAccess.Save", "OptimisticConcurrencyException handled and changes saved");
            }
        }
    }
}

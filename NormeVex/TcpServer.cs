/*
 * Accepts TCP connections on every local interface on a background thread and hands each one,
 * wrapped by factory type T, to AcceptedClient. Dispose stops the listener, which makes the
 * blocked accept throw. The thread swallows that exception only because shutdown was requested,
 * then sees abort and ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MineRia;

namespace NormeVex
{
    public delegate void AcceptedClientHandler(TcpClient client);

    public class TcpServerBase<T> : IDisposable
        where T : ITcpClientFactory, new()
    {
        private Boolean weInitiatedShutdown = false;
        private TcpListener listener;
        /// <summary>
        /// One factory instance per server, made through T's parameterless constructor.
        /// </summary>
        private ITcpClientFactory factory = new T();
        private ManualResetEvent abort = new ManualResetEvent(false);
        private ManualResetEvent threadCompleted = new ManualResetEvent(false);
        private Boolean async;

        public TcpServerBase(Int32 port, Boolean async, Int32 backlog)
        {
            this.async = async;

            listener = new TcpListener(IPAddress.Any, port);
            listener.Server.NoDelay = true;
            // Listening starts in the constructor, so the port is bound before the object is
            // returned; backlog limits how many connections queue before being accepted.
            listener.Start(backlog);

            Thread t = new Thread(Listen);
            t.Start();
        }

        public event AcceptedClientHandler AcceptedClient;

        private void Listen()
        {
            try
            {
                while (abort.WaitOne(0) == false)
                {
                    try
                    {
                        System.Net.Sockets.TcpClient client = listener.AcceptTcpClient();
                        AcceptedClientHandler handler = AcceptedClient;

                        // With no subscriber the raw connection is closed at once rather than left
                        // open.
                        if (handler != null)
                        {
                            // A failing factory or handler is logged and the connection closed, so
                            // the server keeps listening and the process is not brought down.
                            TcpClient accepted = null;
                            try
                            {
                                accepted = factory.CreateClient(client, async);
                                handler(accepted);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.Log("TcpServer.Listen", ex);
                                // If the handler threw after the wrapper existed, Dispose stops
                                // its watch thread and closes the socket; otherwise only the raw
                                // connection exists to close.
                                if (accepted != null)
                                    accepted.Dispose();
                                else
                                    client.Close();
                            }
                        }
                        else
                            client.Close();
                    }
                    catch (Exception)
                    {
                        // Outside shutdown the exception is rethrown, ending the listen thread
                        // after finally signals threadCompleted.
                        if (weInitiatedShutdown == false)
                            throw;
                    }
                }
            }
            finally
            {
                threadCompleted.Set();
            }
        }

        public void Dispose()
        {
            weInitiatedShutdown = true;
            abort.Set();
            // Stop is what unblocks AcceptTcpClient; setting abort alone would leave the thread
            // waiting for a connection.
            listener.Stop();
            threadCompleted.WaitOne();
        }
    }

    /// <summary>
    /// Uses the default factory, so accepted connections become plain NormeVex TcpClient instances.
    /// </summary>
    public class TcpServer : TcpServerBase<TcpClientFactory>
    {
        public TcpServer(Int32 port, Boolean async, Int32 backlog)
            : base(port, async, backlog) { }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace MineRia.Net
{
    public class ConnectedEventArgs : EventArgs
    {
        /// <summary>
        /// TCPClient transaction summary
        /// </summary>
        public BLTcpClient Client { get; set; }
    }

    /// <summary>
    /// TCP/IP socket Server
    /// </summary>
    public class BLTcpServer : IDisposable
    {
        /// <summary>
        /// Connected client thread
        /// </summary>
        private Thread mthrServer = null;

        private EventWaitHandle abortEvent;

        #region Events
        /// <summary>
        /// Client connected event
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;
        /// <summary>
        /// Client disconnected event
        /// </summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        /// <summary>
        /// Data available from a client
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        #endregion

        /// <summary>
        /// Is the server running?
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// The server port to listen on
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Should we send raw data to the client or should we prefix data with a header + data size?
        /// When sending raw data to the client we don't know when the message will terminate until
        /// a timeout or close of the socket occurs. These options are available for flexibility in
        /// communicating with different types of clients.
        /// </summary>
        public bool SendRawData { get; set; }

        /// <summary>
        /// Should we try to reconstitute incoming data into objects? These are sent raw over
        /// the socket with binary formatting.
        /// </summary>
        public bool ReceiveBinaryDataObjects { get; set; }

        /// <summary>
        /// Send a header for data when sending non raw data?
        /// </summary>
        public byte[] Header { get; set; }

        private List<BLTcpClient> connections = new List<BLTcpClient>();
		private ManualResetEvent hListenStarted = new ManualResetEvent(false);

        public BLTcpServer(int port = 0 )
        {
            Port = port;
	        Header = Encoding.UTF8.GetBytes("<Northgate>");
	        SendRawData = true;
            ReceiveBinaryDataObjects = false;
        }

        ~BLTcpServer()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Close away the child thread cleanly
            Stop();
        }

        /// <summary>
        /// Start the TCP/IP socket TcpSocketListener
        /// </summary>
        /// <param name="port">Port to start the TcpSocketListener on</param>
        public bool Start( int? port = null)
        {
			Stop();
			if (port.HasValue)
			{
                Port = port.Value;
			}

			if (mthrServer == null)
            {
				hListenStarted.Reset();
				abortEvent = new ManualResetEvent(false);
				// Mark thread as a background thread because we cannot close down cleanly in windows if we don;t
				mthrServer = new System.Threading.Thread(Listen);
				mthrServer.IsBackground = true;
                mthrServer.Start();

                if (!hListenStarted.WaitOne(5000))
                {
					ErrorLog.Log(ErrorLogType.eError, "Could not start listening thread!");
					return false;
				}
                else
                {
                    return IsRunning;
                }
            }
            return true;
        }

        /// <summary>
        /// Stop the TcpSocketListener
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // Kill all clients; a copy is walked, as a client's read thread removes it from the
            // list under the lock when it stops
            List<BLTcpClient> clients;
            lock (connections) clients = connections.ToList();
            clients.ForEach(x =>
            {
                if (x.IsConnected)
                {
                    x.Disconnect(false);
                }
            });
            lock (connections) connections.Clear();
            
            // The listen thread clears mthrServer when it ends, so it is joined through a copy
            var thread = mthrServer;
            if (thread != null)
            {
                abortEvent.Set();
                thread.Join();
                CleanupThread();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cleanup after the listen thread has shut down and the socket has closed properly
        /// </summary>
        private void CleanupThread()
        {
            // This needs to be called by the worker thread, on exit, ot by the stop method if tge 
            // Thread failed to join cleanly
            mthrServer = null;
            if (abortEvent != null)
            {
                abortEvent.Close();
                abortEvent = null;
            }
        }
        #region Send methods
        /// <summary>
        /// Send data to all connected clients
        /// </summary>
        /// <param name="data">data to send</param>
        /// <param name="encoding">string encoding</param>
        public bool SendAll(string data, Encoding encoding)
        {
            bool ret = true;
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    ret &= Send(connection, data, encoding);
                }
            }
            return ret;
        }

        /// <summary>
        /// Send data to all connected clients
        /// </summary>
        /// <param name="data">data to send</param>
        /// <param name="offset">offset in array</param>
        /// <param name="length">length of data to send</param>
        public bool SendAll(byte[] data, int offset=0, int length=-1)
        {
            bool ret = true;
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    ret &= Send(connection, data, offset, length);
                }
            }
            return ret;
        }

        /// <summary>
        /// Send data to all connected clients
        /// </summary>
        /// <param name="data"></param>
        public bool SendAll (object data )
        {
            bool ret = true;
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    ret &= Send(connection, data);
                }
            }
            return ret;
        }

        /// <summary>
        /// Send a string to a connected socket
        /// </summary>
        /// <param name="data"></param>
        /// <param name="encoding"></param>
        /// <param name="tcpClient"></param>
        public bool Send(BLTcpClient tcpClient, string data, Encoding encoding)
        {
            // Use the connection reference from this class, it is garaunteed to be non null or nonconnected
            return tcpClient != null && Send (tcpClient.Client, data, encoding);
        }
        /// <summary>
        /// Send a string to a connected socket
        /// </summary>
        /// <param name="data"></param>
        /// <param name="encoding"></param>
        /// <param name="tcpClient"></param>
        public bool Send(TcpClient tcpClient, string data, Encoding encoding)
        {
            return Send (tcpClient, encoding.GetBytes(data));
        }
        /// <summary>
        /// Send data 
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="data"></param>
        public bool Send(BLTcpClient tcpClient, byte[] data, int offset=0, int length=-1)
        {
            return tcpClient != null && tcpClient.Client != null && Send (tcpClient.Client, data, offset, length);
        }

        /// <summary>
        /// Send a serializable .net object to a connected socket 
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="data"></param>
		public bool Send(BLTcpClient tcpClient, Object data)
		{
			return tcpClient != null && tcpClient.Client != null && Send(tcpClient.Client, data);
		}

        /// <summary>
        /// Send data 
        /// </summary>
        /// <param name="tcpClient"></param>
        /// <param name="data"></param>
        public bool Send(TcpClient tcpClient, byte[] data, int offset=0, int length=-1)
        {
			bool ret = false;
			if (tcpClient != null && tcpClient.Connected)
			{
				try
                {
					var stream = tcpClient.GetStream();
					if (stream != null && stream.CanWrite)
					{
                        if (length < 0) length = data.Length - offset;
                        if (!SendRawData)
						{
							// if we don;t supply a header then we need to advise the read
							// routine that there are, actually, eight bytes of length data
							// returned to it. Wrap it up into a method
							// Can't guaraunte reliability of teh stream or client consistency so we handle this
							// header in a method
							if (Header != null && Header.Length > 0)
							{
								stream.Write(Header, 0, Header.Length);
							}
							stream.Write(BitConverter.GetBytes((long)length), 0, 8);
						}
						stream.Write(data, offset, length);
						ret = true;
					}
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("BLTcpServer.Send", ex);
                }
            }
            return ret;
        }

		/// <summary>
		/// Send data 
		/// </summary>
		/// <param name="tcpClient"></param>
		/// <param name="data"></param>
		public bool Send(TcpClient tcpClient, object data)
		{
			bool ret = false;
			if (tcpClient != null && tcpClient.Connected)
			{
				try
				{
					var stream = tcpClient.GetStream();
					if (stream != null && stream.CanWrite)
					{
						var binFrmt = new BinaryFormatter();
						if (binFrmt != null)
						{
							binFrmt.Serialize(stream, data);
							ret = true;
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLog.Log("BLTcpServer.Send", ex);
				}
			}
			return ret;
		}
		#endregion
        /// <summary>
        /// Listen for incoming connections
        /// </summary>
		private void Listen()
        {
			TcpListener listener = null;
			try
			{
				listener = new TcpListener(IPAddress.Any, Port);
				listener.Server.NoDelay = true;
				listener.Start();
				IsRunning = true;
				hListenStarted.Set();
				while (true)
                {
                    if (abortEvent.WaitOne(20))
                    {
                        break;
                    }
                    if (listener.Pending())
                    {
                        var client = listener.AcceptTcpClient();
                        ConnectClient(client);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log("BLTcpServer.Listen", ex);
				hListenStarted.Set();
			}
            finally
            {
                IsRunning = false;
				if (listener != null)
				{
					listener.Stop();
				}
				CleanupThread();
			}
        }

        /// <summary>
        /// Connect a client
        /// </summary>
        /// <param name="client"></param>
        private BLTcpClient ConnectClient(TcpClient client)
        {
            BLTcpClient ret = null;
            if (client != null)
            {
                ret = new BLTcpClient(client);
                // Supply parameters from the server
                ret.ReceiveBinaryDataObjects = ReceiveBinaryDataObjects;
                ret.DataAvailable += HandleClientData;
                // Bind an event where we manage the connection state. 
                // Don't try to carry on if they disconnect
                ret.Disconnected += (s, e) =>
                {
                    ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnected event called!");
                    // Browse back up
                    Disconnected?.Invoke(this, new DisconnectedEventArgs { Client = ret });

                    // Disconnected by the remote host
                    // Remove ourselves from the tracking list and dispose of the connection
                    lock (connections)
                    {
                        var remove = connections.FirstOrDefault(x => x.Client == ret.Client);
                        if (remove != null)
                        {
                            connections.Remove(remove);
                            remove.Dispose();
                        }
                    }
                };
                lock (connections) connections.Add(ret);

                Connected?.Invoke(this, new ConnectedEventArgs { Client = ret });
            }
            return ret;
        }

        private void HandleClientData (object sender, DataAvailableEventArgs e)
        {
            DataAvailable?.Invoke(sender, e);
        }
    }
}

using System;
using System.Linq;
using System.Text;
using System.Net 	;
using System.Net.Sockets ;
using System.Threading ;
using System.Net.Security;
using System.Security.Authentication;	
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace MineRia.Net
{
	public class BLTcpClient : MineRia.Net.BLClient
    {
        private Thread readThread;
        private ManualResetEvent abortEvent = null;
        private readonly object threadLock = new object();
        private volatile bool connecting = false;

        SslStream sslStream = null;

        private byte[] buffer = new byte[2048];
        private int sleepInterval = 20;

		public BLTcpClient()
            :base()
		{
		    ReceiveBinaryDataObjects = false;
		}

        public BLTcpClient(string hostName, int port)
            : base (hostName, port)
        {
		    ReceiveBinaryDataObjects = false;
        }

        public BLTcpClient(TcpClient client)
		{
			Client = client;
		    Client.SendTimeout = SendTimeout;
		    Client.ReceiveTimeout = ReceiveTimeout;
		    Host = RemoteEndPoint;
		    ReceiveBinaryDataObjects = false;
			StartReadThread();
		}

		void CreateNewClient()
		{
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.CreateNewClient", "Function called.");
			Client = new TcpClient();
		    Client.SendTimeout = SendTimeout;
		    Client.ReceiveTimeout = ReceiveTimeout;
            Client.NoDelay = true;
			StartReadThread();
		}

        public override void Dispose()
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Dispose", "Function called.");
			Disconnect();
			StopReadThread();
        }

        ~BLTcpClient()
        {
            Dispose();
        }

 		void StartReadThread()
		{ 
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.StartReadThread", "Function called.");
			StopReadThread();
			abortEvent = new ManualResetEvent(false);
			readThread = new System.Threading.Thread(ReadDataStream);
			readThread.IsBackground = true;
			readThread.Start();
		}

        void StopReadThread()
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.StopReadThread", "Function called.");
			// If the thread isn't running because it didn't connect properly then volunteer to clear up and return
			var thread = readThread;
			if (thread != null)
			{
				// The read thread may clean up after itself meanwhile, so the event is set under
				// the lock its cleanup takes
				lock (threadLock)
				{
					if (abortEvent != null) abortEvent.Set();
				}
				// The read thread cleans up after itself when it is the caller
				if (thread != Thread.CurrentThread)
				{
					thread.Join();
					OnReadCompletion();
				}
			}
        }

        /// <summary>
        /// Clean up after the read thread has stopped and it cleanly closes the socket
        /// </summary>
        void OnReadCompletion()
        {
            lock (threadLock)
            {
                readThread = null;
                if (abortEvent != null)
                {
                    abortEvent.Close();
                    abortEvent = null;
                }
            }
        }

        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Should we try to reconstitute incoming data into objects? These are sent raw over
        /// the socket with binary formatting.
        /// </summary>
        public bool ReceiveBinaryDataObjects { get; set; }

        /// <summary>
        /// Control the send and receive timeouts with actual sockets
        /// </summary>
	    public override int SendTimeout 
        { 
            get { return base.SendTimeout; }
            set 
            { 
                base.SendTimeout = value;
				if (Client != null)
				{
					Client.SendTimeout = value;
				}
            }
        }

        public override int ReceiveTimeout
	    {
		    get
		    {
                return base.ReceiveTimeout;
		    }
		    set
		    {
                base.ReceiveTimeout = value;
				if (Client != null)
				{
					Client.ReceiveTimeout = value;
				}
            }
	    }

        /// <summary>
        /// Check for a connection
        /// </summary>
        public override bool IsConnected
        {
            get 
            {
                return (Client != null && Client.Connected);
            }
        }

        public override void Flush()
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Flush", "Function called.");
            if (Client != null)
            {
                try
                {
                    GetStream().Flush();
                }
                catch (Exception ex)
                {
					LastError = ex.Message;
                }
            }
        }

        /// <summary>
        /// Disconnect the client
        /// </summary>
		public override void Disconnect(bool notify=true)
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Function called.");
            try
            {
                if (Client != null && Client.Connected)
                {
					ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Disconnecting from server.");
					StopReadThread();
					if (notify && Disconnected != null)
					{
						ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Notifying client!");
						Disconnected(this, new DisconnectedEventArgs { Client = this });
					}
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                ErrorLog.Log("BLTcpClient.Disconnect", ex);
            }
        }

        // This function specifically returns only IPV4 addresses
        static public string ResolveHost(string hostName)
        {
            string iPFinal = hostName;
            // Resolve the host name here, if needed, there may be multiple addresses
            IPHostEntry host = Dns.GetHostEntry(hostName);
            if (host != null)
            {
                // Find an address that is actually in IPV4 format
                IPAddress ipAddress = host.AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
                if (ipAddress != null)
                {
                    iPFinal = ipAddress.ToString();
                }
            }
            return iPFinal;
        }
        /// <summary>
        /// Connect to the endpoint
        /// </summary>
		public override bool Connect(string hostName, int port )
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Connect", "Function called.");
			LastError = "";
			if (Client == null)
			{
				CreateNewClient();
			}
			if (Client != null)
			{
				try
				{
                    // The read thread leaves the stream to the handshake and login below
                    connecting = true;
                    // Validate the hosname address family, we can only support IPV4
                    
                    if (!IPAddress.TryParse(hostName, out var ipAddress))
					{
						string resolvedHost = ResolveHost(hostName);
						IPAddress[] addresses = Dns.GetHostAddresses(hostName);
						if (addresses != null)
						{
							foreach (IPAddress address in addresses)
							{
								if (address.AddressFamily == AddressFamily.InterNetwork)
								{
									ipAddress = address;
									break;
								}
							}
						}
					}
					if (ipAddress != null)
					{
						// Connect to the remote endpoint.

						IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);
						Client.Connect(remoteEP);
					}

					if (Client.Connected)
					{
						if (String.IsNullOrEmpty (Username))
						{
							if (sslStream != null)
							{
								sslStream.Dispose();
								sslStream = null;
							}
						}
						else
						{
							sslStream = new SslStream(Client.GetStream());

							sslStream.AuthenticateAsClient(hostName);

							byte[] ssl_buf = new byte[2048];
							sslStream.Read(ssl_buf, 0, ssl_buf.Length);
							sslStream.Write(Encoding.ASCII.GetBytes(string.Format("USER {0}\r\n", Username)));
							sslStream.Read(ssl_buf, 0, ssl_buf.Length);
							sslStream.Write(Encoding.ASCII.GetBytes(string.Format("PASS {0}\r\n", Password)));
							sslStream.Read(ssl_buf, 0, ssl_buf.Length);
						}
						connecting = false;
						Host = hostName;
						Port = port;
						return true;
					}
				}
				catch (Exception ex)
				{
					connecting = false;
					LastError = "Connect failed - " + ex.Message;
					return false;
				}
			}
            return false;
        }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Send data to a client
        /// </summary>
        public override bool Send(byte[] data)
        {
            try
            {
				LastError = "";
                if (IsConnected)
                {
                    GetStream().Write(data, 0, data.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
				LastError = "Send failed - " + ex.Message;
            }
            return false;
        }

        public bool Send (string data, Encoding encoding)
        {
            return Send (encoding.GetBytes(data));
        }

		#region serialization
		public bool SerializeToStream(object data)
		{
			try
			{
				LastError = "";
				if (IsConnected)
				{
					var binFrmt = new BinaryFormatter();
					if (binFrmt != null)
					{
						binFrmt.Serialize(this.GetStream(), data);
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LastError = "Send failed - " + ex.Message;
			}
			return false;
		}
		#endregion

        /// <summary>
        /// Remote IP endpoint
        /// </summary>
        public string RemoteEndPoint
        {
            get 
            {
                if (Client != null && Client.Client != null)
                {
                    IPEndPoint ipEndPoint = (IPEndPoint)Client.Client.RemoteEndPoint;
                    if (ipEndPoint != null)
                    {
                        return ipEndPoint.Address.ToString();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Background thread to read streaming data
        /// </summary>
        private void ReadDataStream()
        {
			ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.ReadDataStream", "Function called.");
			try
            {
                do
                {
                    var localClient = Client; // store in case of thread overlap
					if (localClient != null && localClient.Connected && localClient.Client.Poll(1, SelectMode.SelectRead) && localClient.Client.Available == 0 && !connecting)
					{
						// If the remote host has closed the connection, we need to stop our thread and also free up our
						// network connection
						break;
					}

					// data available? Not while Connect owns the stream for the handshake and login;
					// connecting is set before any byte can arrive, so it is read last
					if (localClient != null && localClient.Connected && localClient.Client.Available > 0 && !connecting)
                    {
                        var stream = GetStream();
                        if (DataAvailable != null)
                        {
							if (ReceiveBinaryDataObjects)
							{
								// Read data stream
								var formatter = new BinaryFormatter { Binder = new BinaryDataObjectBinder() };
								if (formatter != null)
								{
									var message = formatter.Deserialize(stream);
									if (message != null)
									{
										DataAvailable(this, new DataAvailableEventArgs { Object = message });
									}
								}
							}
							else
							{
								var totalBytes = stream.Read(buffer, 0, buffer.Length);

								// If we got a message, propagate it
								if (totalBytes > 0)
								{
									byte[] retBuffer = new byte[totalBytes];
									Array.Copy(buffer, retBuffer, totalBytes);
									DataAvailable(this, new DataAvailableEventArgs { Data = retBuffer });
								}
							}
                        }
					}
				} while (!abortEvent.WaitOne(sleepInterval));
            }
            catch (Exception ex)
            {
                ErrorLog.Log("BLTcpClient.ReadDataStream", ex);
            }
            finally
            {
				if (!abortEvent.WaitOne(0))
				{
					// Looks like something went wrong and we lost the connection
					if (Disconnected != null)
					{
						Disconnected(this, new DisconnectedEventArgs { Client = this });
					}
				}
				if (Client != null)
				{
					try
					{
						var stream = Client.GetStream();
						if (stream != null)
						{
							stream.Close();
						}
					}
					catch (Exception)
					{
					}
					Client.Close();
					Client = null;
					OnReadCompletion();
				}
			}
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.ReadDataStream", "Function complete.");
        }

        public TcpClient Client { get; private set; }

        public Stream GetStream()
        {
            if (sslStream != null)
            {
                return sslStream;
            }
            else
            {
				if (Client != null)
				{
					return Client.GetStream();
				}
				else
				{
					return null;
				}
			}
        }
    }

    /// <summary>
    /// Lets the formatter read only the program's own types (those outside the global assembly
    /// cache) and plain values, so bytes from the network cannot make it build framework types.
    /// Throws for any other type: a null result would make the formatter load the type itself.
    /// </summary>
    class BinaryDataObjectBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            Type element = type;
            while (element.IsArray) element = element.GetElementType();
            if (!element.Assembly.GlobalAssemblyCache || element.IsPrimitive || element.IsEnum || element == typeof(string)
                || element == typeof(decimal) || element == typeof(DateTime) || element == typeof(TimeSpan) || element == typeof(Guid))
                return type;
            throw new SerializationException("Type " + typeName + " may not be read from the network.");
        }
    }

    class UDPClientImpl : UdpClient
    {
        public UDPClientImpl()
            : base()
        {
        }
        public UDPClientImpl(int nPort)
            : base(nPort)
        {
        }

        public UDPClientImpl(string strHostname, int nPort)
            : base(strHostname, nPort)
        {
        }

        public UDPClientImpl(IPEndPoint localEP)
            : base(localEP)
        {
        }

        public byte[] SendReceive(byte[] dgram, IPEndPoint destEP, ref IPEndPoint remoteEP)
        {
            if (dgram == null || destEP == null)
                return null;

            Send(dgram, dgram.Length, destEP);
            return Receive(ref remoteEP);
        }

        public bool ReuseAddress                // Attribute .net socket
        {
            get
            {
                return Convert.ToBoolean(Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress));
            }
            set
            {
                Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, Convert.ToInt32(value));
            }
        }

        public int ReceiveTimeout					// Attribute .net socket
        {
            get { return (int)Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout); }
            set
            {
                if (value < 0)
                    value = 0;
                Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, value);
            }
        }

        public int SendTimeout					// Attribute .net socket
        {
            get { return (int)Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout); }
            set
            {
                if (value < 0)
                    value = 0;
                Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, value);
            }
        }

        public Socket Socket                    // Attribute .net socket
        {
            get { return Client; }
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("Socket", "Socket is null.");

                Client = value; 
            }
        }

        public bool Connected                   // Attribute .net socket
        {
            get { return Socket.Connected; }
        }

        public bool IsActive                    // Attribute .net socket
        {
            get { return Active; }
        }

        public IPEndPoint RemoteIPEndPoint      // Attribute .net socket
        {
            get { return (IPEndPoint)Socket.RemoteEndPoint; }
        }

        public IPEndPoint LocalIPEndPoint       // Attribute .net socket
        {
            get { return (IPEndPoint)Socket.LocalEndPoint; }
        }
    }

}

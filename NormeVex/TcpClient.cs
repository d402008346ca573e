/*
 * Sends and receives length-prefixed messages over one TCP connection and watches that connection
 * on a background thread. Each message goes out as the 16-byte id marker, an 8-byte Int64 length
 * in BitConverter's byte order, then the payload. The Get methods read those parts back in the
 * same order, and the string and object variants only encode or serialize around the byte methods.
 * The watch thread raises Disconnected when the connection ends and, in async mode, calls
 * DataAvailable when unread bytes wait; Dispose stops it before closing the socket.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;
using System.Threading;
using System.IO;

namespace NormeVex
{
    public delegate void DataAvailableHandler(TcpClient reader);

    public class DisconnectedHandlerEventArgs : EventArgs
    {
        public Boolean OtherPartyInitiated;
    }

    public class TcpClient : IDisposable
    {
        private System.Net.Sockets.TcpClient client;
        private Boolean weInitiatedShutdown = false;
        /// <summary>
        /// Set by Dispose; the watch loop waits on it between checks, so setting it both ends the
        /// loop and cuts short the 100 ms pause.
        /// </summary>
        private ManualResetEvent abort = new ManualResetEvent(false);
        /// <summary>
        /// Set as the watch thread exits; Dispose blocks on it so the socket is not closed while
        /// the thread may still use it.
        /// </summary>
        private ManualResetEvent threadTerminated = new ManualResetEvent(false);
        private Byte[] id = new Guid("{25B1EE1A-52FA-435B-BAC3-E1C22090C8F3}").ToByteArray();

        public TcpClient(System.Net.Sockets.TcpClient client, Boolean async)
        {
            Async  = async;
            this.client = client;
            this.client.Client.NoDelay = true;

            // A thread made this way is a foreground thread, so it keeps the process alive until
            // the connection ends or Dispose is called.
            Thread t = new Thread(WaitForData);
            t.Start();
        }

        public TcpClient(String address, Int32 port, Boolean async)
        {
            Async  = async;
            client = new System.Net.Sockets.TcpClient(address, port);
            client.Client.NoDelay = true;

            Thread t = new Thread(WaitForData);
            t.Start();
        }

        public Boolean Async
        {
            get;
            private set;
        }

        public event DataAvailableHandler DataAvailable;
        public event EventHandler<DisconnectedHandlerEventArgs> Disconnected;

        public void GetStream(out Stream stream)
        {
            stream = client.GetStream();
        }

        /// <summary>
        /// Reads exactly count bytes, looping because one Read may return fewer than asked: for
        /// 5000 it asks for 4096, then for the 904 still missing. Count 0 makes one zero-length
        /// read and returns an empty array.
        /// </summary>
        protected Byte[] GetBytes(Int64 count)
        {
            if (count < 0 || count > Int32.MaxValue)
                throw new InvalidDataException();

            Int64 bytesRead = 0;
            Byte[] buffer = new Byte[4096];

            using (var results = new MemoryStream())
            {
                do
                {
                    Int32 maxBytesToRead = buffer.Length;

                    if (maxBytesToRead > count - bytesRead)
                        maxBytesToRead = (Int32)(count - bytesRead);

                    Int32 bytes = client.GetStream().Read(buffer, 0, maxBytesToRead);

                    // Zero bytes from a nonzero request means the peer closed partway through a
                    // message.
                    if (bytes == 0 && maxBytesToRead > 0)
                        throw new EndOfStreamException();

                    results.Write(buffer, 0, bytes);
                    bytesRead += bytes;
                } 
                while (count - bytesRead > 0);

                return results.ToArray();
            }
        }

        /// <summary>
        /// Reads one framed message and blocks until all of it has arrived; the marker bytes are
        /// consumed without being compared, then the length decides how many payload bytes follow.
        /// </summary>
        public Byte[] GetBytes()
        {
            GetBytes(id.Length);

            Byte[] lengthBytes = GetBytes(8);
            Byte[] bytes = GetBytes(BitConverter.ToInt64(lengthBytes, 0));

            return bytes;
        }

        public String GetASCII()
        {
            return Encoding.ASCII.GetString(GetBytes());
        }

        public String GetUnicode()
        {
            return Encoding.Unicode.GetString(GetBytes());
        }

        public String GetUTF8()
        {
            return Encoding.UTF8.GetString(GetBytes());
        }

        /// <summary>
        /// The serializer is built from T alone; nothing in the frame names the type that was sent.
        /// </summary>
        public T GetObject<T>()
        {
            var serializer = new DataContractSerializer(typeof(T));

            using (var stream = new MemoryStream(GetBytes()))
                return (T)serializer.ReadObject(stream);
        }

        /// <summary>
        /// The payload goes out in 4096-byte slices through one reused buffer; an empty payload
        /// still makes one zero-length write.
        /// </summary>
        protected void SendBytes(Byte[] header, Byte[] bytes)
        {
            client.GetStream().Write(id, 0, id.Length);
            client.GetStream().Write(header, 0, header.Length);

            Byte[] buffer = new Byte[4096];
            Int64 position = 0;

            do
            {
                Int32 maxBytesToSend = buffer.Length;

                if (maxBytesToSend > bytes.Length - position)
                    maxBytesToSend = (Int32)(bytes.Length - position);

                Array.Copy(bytes, position, buffer, 0, maxBytesToSend);
                client.GetStream().Write(buffer, 0, maxBytesToSend);
                position += maxBytesToSend;
            }
            while (position < bytes.Length);
        }

        public void SendBytes(Byte[] bytes)
        {
            // The header is the payload length as Int64, so "hi" sent as UTF-8 becomes 16 + 8 + 2
            // = 26 bytes on the wire.
            SendBytes(BitConverter.GetBytes((Int64)bytes.Length), bytes);
        }

        public void SendASCII(String data)
        {
            SendBytes(Encoding.ASCII.GetBytes(data));
        }

        public void SendUnicode(String data)
        {
            SendBytes(Encoding.Unicode.GetBytes(data));
        }

        public void SendUTF8(String data)
        {
            SendBytes(Encoding.UTF8.GetBytes(data));
        }

        public void SendObject(object o)
        {
            // The runtime type, not the declared one, picks the serializer; null falls back to
            // object.
            var serializer = new DataContractSerializer(o != null ? o.GetType() : typeof(object));

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, o);
                SendBytes(stream.ToArray());
            }
        }

        private void WaitForData()
        {
            const Int32 sleepTime = 100;
            Int32 sleepOverride;

            try
            {
                do
                {
                    // Good reference on how to check the socket state. From http://stackoverflow.com/questions/722240/instantly-detect-client-disconnection-from-server-socket
                    //send operations will continue to succeed even after the client closes the connection (until the pipe fills up and hangs in which case it will throw a SocketException). That means you need a receive operation to gracefully detect a disconnected client.
                    // A read or send that failed, e.g. on a reset, leaves Connected false: a disconnect too.
                    if (!client.Connected || (client.Client.Poll(10, SelectMode.SelectRead) && (client.Client.Available == 0)))
                        return;
                    
                    sleepOverride = sleepTime;

                    // The handler runs on this thread, so a handler that reads with the Get
                    // methods consumes the waiting message before the next check.
                    if (Async && client.Connected && client.Available > 0)
                    {
                        DataAvailableHandler handler = DataAvailable;

                        if (handler != null && !abort.WaitOne(0))
                        {
                            try
                            {
                                handler(this);
                            }
                            catch (IOException)
                            {
                                // A read cut short by a reset or close ends the watch as a disconnect
                                // instead of an unhandled exception that ends the process.
                                return;
                            }
                            // After a handler has run the wait is zero, so more waiting data is
                            // handled at once rather than after 100 ms.
                            sleepOverride = 0;
                        }
                    }
                } 
                while (!abort.WaitOne(sleepOverride));
            }
            finally
            {
                // Setting threadTerminated first lets a Disconnected handler call Dispose without
                // blocking on this very thread.
                threadTerminated.Set();
                RaiseDisconnected();
            }
        }

        private void RaiseDisconnected()
        {
            EventHandler<DisconnectedHandlerEventArgs> handler = Disconnected;

            if (handler != null)
                handler(this, new DisconnectedHandlerEventArgs{ OtherPartyInitiated = !weInitiatedShutdown});
        }

        /// <summary>
        /// The flag is set before signalling so the Disconnected event that follows reports a local
        /// shutdown; if the thread already ended, the wait returns at once.
        /// </summary>
        public void Dispose()
        {
            weInitiatedShutdown = true;
            abort.Set();
            threadTerminated.WaitOne();
            client.Close();
        }
    }
}

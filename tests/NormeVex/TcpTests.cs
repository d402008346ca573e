/*
 * Runs TcpServer and the library's TcpClient over loopback. The first test sends a mix of framed
 * payloads (raw bytes, three text encodings and a serialized object) from client to server, where
 * each DataAvailable call decodes the next message by its position. The server then replies, and
 * disposing the client must be reported on both sides along with who initiated it. The second test
 * shows that a throwing AcceptedClient handler does not stop the listener, and that a send after
 * the peer resets the connection throws IOException and raises a peer-initiated Disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NormeVex;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class TcpTests
    {
        /// <summary>
        /// Upper bound for every blocking wait, so a lost message fails the test instead of hanging
        /// it.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>A loopback port that was free a moment ago (TcpServer takes a port number, not 0).</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped before returning, so the
            // port is free again but not reserved.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void FramedMessagesTravelBothWaysAndEachSideHearsOfTheDisconnect()
        {
            var port = FreePort();
            var received = new BlockingCollection<object>();
            var disconnects = new BlockingCollection<string>();
            TcpClient serverSide = null;
            var accepted = new ManualResetEvent(false);

            using (var server = new TcpServer(port, true, 10))
            {
                server.AcceptedClient += c =>
                {
                    serverSide = c;
                    // Each accepted client gets its own counter. The decoder for each call is
                    // chosen by arrival order, so the test depends on messages arriving in send
                    // order.
                    var step = 0;
                    c.DataAvailable += r =>
                    {
                        switch (step++)
                        {
                            case 0: received.Add(r.GetBytes()); break;
                            case 1: received.Add(r.GetASCII()); break;
                            case 2: received.Add(r.GetUnicode()); break;
                            // Replying from inside the receive handler shows the server side can
                            // send while it is handling a receive.
                            case 3: received.Add(r.GetUTF8()); r.SendUTF8("reply"); break;
                            default: received.Add(r.GetObject<Dictionary<string, int>>()); break;
                        }
                    };
                    c.Disconnected += (s, e) => disconnects.Add("server " + e.OtherPartyInitiated);
                    accepted.Set();
                };

                var client = new TcpClientFactory().CreateClient("127.0.0.1", port, true);
                var replies = new BlockingCollection<string>();
                client.DataAvailable += r => replies.Add(r.GetUTF8());
                client.Disconnected += (s, e) => disconnects.Add("client " + e.OtherPartyInitiated);
                Assert.True(accepted.WaitOne(Wait));

                // Values wrap modulo 256, so the pattern repeats: i = 256 gives byte 0 and i =
                // 9999 gives byte 15.
                var big = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray(); // several 4096-byte chunks
                client.SendBytes(big);
                client.SendASCII("ascii");
                client.SendUnicode("üñï");
                client.SendUTF8("ütf");
                client.SendObject(new Dictionary<string, int> { { "n", 7 } });

                object got;
                // Each TryTake waits for one decoded message; false means nothing arrived within
                // Wait.
                Assert.True(received.TryTake(out got, Wait));
                Assert.Equal(big, (byte[])got);
                foreach (var text in new[] { "ascii", "üñï", "ütf" })
                {
                    Assert.True(received.TryTake(out got, Wait));
                    Assert.Equal(text, got);
                }
                Assert.True(received.TryTake(out got, Wait));
                Assert.Equal(7, ((Dictionary<string, int>)got)["n"]);
                string reply;
                Assert.True(replies.TryTake(out reply, Wait));
                Assert.Equal("reply", reply);

                client.Dispose();
                var heard = new List<string>();
                string one;
                while (heard.Count < 2 && disconnects.TryTake(out one, Wait)) heard.Add(one);
                // Sorting makes the check independent of which side reports first. The disposing
                // client reports OtherPartyInitiated false, and the server reports true.
                Assert.Equal(new[] { "client False", "server True" }, heard.OrderBy(x => x));
                serverSide.Dispose();
            }
            // The using block has disposed the server by this point, so a fresh connection is
            // refused.
            Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => new TcpClient("127.0.0.1", port, false)); // nobody listens now
        }

        [Fact]
        public void AFailingHandlerLeavesTheServerListeningAndASendFailedOnAResetIsHeardAsADisconnect()
        {
            var port = FreePort();
            var disconnects = new BlockingCollection<bool>();
            var held = new BlockingCollection<TcpClient>();
            var calls = 0;
            using (var server = new TcpServer(port, false, 10))
            {
                server.AcceptedClient += c =>
                {
                    if (calls++ == 0) throw new InvalidOperationException("handler"); // logged; the server goes on
                    c.Disconnected += (s, e) => disconnects.Add(e.OtherPartyInitiated);
                    held.Add(c);
                };
                // This first connection hits the throwing handler and is closed at once; the
                // second connection below must still be accepted.
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                var raw = new System.Net.Sockets.TcpClient("127.0.0.1", port);
                TcpClient reader;
                Assert.True(held.TryTake(out reader, Wait));
                // Linger enabled with a zero timeout makes Close send a TCP reset instead of a
                // normal shutdown.
                raw.LingerState = new System.Net.Sockets.LingerOption(true, 0);
                raw.Close(); // a reset
                Assert.ThrowsAny<IOException>(() => reader.SendUTF8("x")); // the failed send leaves Connected false
                bool byPeer;
                Assert.True(disconnects.TryTake(out byPeer, Wait));
                Assert.True(byPeer);
                reader.Dispose();
            }
        }
    }
}

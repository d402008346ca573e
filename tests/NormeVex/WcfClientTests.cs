/*
 * Hosts a duplex echo service over net.tcp on a free loopback port. It checks that WCFClient,
 * opened with a callback instance context, can make a request-reply call and can receive the
 * callback that a one-way call triggers. The work runs on a thread of its own, and any exception
 * from it is rethrown on the test thread.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using NormeVex;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("WCF")]
    public class WcfClientTests
    {
        [ServiceContract(CallbackContract = typeof(IEchoCallback))]
        public interface IEchoService
        {
            [OperationContract]
            string Echo(string text);

            [OperationContract(IsOneWay = true)]
            void Ping(string text);
        }

        public interface IEchoCallback
        {
            [OperationContract(IsOneWay = true)]
            void Pong(string text);
        }

        /// <summary>
        /// PerSession gives each client session its own service instance and its own callback
        /// channel.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
        public class EchoService : IEchoService
        {
            public string Echo(string text) { return "echo " + text; }
            /// <summary>
            /// The reply goes back through the callback channel of the session that made this call.
            /// </summary>
            public void Ping(string text) { OperationContext.Current.GetCallbackChannel<IEchoCallback>().Pong("pong " + text); }
        }

        public class Callback : IEchoCallback
        {
            /// <summary>
            /// A blocking collection lets the test wait, with a timeout, for a callback that
            /// arrives on another thread.
            /// </summary>
            public BlockingCollection<string> Heard = new BlockingCollection<string>();
            public void Pong(string text) { Heard.Add(text); }
        }

        [Fact]
        public void DuplexClientCallsTheServiceAndHearsItsCallback()
        {
            // Mono's WCF leaves a TransactionScope on the thread that opens a host or client, which
            // would take over that thread's later MySQL connections, so it gets a thread of its own.
            Exception error = null;
            var thread = new System.Threading.Thread(() => { try { CallAndHear(); } catch (Exception ex) { error = ex; } });
            thread.Start();
            thread.Join();
            // Makes a failure on the worker thread fail the test.
            if (error != null) throw error;
        }

        static void CallAndHear()
        {
            var binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(30), ReceiveTimeout = TimeSpan.FromMinutes(5) };
            // A free port keeps this host from clashing with other listeners.
            var address = string.Format("net.tcp://127.0.0.1:{0}/echo", TcpTests.FreePort());
            var host = new ServiceHost(typeof(EchoService));
            host.AddServiceEndpoint(typeof(IEchoService), binding, address);
            host.Open();
            try
            {
                var callback = new Callback();
                var client = new WCFClient<IEchoService>(new InstanceContext(callback), binding, new EndpointAddress(address));
                client.Open();
                Assert.Equal("echo hi", client.Proxy.Echo("hi"));
                client.Proxy.Ping("x");
                string heard;
                // Ping is one-way and returns before the callback arrives, so the test waits up to
                // 30 s for it.
                Assert.True(callback.Heard.TryTake(out heard, TimeSpan.FromSeconds(30)));
                Assert.Equal("pong x", heard);
                client.Abort(); // Mono's net.tcp Close waits out its whole timeout
            }
            finally
            {
                // The host is closed even when an assertion fails.
                host.Close();
            }
        }
    }
}

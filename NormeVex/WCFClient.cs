using System.ServiceModel;
using System.ServiceModel.Channels;

namespace NormeVex
{
    public class WCFClient<T> : DuplexClientBase<T> where T : class
    {
        public WCFClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
            /* noop */
        }

        /// <summary>
        /// The result is this client's channel, usable only while the client is open. C# never
        /// applies a user-defined conversion to an interface, so for a contract interface use Proxy.
        /// </summary>
        public static implicit operator T(WCFClient<T> client)
        {
            return client.Channel;
        }

        public T Proxy { get { return this.Channel; } }
    }
}

// Stands in for WCF's net.pipe binding (System.ServiceModel.NetNamedPipe, not served here): the
// binding names the net.pipe scheme; opening a channel over it fails as no named-pipe transport exists.
using System.ServiceModel.Channels;

namespace System.ServiceModel
{
    public class NetNamedPipeBinding : Binding
    {
        public override string Scheme => "net.pipe";

        public override BindingElementCollection CreateBindingElements()
        {
            return new BindingElementCollection { new BinaryMessageEncodingBindingElement(), new NamedPipeTransportBindingElement() };
        }

        private class NamedPipeTransportBindingElement : TransportBindingElement
        {
            public override string Scheme => "net.pipe";

            public override BindingElement Clone() => new NamedPipeTransportBindingElement();

            public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
            {
                throw new PlatformNotSupportedException("No net.pipe transport on this machine.");
            }
        }
    }
}

/*
 * Pairs a binding with an address that is either given outright or built on localhost from the
 * binding's scheme and a path.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.Obviria.ServiceModel
{
    public sealed class Endpoint
    {
        public Binding Binding { get; }

        public Uri AddressUri { get; }

        public Endpoint(Binding binding, string endpointPath)
        {
            Binding    = binding;
            // The host is fixed to localhost, and the binding must not be null because its Scheme
            // is read here.
            AddressUri = new UriBuilder(binding.Scheme, "localhost"){ Path = endpointPath }.Uri; 
        }

        public Endpoint(Binding binding, Uri addressUri)
        {
            Binding    = binding;
            AddressUri = addressUri;
        }
    }
}

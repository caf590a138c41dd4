/*
 * Builds an Endpoint from a binding mode and either a path or a full address. The mode selects a
 * new NetTcpBinding with security mode None or a ValidatedNamedPipeBinding. An optional callback
 * then adjusts that binding, and only after that is the Endpoint created around it.
 */
using Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

using System.ServiceModel;
using System.ServiceModel.Channels;


using System;
using System.Security.Principal;

namespace Torritix.Obviria.ServiceModel
{
    public static class EndpointFactory
    {
        public static Endpoint Create(BindingMode bindingMode, string endpointPath, Action<Binding> fnConfigure = null)
        {
            Binding objBinding = CreateBinding(bindingMode, fnConfigure);

            // Because the callback runs first, the localhost address built here uses the scheme of
            // the binding as configured.
            return new Endpoint(objBinding, endpointPath);
        }

        public static Endpoint Create(BindingMode bindingMode, Uri objEndpointAddress, Action<Binding> fnConfigure = null)
        {
            Binding objBinding = CreateBinding(bindingMode, fnConfigure);

            return new Endpoint(objBinding, objEndpointAddress);
        }

        private static Binding CreateBinding(BindingMode bindingMode, Action<Binding> fnConfigure)
        {
            Binding objBinding;

            switch (bindingMode)
            {
                case BindingMode.NetTcpBinding:
                    objBinding = CreateNetTcp(); break;

                case BindingMode.ValidatedNamedPipeBinding:
                    objBinding = CreateValidatedNamedPipe(); break;

                // Any mode other than the two handled values throws before the callback is
                // invoked.
                default:
                    throw new ArgumentOutOfRangeException(nameof(bindingMode));
            }

            if (null != fnConfigure)
                fnConfigure(objBinding);

            return objBinding;
        }

        private static NetTcpBinding CreateNetTcp()
        {
            return new NetTcpBinding(SecurityMode.None);
        }

        private static Binding CreateValidatedNamedPipe()
        {
            return new ValidatedNamedPipeBinding();
        }
    }
}

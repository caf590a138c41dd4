/*
 * Carries a trace flag and a DevelopmentMode into client endpoints: when the client runtime is
 * built, both values are copied onto the endpoint's binding if it is a ValidatedNamedPipeBinding,
 * while validation, binding parameters and dispatch are left untouched.
 */
using Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Torritix.Obviria.ServiceModel.Description
{
    public sealed class DevelopmentBehavior : IEndpointBehavior
    {
        private readonly bool _IsTraceEnabled;
        private readonly DevelopmentMode _DevelopmentMode;

        public DevelopmentBehavior(bool isTraceEnabled, DevelopmentMode developmentMode)
        {
            _IsTraceEnabled    = isTraceEnabled;
            _DevelopmentMode   = developmentMode;
        }

        /// <summary>
        /// These service-side hooks do nothing, so the two values reach only client bindings.
        /// </summary>
        public void Validate(ServiceEndpoint endpoint) { }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // An endpoint with any other binding type fails the as-cast and is left unchanged.
            var objBinding = endpoint.Binding as ValidatedNamedPipeBinding;

            if (null != objBinding)
            {
                objBinding.IsTraceEnabled = _IsTraceEnabled;
                objBinding.DevelopmentMode = _DevelopmentMode;
            }           
        }
    }
}

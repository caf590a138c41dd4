/*
 * Installs one shared GlobalDataContractResolver on every operation of an endpoint's contract, on
 * both the service and the client side. Each operation's DataContractSerializerOperationBehavior
 * is reused when present, or created and added otherwise, and its DataContractResolver is then set
 * to the shared resolver.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.ServiceModel.Description
{
    public sealed class GlobalDataContractResolverBehavior : IEndpointBehavior
    {
        /// <summary>
        /// One resolver instance serves every operation of every endpoint this behavior is applied
        /// to.
        /// </summary>
        private readonly GlobalDataContractResolver _Resolver;

        public GlobalDataContractResolverBehavior()
        {
            _Resolver = new GlobalDataContractResolver();
        }

        public void Validate(ServiceEndpoint endpoint){}

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters){}

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            AddResolver(endpoint.Contract);
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            AddResolver(endpoint.Contract);
        }

        private Int32 AddResolver(ContractDescription contractDescription)
        {
            // Count with a predicate runs TryAddResolver on each operation; the result is the
            // number of operations that were not null.
            return contractDescription.Operations.Count(TryAddResolver);
        }

        private Boolean TryAddResolver(OperationDescription operationDescription)
        {
            if (null != operationDescription)
            {
                var objOperationBehavior = operationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();
                
                // The behavior is created when missing so that the resolver also takes effect on
                // operations that have no serializer behavior yet.
                if( null == objOperationBehavior )
                {
                    operationDescription.Behaviors.Add(objOperationBehavior = new DataContractSerializerOperationBehavior(operationDescription));
                }

                objOperationBehavior.DataContractResolver = _Resolver;

                return true;
            }

            return false;
        }
    }
}

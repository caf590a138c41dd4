/*
 * Declares a fault for each given detail type on every operation of an endpoint's contract, on
 * both the service and the client side. For each operation and type, a fault name is built from
 * the flattened type name plus "Fault". An action is built from the contract namespace, the
 * contract name, the operation name and that fault name. A FaultDescription with that name, the
 * contract namespace and the type as detail type is then added to the operation's Faults.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.ServiceModel.Description
{
    public sealed class KnownFaultContractBehavior : IEndpointBehavior
    {
        private readonly Type[] _TypeArray;

        /// <summary>
        /// The array is kept as passed; an empty call adds no faults but still visits each
        /// operation.
        /// </summary>
        public KnownFaultContractBehavior(params Type[] typeArray)
        {
            _TypeArray = typeArray;
        }

        public void Validate(ServiceEndpoint endpoint) { }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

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
            return contractDescription.Operations.Count(TryAddResolver);
        }

        private Boolean TryAddResolver(OperationDescription operationDescription)
        {
            if (null != operationDescription)
            {
                ContractDescription objContractDescription = operationDescription.DeclaringContract;

                var objContractName = new System.Xml.XmlQualifiedName(objContractDescription.Name, objContractDescription.Namespace);

                foreach (Type type in _TypeArray)
                {
                    // Example: for operation Get on contract IOrders in an empty namespace and
                    // detail type ErrorInfo, the fault name is ErrorInfoFault and the action is
                    // urn:IOrders/GetErrorInfoFault.
                    String strFaultName = TypeName(type) + "Fault";

                    var objFaultDescription =
                        new FaultDescription(GetMessageAction(objContractName, operationDescription.Name + strFaultName, false))
                        {
                            Name = strFaultName,
                            Namespace = objContractDescription.Namespace,
                            DetailType = type
                        };

                    operationDescription.Faults.Add(objFaultDescription);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Flattens a type into a name with no backticks or brackets, recursing into generic
        /// arguments and array elements: List&lt;Int32&gt; gives ListOf_Int32,
        /// Dictionary&lt;String, Int32&gt; gives DictionaryOf_String_Int32 and Int32[] gives
        /// ArrayOfInt32.
        /// </summary>
        private static String TypeName(Type type)
        {
            if (type.IsGenericType || type.ContainsGenericParameters)
            {
                Type[] argumentTypeArray = type.GetGenericArguments();

                int arityIndex = type.Name.IndexOf('`');

                String strTypeName = ((arityIndex > 0) ? type.Name.Substring(0, arityIndex) : type.Name) + "Of";

                foreach (Type argType in argumentTypeArray)
                {
                    strTypeName = strTypeName + "_" + TypeName(argType);
                }

                return strTypeName;
            }

            if (type.IsArray) return "ArrayOf" + TypeName(type.GetElementType());
            
            return type.Name;
        }

        private static String GetMessageAction(System.Xml.XmlQualifiedName contractName, String opName, Boolean isResponse)
        {
            var action = new System.Text.StringBuilder(64);

            // An empty namespace gives the prefix urn:; otherwise the namespace is used, with one
            // trailing slash added when it lacks one.
            if (String.IsNullOrEmpty(contractName.Namespace))
            {
                action.Append("urn:");
            }
            else
            {
                action.Append(contractName.Namespace);

                if (!contractName.Namespace.EndsWith("/", StringComparison.Ordinal))
                {
                    action.Append('/');
                }
            }
            
            action.Append(contractName.Name);

            action.Append('/');

            String strAction = (isResponse ? opName + "Response" : opName);

            return CombineUriStrings(action.ToString(), strAction);
        }

        /// <summary>
        /// An absolute path replaces the base outright and an empty path returns empty. Otherwise
        /// exactly one slash separates the two parts, so when the base ends in / and the path
        /// starts with /, one of the slashes is dropped.
        /// </summary>
        private static String CombineUriStrings(String baseUri, String path)
        {
            if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
                return path;

            if (path == String.Empty)
                return path;

            if (!baseUri.EndsWith("/", StringComparison.Ordinal))
            {
                return baseUri 
                    + (path.StartsWith("/", StringComparison.Ordinal) ? path : "/" + path);
            }
            else
            {
                return baseUri 
                    + (path.StartsWith("/", StringComparison.Ordinal)
                        ? path.Substring(1)
                        : path);
            }
        }
    }
}

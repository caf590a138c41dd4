/*
 * A contract behavior for service interfaces that, on the client only, sets the endpoint binding's
 * transfer mode together with matching buffer limits. ApplyClientBehavior wraps the endpoint's
 * binding in a BindingProxy chosen by its runtime type and calls Update, which sets the limits
 * first and the mode last. Bindings other than NetTcpBinding and ValidatedNamedPipeBinding get no
 * proxy and stay unchanged. The other IContractBehavior members are empty, so nothing happens on
 * the service side.
 */
using Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Torritix.Obviria.ServiceModel.Description;

/// <summary>
///     Controls datagram size at the client, which defaults to a maximum of
///     <see cref="TransferMode.Buffered" />.
///     <para>
///         Attribute has no effect on a service, based on its documented behavior: <br />
///         "This behavior will not apply if you use it on the server side."
///         <cite>
///             <see href="https://docs.microsoft.com/en-us/dotnet/api/system.servicemodel.transfermode?view=netframework-4.7.2" />
///         </cite>
///     </para>
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
public sealed class TransferBehaviorAttribute : Attribute, IContractBehavior
{
    /// <summary>
    ///     Used by the client to explicitly indicate per-message handling of inbound data.
    ///     Also used by the service for setting message payload to an appropriate
    ///     <see cref="System.Xml.XmlDictionaryReader" /> or <see cref="System.IO.Stream" />.
    /// </summary>
    public TransferMode TransferMode { get; set; }

    public TransferBehaviorAttribute(TransferMode transferMode)
    {
        TransferMode = transferMode;
    }


    /// <summary>
    /// Empty: no check of the contract or the endpoint is made.
    /// </summary>
    public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
    {
    }

    public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
        DispatchRuntime dispatchRuntime)
    {
    }

    public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint,
        ClientRuntime clientRuntime)
    {
        // Create returns null for unsupported binding types, and the null-conditional call then
        // skips Update.
        BindingProxy.Create(endpoint.Binding)?.Update(TransferMode);
    }

    public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint,
        BindingParameterCollection bindingParameters)
    {
    }

    private sealed class NetTcpBindingProxy : BindingProxy
    {
        private readonly NetTcpBinding _Binding;

        public override TransferMode TransferMode
        {
            get => _Binding.TransferMode;
            set => _Binding.TransferMode = value;
        }

        public override long MaxBufferPoolSize
        {
            get => _Binding.MaxBufferPoolSize;
            set => _Binding.MaxBufferPoolSize = value;
        }

        public override long MaxReceivedMessageSize
        {
            get => _Binding.MaxReceivedMessageSize;
            set => _Binding.MaxReceivedMessageSize = value;
        }

        public NetTcpBindingProxy(NetTcpBinding binding)
        {
            _Binding = binding;
        }
    }

    private sealed class ValidatedNamedPipeBindingProxy : BindingProxy
    {
        private readonly ValidatedNamedPipeBinding _Binding;

        public override TransferMode TransferMode
        {
            get => _Binding.TransferMode;
            set => _Binding.TransferMode = value;
        }

        public override long MaxBufferPoolSize
        {
            get => _Binding.MaxBufferPoolSize;
            set => _Binding.MaxBufferPoolSize = value;
        }

        public override long MaxReceivedMessageSize
        {
            get => _Binding.MaxReceivedMessageSize;
            set => _Binding.MaxReceivedMessageSize = value;
        }

        public ValidatedNamedPipeBindingProxy(ValidatedNamedPipeBinding binding)
        {
            _Binding = binding;
        }
    }

    private sealed class ValidatedNamedPipeTransportBindingElementProxy : BindingProxy
    {
        private readonly ValidatedNamedPipeTransportBindingElement _BindingElement;

        public override TransferMode TransferMode
        {
            get => _BindingElement.TransferMode;
            set => _BindingElement.TransferMode = value;
        }

        public override long MaxBufferPoolSize
        {
            get => _BindingElement.MaxBufferPoolSize;
            set => _BindingElement.MaxBufferPoolSize = value;
        }

        public override long MaxReceivedMessageSize
        {
            get => _BindingElement.MaxReceivedMessageSize;
            set => _BindingElement.MaxReceivedMessageSize = value;
        }

        public ValidatedNamedPipeTransportBindingElementProxy(
            ValidatedNamedPipeTransportBindingElement bindingElement)
        {
            _BindingElement = bindingElement;
        }
    }

    /// <summary>
    /// A common face over the supported bindings, so Update sets the same three properties whatever
    /// the concrete binding is; each subclass only forwards them.
    /// </summary>
    private abstract class BindingProxy
    {
        public abstract TransferMode TransferMode { get; set; }

        public abstract long MaxBufferPoolSize { get; set; }

        public abstract long MaxReceivedMessageSize { get; set; }

        public void Update(TransferMode transferMode)
        {
            switch (transferMode)
            {
                // ReSharper disable once RedundantCase
                case TransferMode.Buffered:
                    // Buffered: the pool is 2 * 1024 * 1024 = 2,097,152 bytes, and the
                    // received-message limit is then 2,097,152 / 16 = 131,072 bytes (128 KiB).
                    MaxBufferPoolSize = 2 * 1024 * 1024;
                    // Reads the pool size back through the getter, so the result depends on the
                    // binding returning the value just set.
                    MaxReceivedMessageSize = MaxBufferPoolSize / 16;
                    break;
                case TransferMode.Streamed:
                case TransferMode.StreamedRequest:
                case TransferMode.StreamedResponse:
                    // Streamed modes: no buffer pool, and a received-message limit of
                    // int.MaxValue, which is 2,147,483,647 bytes.
                    MaxBufferPoolSize = 0;
                    MaxReceivedMessageSize = int.MaxValue;
                    break;
                default:
                    // Reached only for values outside the four defined TransferMode members, such
                    // as a cast integer.
                    throw new ArgumentOutOfRangeException();
            }

            // The mode is set after the limits, so if the default case throws, nothing has been
            // changed.
            TransferMode = transferMode;
        }

        public static BindingProxy? Create(Binding binding)
        {
            switch (binding)
            {
                // Matched by runtime type in order; a binding that matches neither case yields
                // null.
                case NetTcpBinding nettcp:
                    return new NetTcpBindingProxy(nettcp);
                case ValidatedNamedPipeBinding bd:
                    return new ValidatedNamedPipeBindingProxy(bd);
                default:
                    return null;
            }
        }
    }
}

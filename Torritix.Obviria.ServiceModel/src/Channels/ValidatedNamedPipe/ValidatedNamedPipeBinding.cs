/*
 * A binding that stacks binary message encoding over the validated named-pipe transport element.
 * The scheme and all five settings properties read and write that transport element, so the
 * binding holds no settings of its own. CreateBindingElements returns the same two held instances,
 * encoding first and transport last, as WCF requires of a binding element stack.
 */
using Torritix.Obviria.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

public sealed class ValidatedNamedPipeBinding : Binding
{
    private readonly MessageEncodingBindingElement _EncodingBindingElement;

    /// <summary>
    /// Each CreateBindingElements call receives this same instance, so later property changes reach
    /// collections created earlier.
    /// </summary>
    private readonly ValidatedNamedPipeTransportBindingElement _TransportBindingElement;

    public override string Scheme => _TransportBindingElement.Scheme;

    public TransferMode TransferMode
    {
        get => _TransportBindingElement.TransferMode;
        set => _TransportBindingElement.TransferMode = value;
    }

    public long MaxBufferPoolSize
    {
        get => _TransportBindingElement.MaxBufferPoolSize;
        set => _TransportBindingElement.MaxBufferPoolSize = value;
    }

    public long MaxReceivedMessageSize
    {
        get => _TransportBindingElement.MaxReceivedMessageSize;
        set => _TransportBindingElement.MaxReceivedMessageSize = value;
    }

    public bool IsTraceEnabled
    {
        get => _TransportBindingElement.IsTraceEnabled;
        set => _TransportBindingElement.IsTraceEnabled = value;
    }

    public DevelopmentMode DevelopmentMode
    {
        get => _TransportBindingElement.DevelopmentMode;
        set => _TransportBindingElement.DevelopmentMode = value;
    }

    public ValidatedNamedPipeBinding()
    {
        _EncodingBindingElement = new BinaryMessageEncodingBindingElement();
        _TransportBindingElement = new(false, new DevelopmentMode(true));
    }

    public override BindingElementCollection CreateBindingElements() =>
        new(new BindingElement[] { _EncodingBindingElement, _TransportBindingElement });
}

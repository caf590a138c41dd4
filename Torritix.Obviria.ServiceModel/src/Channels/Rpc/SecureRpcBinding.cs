/*
 * Builds a two-element binding stack: text message encoding on top of a SecureRpcBindingElement
 * created for the given capability name. Scheme and MaxReceivedMessageSize read from and write to
 * the transport element. Because of that, changing the size after construction changes the element
 * that CreateBindingElements returns.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

public sealed class SecureRpcBinding : Binding
{
    private readonly MessageEncodingBindingElement _messageElement;
    private readonly SecureRpcBindingElement _transportElement;

    public SecureRpcBinding(string capabilityName)
    {
        _messageElement = new TextMessageEncodingBindingElement();
        _transportElement = new SecureRpcBindingElement(capabilityName);
    }

    /// <summary>
    /// The encoder comes first and the transport last, and the same two instances are reused on
    /// every call.
    /// </summary>
    public override BindingElementCollection CreateBindingElements()
        => new BindingElementCollection(new BindingElement[]{_messageElement, _transportElement});

    public override string Scheme => _transportElement.Scheme;
    /// <summary>
    /// TransferMode is stored but not passed to either binding element; MaxReceivedMessageSize is passed to the transport element.
    /// </summary>
    public TransferMode TransferMode { get; set; }
    public long MaxReceivedMessageSize
    {
        get => _transportElement.MaxReceivedMessageSize;
        set => _transportElement.MaxReceivedMessageSize = value;
    }
}

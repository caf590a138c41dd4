using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

/// <summary>
/// SecureRpcRequestChannelFactory
/// </summary>
/// <seealso cref="ChannelFactoryBase{TChannel}" />
public sealed class SecureRpcRequestChannelFactory : ChannelFactoryBase<IRequestChannel>
{
    /// <summary>
    /// The maximum received message size
    /// </summary>
    public readonly long MaxReceivedMessageSize;

    private readonly BufferManager _bufferManager;
    private readonly MessageEncoderFactory? _encoderFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureRpcRequestChannelFactory"/> class.
    /// </summary>
    /// <param name="transportElement">The transport element.</param>
    /// <param name="context">The context.</param>
    public SecureRpcRequestChannelFactory(SecureRpcBindingElement transportElement, BindingContext context) : base(context.Binding)
    {
        MessageEncodingBindingElement? messageEncoder = null;

        // If several encoding elements are present, the last one wins because the loop never stops
        // early.
        var enumerator = context.BindingParameters.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current is MessageEncodingBindingElement)
            {
                messageEncoder = (MessageEncodingBindingElement)enumerator.Current;
            }
        }

        MaxReceivedMessageSize = transportElement.MaxReceivedMessageSize;
        // Pooled buffers run from 256 bytes total up to the reply limit per buffer; the cast
        // assumes MaxReceivedMessageSize fits in an int.
        _bufferManager = BufferManager.CreateBufferManager(256, (int)MaxReceivedMessageSize);

        // With no encoding element in the binding parameters the encoder factory stays null, and
        // channels created later fail on their first request.
        if (messageEncoder != null)
        {
            _encoderFactory = messageEncoder.CreateMessageEncoderFactory();
        }
    }

    /// <summary>
    /// Creates the new channel for a channel factory using the specified endpoint address and URI.
    /// </summary>
    /// <param name="address">The address of the endpoint.</param>
    /// <param name="via">The URI to which messages are sent.</param>
    /// <returns>A channel factory bound to the specified one-way service type, endpoint address, and URI via which messages can be sent.</returns>
    protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via)
    {
        // Every channel shares this factory's buffer pool and encoder factory, and reads the reply
        // size limit back from the factory.
        return new SecureRpcRequestChannel(_bufferManager, _encoderFactory!, address, this, via);
    }

    /// <summary>
    /// Called when the object is opened.
    /// </summary>
    /// <param name="timeout">The timeout that specifies how long the open operation has to complete before timing out.</param>
    /// <param name="callback">The callback that is invoked when the open operation is completed.</param>
    /// <param name="state">Contextual information about the open operation.</param>
    /// <returns>An IAsyncResult that references the asynchronous open operation.</returns>
    protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback? callback, object? state)
    {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
        return TaskEx.Begin(delegate { OnOpen(timeout); }, callback, state);
#pragma warning restore CA2002 // Do not lock on objects with weak identity
    }

    /// <summary>
    /// Called when the object has been opened.
    /// </summary>
    /// <param name="result">The IAsyncResult that is returned by a previous call to the BeginOpen method.</param>
    protected override void OnEndOpen(IAsyncResult result)
    {
        TaskEx.End(result);
    }

    /// <summary>
    /// Called when the object is opened.
    /// </summary>
    /// <param name="timeout">The timeout that specifies how long the open operation has to complete before timing out.</param>
    protected override void OnOpen(TimeSpan timeout)
    {
    }
}

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

/// <summary>
/// SecureRpcRequestChannel
/// </summary>
public sealed class SecureRpcRequestChannel : ChannelBase, IRequestChannel
{
    private readonly MessageEncoderFactory _encoderFactory;

    private readonly BufferManager _bufferManager;

    private readonly SecureRpcRequestChannelFactory _channelFactory;

    /// <summary>
    /// Gets the via URI.
    /// </summary>
    /// <value>The via.</value>
    public Uri Via { get; }

    /// <summary>
    /// Gets or sets the remote address.
    /// </summary>
    /// <value>The remote address.</value>
    public EndpointAddress? RemoteAddress { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SecureRpcRequestChannel" /> class.
    /// </summary>
    /// <param name="bufferManager">The buffer manager.</param>
    /// <param name="encoderFactory">The encoder factory.</param>
    /// <param name="address">The address.</param>
    /// <param name="parent">The parent.</param>
    /// <param name="via">The via.</param>
    public SecureRpcRequestChannel(BufferManager bufferManager, MessageEncoderFactory encoderFactory, EndpointAddress address, SecureRpcRequestChannelFactory parent, Uri via) : base(parent)
    {
        this.Via = via;
        _channelFactory = parent;
        _encoderFactory = encoderFactory;
        _bufferManager = bufferManager;
        RemoteAddress = address;
    }

    /// <summary>
    /// Requests the specified message within the timeout specified.
    /// </summary>
    /// <param name="message">The message to request.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns>A Message that is the reply to the message sent; or a null reference (Nothing in Visual Basic) if there is no reply.</returns>
    public Message? Request(Message message, TimeSpan timeout)
    {
        // A session encoder is created per call, so each request encodes and decodes with its own
        // encoder state.
        var encoder = _encoderFactory.CreateSessionEncoder();
        // Addressing headers must be applied before encoding, or the outgoing message carries no
        // To header for the target.
        RemoteAddress!.ApplyTo(message);

        var rpc = new RpcClientWrapper();
        // The controller owns the RPC wrapper and cancels the call when the timeout elapses.
        var timeoutController = new DisposableTimeoutController(rpc, timeout);

        var result = timeoutController.Execute(delegate (System.Threading.CancellationToken token)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Encoding happens inside the timed delegate, so slow serialization also counts
            // against the timeout; Rpc.MAX_BUFFER_SIZE (0x10000) caps the encoded request at 64 KB.
            var encodedMessage = encoder.WriteMessage(message, Rpc.MAX_BUFFER_SIZE, _bufferManager);
#pragma warning restore CS0618 // Type or member is obsolete

            // The message id goes with the payload so the reply can be tied back to this request;
            // only Count bytes of the pooled array are valid.
            var encodedInput = rpc.Send(RemoteAddress.Uri.Host, RemoteAddress.Uri.OriginalString, message.Headers.MessageId, encodedMessage.Array!, encodedMessage.Count);
            // The size check runs before any copy or decode, so an oversized reply is rejected
            // without allocating a buffer for it.
            if (encodedInput.Length > _channelFactory.MaxReceivedMessageSize)
            {
                throw new QuotaExceededException($"Message size {encodedInput.Length} exceeds the maximum message size (MaxReceivedMessageSize: {_channelFactory.MaxReceivedMessageSize})");
            }

            var nArrayLength = encodedInput.Length;

            // Rounds the buffer up to the next power of two, e.g. a 3000-byte reply gets a
            // 4096-byte array; an empty reply still gets a 1-byte array.
            var nBufferRequirement = 1;
            while (nBufferRequirement < encodedInput.Length) nBufferRequirement *= 2;

            var newEncoded = new byte[nBufferRequirement];

            Array.Copy(encodedInput, 0, newEncoded, 0, nArrayLength);
            // The segment covers only the real reply length, not the padded buffer, so the encoder
            // never reads the trailing zero bytes.
            var newEncodedSegment = new ArraySegment<byte>(newEncoded, 0, nArrayLength);

#pragma warning disable CS0618 // Type or member is obsolete
            var messageResp = encoder.ReadMessage(newEncodedSegment, _bufferManager);

            // A reply whose RelatesTo differs from the request id belongs to another call and is
            // refused rather than returned.
            if (message.Headers.MessageId != messageResp.Headers.RelatesTo)
                throw new Exception("Message mismatch");

            return new FlagResult<Message>(true, messageResp);
#pragma warning restore CS0618 // Type or member is obsolete
        });

        // Rethrows any failure captured inside the timed delegate on the calling thread, including
        // quota and mismatch errors.
        result.ThrowIfException();
        return result.Value;
    }

    /// <summary>
    /// Requests the specified message.
    /// </summary>
    /// <param name="message">The message to request.</param>
    /// <returns>A Message that is the reply to the message sent; or a null reference (Nothing in Visual Basic) if there is no reply.</returns>
    public Message? Request(Message message)
    {
        // This overload uses the default receive timeout; failures propagate to the caller.
        return Request(message, DefaultReceiveTimeout);
    }

    /// <summary>
    /// Begins the request.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="state">The state.</param>
    /// <returns>IAsyncResult.</returns>
    public IAsyncResult BeginRequest(Message message, AsyncCallback? callback, object? state)
    {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
        // Runs the default-timeout overload; errors surface when EndRequest is called.
        return TaskEx.Begin(delegate { return Request(message); }, callback, state);
#pragma warning restore CA2002 // Do not lock on objects with weak identity
    }

    /// <summary>
    /// Begins the request.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="timeout">The timeout.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="state">The state.</param>
    /// <returns>IAsyncResult.</returns>
    public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback? callback, object? state)
    {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
        // Errors from the timed request surface when EndRequest is called.
        return TaskEx.Begin(delegate { return Request(message, timeout); }, callback, state);
#pragma warning restore CA2002 // Do not lock on objects with weak identity
    }

    /// <summary>
    /// Ends the request.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <returns>Message.</returns>
    public Message? EndRequest(IAsyncResult result)
    {
        return TaskEx.End<Message>(result);
    }

    /// <summary>
    /// Called when the object is aborted.
    /// </summary>
    protected override void OnAbort()
    {
    }

    /// <summary>
    /// Called when the object is closed.
    /// </summary>
    /// <param name="timeout">If the close does not complete in the timeout period, a TimeoutException is thrown.</param>
    protected override void OnClose(TimeSpan timeout)
    {
    }

    /// <summary>
    /// Called when the object is closed.
    /// </summary>
    /// <param name="result">The IAsyncResult that is returned by a previous call to the BeginClose method.</param>
    protected override void OnEndClose(IAsyncResult result)
    {
        // Completes the async close started in OnBeginClose and rethrows any error from it.
        TaskEx.End(result);
    }

    /// <summary>
    /// Called when the object is closed.
    /// </summary>
    /// <param name="timeout">If the close does not complete in the timeout period, a TimeoutException is thrown.</param>
    /// <param name="callback">The callback that is invoked when the close operation is completed.</param>
    /// <param name="state">Contextual information about the close operation.</param>
    /// <returns>The IAsyncResult that references the asynchronous close operation.</returns>
    protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback? callback, object? state)
    {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
        // Close does no work, so the async form only wraps the empty OnClose.
        return TaskEx.Begin(delegate { OnClose(timeout); }, callback, state);
#pragma warning restore CA2002 // Do not lock on objects with weak identity
    }

    /// <summary>
    /// Opens the channel.
    /// </summary>
    /// <param name="timeout">The timeout that specifies how long to allow the open to continue before timing out.</param>
    protected override void OnOpen(TimeSpan timeout)
    {
    }

    /// <summary>
    /// Opens the channel.
    /// </summary>
    /// <param name="timeout">The timeout that specifies how long to allow the open to continue before timing out.</param>
    /// <param name="callback">The callback that is invoked when the open operation is completed.</param>
    /// <param name="state">Contextual information about the open operation.</param>
    /// <returns>An IAsyncResult that references the asynchronous open operation.</returns>
    protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback? callback, object? state)
    {
#pragma warning disable CA2002 // Do not lock on objects with weak identity
        // Open does no work, so the async form only wraps the empty OnOpen.
        return TaskEx.Begin(delegate { OnOpen(timeout); }, callback, state);
#pragma warning restore CA2002 // Do not lock on objects with weak identity
    }

    /// <summary>
    /// Completes the asynchronous open operation.
    /// </summary>
    /// <param name="result">The asynchronous result ID.</param>
    protected override void OnEndOpen(IAsyncResult result)
    {
        TaskEx.End(result);
    }
}

/*
 * Provides a synchronous request-reply client channel over one named-pipe connection. Opening
 * first checks that a global mutex named after the pipe exists and only then connects the pipe.
 * Request sends the message and waits for the reply whose RelatesTo equals the request's
 * MessageId. It holds a lock from MessageSynchronizationContext for the whole exchange. Close and
 * Abort both dispose the pipe channel and the synchronization context. The Begin/End methods run
 * the synchronous versions through TaskEx.
 */
using System;
using System.IO.Pipes;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Threading;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ValidatedNamedPipeRequestChannel : ChannelBase, IRequestChannel
{
    private readonly MessageSynchronizationContext _SynchronizationContext;
    private readonly ValidatedNamedPipeChannel<NamedPipeClientStream> _Channel;
    private readonly string _PipeName;

    public EndpointAddress RemoteAddress { get; }
    public Uri Via { get; }

    private ValidatedNamedPipeChannelFactory ChannelFactory
        => (ValidatedNamedPipeChannelFactory) Manager;

    public ValidatedNamedPipeRequestChannel(
        ValidatedNamedPipeChannelFactory channelFactory,
        NamedPipeClientStream pipeStream,
        BufferManager bufferManager,
        MessageEncoder messageEncoder,
        EndpointAddress address,
        Uri via,
        string pipeName)
        : base(channelFactory)
    {
        _SynchronizationContext = new MessageSynchronizationContext();
        _Channel = new ValidatedNamedPipeChannel<NamedPipeClientStream>(
            channelFactory.BindingElement, pipeStream, bufferManager, messageEncoder);
        _PipeName = pipeName;
        RemoteAddress = address;
        Via = via;
    }

    protected override void OnAbort()
    {
        _Channel.Dispose();
        _SynchronizationContext.Dispose();
        System.Diagnostics.Trace.WriteLineIf(ChannelFactory.BindingElement.IsTraceEnabled,
            GetType().Name + " is aborted for '" + RemoteAddress.Uri.OriginalString + "'");
    }

    protected override void OnClose(TimeSpan timeout)
    {
        _Channel.Dispose();
        _SynchronizationContext.Dispose();
        System.Diagnostics.Trace.WriteLineIf(ChannelFactory.BindingElement.IsTraceEnabled,
            GetType().Name + " is closed for '" + RemoteAddress.Uri.OriginalString + "'");
    }

    protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback? callback, object? state)
        => TaskEx.Begin(_ => OnClose(timeout), callback, state);

    protected override void OnEndClose(IAsyncResult result)
        => TaskEx.End(result);

    protected override void OnOpen(TimeSpan timeout)
    {
        // The mutex serves only as a check that a listener is present: if no global mutex named
        // after the pipe exists, the open fails at once without trying to connect.
        if (!Mutex.TryOpenExisting(@"Global\" + _PipeName, out var mutex))
        {
            throw new EndpointNotFoundException(
                $"Unable to find listening named pipe port for '{RemoteAddress}' endpoint");
        }

        // The handle is released right away, since only its existence mattered.
        mutex.Dispose();

        // TimeSpan.MaxValue means wait without limit. Any other timeout is converted to
        // milliseconds, and Convert.ToInt32 throws OverflowException for values above
        // Int32.MaxValue ms, about 24.8 days.
        if (timeout != TimeSpan.MaxValue)
        {
            _Channel.PipeStream.Connect(Convert.ToInt32(timeout.TotalMilliseconds));
        }
        else
        {
            _Channel.PipeStream.Connect();
        }

        // The handle-state query runs only when tracing is enabled, and its result code is only
        // written to the trace.
        if (ChannelFactory.BindingElement.IsTraceEnabled)
        {
            NativeResult pipeInfoResult = new NativeResult(Kernel.GetNamedPipeHandleState(
                _Channel.PipeStream.SafePipeHandle.DangerousGetHandle(),
                out UInt32 state, out UInt32 instances, null, null, null, 0));
            System.Diagnostics.Trace.WriteLine(
                $"{GetType().Name} connection is opened for '{RemoteAddress.Uri.OriginalString}' (named pipe state result: {pipeInfoResult}, state: {state}, instance count: {instances})");
        }
    }

    protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback? callback, object? state)
        => TaskEx.Begin(_ => OnOpen(timeout), callback, state);

    protected override void OnEndOpen(IAsyncResult result)
        => TaskEx.End(result);

    /// <summary>
    /// DefaultSendTimeout covers the whole exchange, send and receive alike.
    /// </summary>
    public Message Request(Message message)
        => Request(message, DefaultSendTimeout);

    public Message Request(Message message, TimeSpan timeout)
    {
        ThrowIfDisposedOrNotOpen();
        // The lock is held from before the send until the reply is handed over. On success the
        // releaser goes to ReceiveMessage, which disposes it after a buffered read or gives it to
        // the input stream of a streamed one. On any exception it is disposed in the catch below.
        var releaser = _SynchronizationContext.Lock();
        try
        {
            // The send and the receive each take their timeout from this one MultiPartTimeout,
            // which is built from the caller's timeout.
            var timeouts = new MultiPartTimeout(timeout);
            // No releaser is passed to the send, so the lock taken above stays held for the
            // receive that follows.
            _Channel.SendMessage(null, TransferDirection.Request, message, RemoteAddress.Uri,
                timeouts.Next());
            // Replies whose RelatesTo differs from the request's MessageId are read and discarded
            // inside ReceiveMessage. UniqueId equality treats two nulls as equal, so a request
            // without a MessageId matches a reply that has no RelatesTo.
            FlagResult<Message> receiveResult = _Channel.ReceiveMessage(
                releaser, TransferDirection.Response, RemoteAddress.Uri, timeouts.Next(),
                validateMessage => validateMessage.Headers.RelatesTo == message.Headers.MessageId);
            // A failed result is thrown here and lands in the catch, which releases the lock
            // before rethrowing.
            receiveResult.ThrowIfException();
            return receiveResult.Value!;
        }
        catch
        {
            releaser.Dispose();
            throw;
        }
    }

    public IAsyncResult BeginRequest(Message message, AsyncCallback? callback, object? state)
        => TaskEx.Begin(_ => Request(message), callback, state);

    public IAsyncResult BeginRequest(
        Message message,
        TimeSpan timeout,
        AsyncCallback? callback,
        object? state)
        => TaskEx.Begin(_ => Request(message, timeout), callback, state);

    public Message EndRequest(IAsyncResult result)
        => TaskEx.End<Message>(result);

    /// <summary>
    /// Permits use only in the Opened state; every other state, including an unknown one, throws
    /// InvalidOperationException with a fixed text.
    /// </summary>
    private void ThrowIfDisposedOrNotOpen()
    {
        switch (State)
        {
            case CommunicationState.Created:
            case CommunicationState.Opening:
                throw new InvalidOperationException("CommunicationObjectCannotBeUsed");
            case CommunicationState.Closing:
            case CommunicationState.Closed:
                throw new InvalidOperationException("CommunicationObjectAborted1");
            case CommunicationState.Faulted:
                throw new InvalidOperationException("CommunicationObjectFaulted1");
            default:
                throw new InvalidOperationException("Unknown CommunicationObject state");
            case CommunicationState.Opened:
                break;
        }
    }
}

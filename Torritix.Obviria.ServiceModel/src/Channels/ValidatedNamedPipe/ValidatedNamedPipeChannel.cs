/*
 * Carries WCF messages over an already created pipe stream in either buffered or streamed form,
 * chosen per direction from the binding element's TransferMode. A buffered message goes on the
 * wire as a 4-byte length followed by that many encoded bytes. A streamed message is written and
 * read through OutputMessageStream and InputMessageStream wrappers. ReceiveMessage and SendMessage
 * both run inside a DisposableTimeoutController over the pipe. An ObjectDisposedException is read
 * as a timeout when the controller's token is cancelled and as a terminated channel otherwise.
 * Receive reports failures as a FlagResult, while send throws them, and Dispose closes the pipe
 * this channel owns.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ValidatedNamedPipeChannel<TPipeStream> : IDisposable
  where TPipeStream : PipeStream
{
    /// <summary>
    /// Header size limit passed to the encoder when it reads a streamed message.
    /// </summary>
    private const Int32 MAX_HEADER_SIZE = 0x00010000; // 64K

    /// <summary>
    /// Wire form for a single transfer, after GetTransferType has combined TransferMode with the
    /// direction.
    /// </summary>
    private enum TransferType
    {
        Buffered,
        Streamed
    }

    private readonly ValidatedNamedPipeTransportBindingElement _BindingElement;
    private readonly TPipeStream _PipeStream;
    private readonly BufferManager _BufferManager;
    private readonly MessageEncoder _MessageEncoder;

    public TPipeStream PipeStream => _PipeStream;

    public ValidatedNamedPipeChannel(
        ValidatedNamedPipeTransportBindingElement bindingElement,
        TPipeStream pipeStream,
        BufferManager bufferManager,
        MessageEncoder messageEncoder)
    {
        _BindingElement = bindingElement;
        _PipeStream = pipeStream;
        _BufferManager = bufferManager;
        _MessageEncoder = messageEncoder;
    }

    public void Dispose() => _PipeStream.Dispose();

    /// <summary>
    /// Reads messages until isValid accepts one, dropping the rejected ones; a null isValid accepts
    /// the first message. Failures inside the try block come back as a failed FlagResult instead of
    /// being thrown. GetTransferType runs before that block, so an unsupported TransferMode or
    /// direction is thrown rather than returned.
    /// </summary>
    public FlagResult<Message> ReceiveMessage(
        MessageSynchronizationReleaser? synchronizationReleaser,
        TransferDirection transferDirection,
        Uri localUri,
        TimeSpan timeout,
        Predicate<Message>? isValid = null)
    {
        System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled,
            GetType().Name + " entered waiting for request on '" +
            localUri.OriginalString + "'");

        // The controller receives both the pipe and the timeout. The catch below treats a disposed
        // pipe together with a cancelled token as the timeout having fired.
        var timeoutController = new DisposableTimeoutController(
            _PipeStream, timeout);
        return timeoutController.Execute(token =>
        {
            TransferType transferType = GetTransferType(transferDirection);
            try
            {
                Message message;
                switch (transferType)
                {
                    case TransferType.Buffered:

                        // The releaser is disposed when this block ends, whether a message was
                        // accepted, a quota or length failure was returned, or an exception
                        // escaped; a null releaser is simply skipped.
                        using (synchronizationReleaser)
                        {
                            // leaveOpen true keeps the pipe open when the reader is disposed,
                            // because the pipe belongs to this channel and is reused.
                            using var binaryReader = new BinaryReader(_PipeStream,
                                System.Text.Encoding.UTF8, true);
                            do
                            {
                                // The prefix is the Int32 written by BinaryWriter in SendMessage.
                                // Example: with MaxReceivedMessageSize 65536, a prefix of 1500
                                // continues to the body read, while a prefix of 70000 returns
                                // QuotaExceededException before any body bytes are read.
                                var size = binaryReader.ReadInt32();
                                if (size > _BindingElement.MaxReceivedMessageSize)
                                {
                                    return new FlagResult<Message>(new QuotaExceededException(
                                        $"Message size {size} exceeds the maximum message size (MaxReceivedMessageSize: {_BindingElement.MaxReceivedMessageSize})"));
                                }
                                // TakeBuffer may hand out an array longer than size, so only the
                                // first size bytes are given to the encoder.
                                var bytes = _BufferManager.TakeBuffer(size);
                                // A single Read may return fewer bytes than asked, so reads repeat
                                // until the full length arrives; a stream that ends early is
                                // reported as an invalid message.
                                var readSize = 0;
                                int chunkSize;
                                while (readSize < size &&
                                       (chunkSize = binaryReader.Read(bytes, readSize, size - readSize)) > 0)
                                {
                                    readSize += chunkSize;
                                }
                                // Example: size is 1000 but the pipe ends after 600 bytes. Read
                                // then returns 0, the loop stops with readSize 600, and the
                                // mismatch is returned here.
                                if (readSize != size)
                                {
                                    return new FlagResult<Message>(
                                        new InvalidMessageException(
                                            $"Expected message length {size} does not match actually read amount of data {readSize}"));
                                }
                                System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled,
                                    $"{GetType().Name} successfully finished waiting for request on '{localUri.OriginalString}' by receiving the whole message of {size} bytes");
                                // When isValid rejects the decoded message, the loop goes back and
                                // reads the next length prefix from the same pipe.
                                message = _MessageEncoder.ReadMessage(
                                    new ArraySegment<byte>(bytes, 0, size),
                                    _BufferManager);
                            } while (isValid is not null && !isValid(message));
                            return new FlagResult<Message>(true, message);
                        }

                    case TransferType.Streamed:

                        // Each loop pass builds a new input stream over the same pipe, so a
                        // rejected message is consumed before the next one is read. Its stream is
                        // read to the end block but not closed: closing would dispose the shared
                        // releaser before the accepted message is read.
                        bool rejected;
                        do
                        {
                            var inputMessageStream = new InputMessageStream(
                                synchronizationReleaser,
                                _PipeStream,
                                true,
                                4096);
                            message = _MessageEncoder.ReadMessage(
                                inputMessageStream,
                                MAX_HEADER_SIZE);
                            rejected = isValid is not null && !isValid(message);
                            if (rejected)
                            {
                                inputMessageStream.CopyTo(Stream.Null);
                            }
                        } while (rejected);
                        return new FlagResult<Message>(true, message);

                    default:
                        // Cannot be reached with the two TransferType values. If it were reached,
                        // the catch-all below would wrap it as UnexpectedCommunicationException.
                        throw new ArgumentOutOfRangeException(nameof(transferType));
                }
            }
            catch (ObjectDisposedException exception)
            {
                // A cancelled token marks the disposal as caused by the timeout. Any other
                // disposal, such as the request channel closing or aborting and so disposing this
                // channel, is reported as ChannelTerminatedException.
                if (token.IsCancellationRequested)
                {
                    var message = GetType().Name + " timed out while waiting for request on '" +
                                  localUri.OriginalString + "'";
                    System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled, message);
                    return new FlagResult<Message>(new TimeoutException(message, exception));
                }

                var exceptionMessage = GetType().Name +
                                       " object was disposed that was not triggered by timeout while waiting for request on '" +
                                       localUri.OriginalString + "'";
                System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled, exceptionMessage);
                return new FlagResult<Message>(new ChannelTerminatedException(exceptionMessage, exception));
            }
            catch (EndOfStreamException exception)
            {
                // BinaryReader.ReadInt32 throws EndOfStreamException when the pipe ends before a
                // full 4-byte prefix arrives, which happens when the remote side closes.
                return new FlagResult<Message>(new ChannelTerminatedException(
                    "Communication is broken by the remote side", exception));
            }
            catch (Exception exception)
            {
                // Every other failure, including encoder errors and invalid argument exceptions
                // from the switch, is wrapped here as UnexpectedCommunicationException.
                return new FlagResult<Message>(
                    new UnexpectedCommunicationException("Unexpected communication exception",
                        exception));
            }
        });
    }

    /// <summary>
    /// Writes one message using the framing that ReceiveMessage expects. Unlike receive, it throws
    /// on failure; it maps failures to the same exception types as receive.
    /// </summary>
    public void SendMessage(
        MessageSynchronizationReleaser? synchronizationReleaser,
        TransferDirection transferDirection,
        Message message,
        Uri? remoteUri,
        TimeSpan timeout)
    {
        var timeoutController = new DisposableTimeoutController(_PipeStream, timeout);
        timeoutController.Execute(token =>
        {
            // When a remoteUri is given, it overwrites the To header before encoding, so the
            // header on the wire matches the target address.
            if (remoteUri != null)
            {
                message.Headers.To = remoteUri;
            }
            TransferType transferType = GetTransferType(transferDirection);
            try
            {
                switch (transferType)
                {
                    case TransferType.Buffered:
                        // WriteMessage takes the size limit as Int32. Convert.ToInt32 throws
                        // OverflowException when MaxReceivedMessageSize exceeds Int32.MaxValue,
                        // and that exception is then wrapped by the catch-all below.
                        var messageBuffer = _MessageEncoder.WriteMessage(message,
                            Convert.ToInt32(_BindingElement.MaxReceivedMessageSize),
                            _BufferManager);

                        // The inner using ends first, so the pooled buffer goes back to the pool
                        // before the releaser is disposed.
                        using (synchronizationReleaser)
                        {
                            // Hands the encoder's pooled array to _BufferManager.ReturnBuffer even
                            // when the write throws; a null Array skips the return.
                            using (Disposable.Create(() =>
                                   {
                                       messageBuffer.Array?.Pipe(obj =>
                                           _BufferManager.ReturnBuffer(obj));
                                   }))
                            {
                                if (messageBuffer.Array is not null)
                                {
                                    using var binaryWriter = new BinaryWriter(_PipeStream,
                                        System.Text.Encoding.UTF8, true);
                                    // Length prefix first, then Count bytes starting at Offset.
                                    // Example: a 1500-byte encoded message goes out as 4 bytes
                                    // holding 1500, followed by the 1500 message bytes.
                                    binaryWriter.Write(messageBuffer.Count);
                                    binaryWriter.Write(messageBuffer.Array, messageBuffer.Offset,
                                        messageBuffer.Count);
                                }
                            }
                        }

                        break;

                    case TransferType.Streamed:

                        using (var outputMessageStream =
                               new OutputMessageStream(synchronizationReleaser, _PipeStream,
                                   true, 4096))
                        {
                            _MessageEncoder.WriteMessage(message, outputMessageStream);
                        }

                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(transferType));
                }
            }
            catch (ObjectDisposedException exception)
            {
                // A null remoteUri shows up as an empty address in the exception texts.
                var remoteAddress = remoteUri?.OriginalString ?? string.Empty;
                if (token.IsCancellationRequested)
                {
                    var exceptionMessage =
                        $"{GetType().Name} timed out after {timeout} while sending to '{remoteAddress}'";
                    System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled, exceptionMessage);
                    throw new TimeoutException(exceptionMessage, exception);
                }

                var terminationMessage = GetType().Name +
                              " object was disposed that was not triggered by timeout while replying on '" +
                               remoteAddress + "'";
                System.Diagnostics.Trace.WriteLineIf(_BindingElement.IsTraceEnabled, terminationMessage);
                throw new ChannelTerminatedException(terminationMessage, exception);
            }
            catch (EndOfStreamException exception)
            {
                throw new ChannelTerminatedException("Communication is broken by the remote side",
                    exception);
            }
            catch (Exception exception)
            {
                throw new UnexpectedCommunicationException("Unexpected communication exception",
                    exception);
            }
        });
    }

    /// <summary>
    /// Maps TransferMode and direction to a wire form. Example: StreamedRequest streams a Request
    /// but buffers its Response, and StreamedResponse does the opposite. Sender and receiver each
    /// choose from their own binding element, so the two must agree for the framing to match.
    /// </summary>
    private TransferType GetTransferType(TransferDirection transferDirection) =>
        _BindingElement.TransferMode switch
        {
            TransferMode.Buffered => TransferType.Buffered,
            TransferMode.Streamed => TransferType.Streamed,
            TransferMode.StreamedRequest => transferDirection switch
            {
                TransferDirection.Request => TransferType.Streamed,
                TransferDirection.Response => TransferType.Buffered,
                _ => throw new ArgumentOutOfRangeException(nameof(transferDirection)),
            },
            TransferMode.StreamedResponse => transferDirection switch
            {
                TransferDirection.Request => TransferType.Buffered,
                TransferDirection.Response => TransferType.Streamed,
                _ => throw new ArgumentOutOfRangeException(nameof(transferDirection)),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(_BindingElement.TransferMode)),
        };
}

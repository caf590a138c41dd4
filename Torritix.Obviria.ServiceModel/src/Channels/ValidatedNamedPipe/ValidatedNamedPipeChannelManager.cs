/*
 * Builds the resources shared by a factory's named-pipe channels: a buffer pool sized from the
 * binding element and an encoder factory taken from the binding parameters. It also derives pipe
 * names from URIs.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ValidatedNamedPipeChannelManager
{
    public BufferManager BufferManager { get; }
    public MessageEncoderFactory MessageEncoderFactory { get; }

    public ValidatedNamedPipeChannelManager(
        ValidatedNamedPipeTransportBindingElement bindingElement,
        BindingContext bindingContext)
    {
        // Total pool size comes from MaxBufferPoolSize, and the largest pooled buffer matches
        // MaxReceivedMessageSize, the same limit the channel enforces on reads.
        BufferManager = BufferManager.CreateBufferManager(
            bindingElement.MaxBufferPoolSize, (Int32) bindingElement.MaxReceivedMessageSize);
        MessageEncoderFactory = CreateMessageEncoderFactory(bindingContext);
    }

    /// <summary>
    /// The name is the SHA-256 hash of the URI's absolute path in UTF-8, passed through
    /// ConvertEx.HexStringEncode. Because the hash always has 32 bytes, a path of any length gives
    /// a name of fixed length; scheme, host, port and query are left out.
    /// </summary>
    public string GeneratePipeName(Uri listenUri)
    {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var encodedBytes = sha256.ComputeHash(
            System.Text.Encoding.UTF8.GetBytes(listenUri.AbsolutePath));
        return ConvertEx.HexStringEncode(encodedBytes);
    }

    private MessageEncoderFactory CreateMessageEncoderFactory(BindingContext bindingContext)
    {
        // Only a BinaryMessageEncodingBindingElement is accepted. A missing encoder gives one
        // error, and any other encoder type gives another naming that type. SingleOrDefault throws
        // if the parameters hold more than one encoding element.
        switch (bindingContext.BindingParameters.SingleOrDefault(
                    obj => obj is MessageEncodingBindingElement)
                            as MessageEncodingBindingElement)
        {
            case BinaryMessageEncodingBindingElement binaryMeb:
                return binaryMeb.CreateMessageEncoderFactory();

            case null:
                throw new InvalidOperationException(
                    "Unable to find a MessageEncodingBindingElement in the BindingParameters");

            case var mee:
                throw new InvalidOperationException(mee.GetType().FullName + " cannot be used with the " + GetType().Name);
        }
    }
}

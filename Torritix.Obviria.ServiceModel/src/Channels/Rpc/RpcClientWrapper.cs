/*
 * Sends one message through a native library call and returns the reply as a managed byte array.
 * Send copies the caller's bytes into unmanaged memory and passes them to the native function
 * along with the host name, service name and message id. It then maps the integer status onto
 * RpcReturn. Every status except Ok becomes an exception, so a returned array always means
 * success. The wrapper holds no state, which is why Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Unmanaged;

namespace Torritix.Obviria.ServiceModel.Channels.Rpc;

internal sealed class RpcClientWrapper : IDisposable
{
    #region Enums
    /// <summary>
    /// Status codes returned by the native send call. Any value not listed here reaches the default
    /// branch of Send and becomes an InvalidOperationException.
    /// </summary>
    public enum RpcReturn
    {
        Ok = 0,
        Failed = -1,
        InvalidArgument = -2,
        NotSupported = -3,
        NotConnected = -4,
        AccessDenied = -5,
        Timeout = -6,
        ApiMismatched = -32,
    }
    #endregion

    #region Cross module call
    /// <summary>
    /// Host and service names are marshalled as UTF-16, while the message id is passed as an ANSI
    /// string. The reply pointer and its length come back through the out parameters.
    /// </summary>
    [DllImport("RpcNativeClient.dll", CallingConvention = CallingConvention.Cdecl,
        CharSet = CharSet.Unicode, SetLastError = true)]
    static extern Int32 SendRpcMessage(
        String hostName,
        String serviceName,
        [MarshalAs(UnmanagedType.LPStr)] String msgId,
        IntPtr pData,
        Int32 szData,
        out IntPtr pReplyData,
        out Int32 szReply);
    #endregion;

    public void Dispose() { }

    /// <summary>
    /// Only the first szData bytes of data are sent. If szData exceeds data.Length, Marshal.Copy
    /// throws before the native call is made.
    /// </summary>
    public Byte[] Send(
        String hostName,
        String serviceName,
        UniqueId messageId,
        Byte[] data,
        Int32 szData)
    {
        var messageIdAsString = messageId.ToString();

        // The unmanaged buffer is disposed when Send returns or throws, including on every error
        // status.
        using var pData = new HGlobalBuffer(szData);
        Marshal.Copy(data, 0, pData, szData);

        var result = (RpcReturn) SendRpcMessage(hostName, serviceName, messageIdAsString, pData,
            szData, out var pReplyData, out var szReply);

        switch (result)
        {
            case RpcReturn.InvalidArgument:
                // The host name becomes the exception message, because host name is the argument
                // most likely to be rejected.
                throw new ArgumentException(hostName);
            case RpcReturn.AccessDenied:
                throw new AccessDeniedException();
            case RpcReturn.NotConnected:
                throw new InvalidOperationException(result.ToString());
            case RpcReturn.NotSupported:
                throw new NotSupportedException();
            case RpcReturn.Timeout:
                throw new TimeoutException();
            case RpcReturn.Ok:
                // On Ok the reply is copied into a new array of exactly szReply bytes; a length of
                // zero gives an empty array.
                var buffer = new Byte[szReply];
                Marshal.Copy(pReplyData, buffer, 0, szReply);
                return buffer;
            default:
                throw new InvalidOperationException(result.ToString());
        }
    }
}

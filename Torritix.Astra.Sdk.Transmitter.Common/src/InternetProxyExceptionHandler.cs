/*
 * Sorts a network failure into a more specific exception and rethrows it. The one method acts only
 * when the innermost exception is exactly an HttpRequestException, WebException, SocketException
 * or NoInternetException, and it first marks any supplied upload result as retry-later. A
 * WebException with a connect or name-resolution failure becomes NoInternetException when no
 * network is available, or ProxySettingException when proxy settings were passed. A proxy-related
 * WebException becomes ProxySettingException. For an inner HttpRequestException or
 * SocketException, the error is serialized to JSON to read its native error code. When no branch
 * throws, the method returns normally.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.RetryLogic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [ExcludeFromCodeCoverage]
    public static class InternetProxyExceptionHandler
    {
        /// <summary>
        /// Key looked up in the JSON form of the serialized socket-level error to read its numeric
        /// native error code.
        /// </summary>
        private const string NATIVE_ERROR_CODE = "NativeErrorCode";
        private const string HTTP_EXCEPTION_MESSAGE_KEY = "Message";
        public const string NO_INTENRET_EXCEPTION_MESSAGE = "Network disconnected or No such host is known.";
        public const string NO_HOST_KNOWN_ERROR = "No such host is known";
        internal const string POLICY_DOWN_EXCEPTION_MESSAGE = "Policy API is down";

        // <summary>
        // Function to check passed exception to see whether it matches with Internet disconnect and Proxy Settings exceptions.
        // </summary>
        // <param name="proxySettings"></param>
        // <param name="exception"></param>
        public static void CheckForAndThrowProxySettingsException(ProxySettings? proxySettings, Exception exception, UploadResult? uploadResult = null)
        {
            // GetType() equality matches the exact type only, so a subclass such as
            // ProxySettingException, which derives from WebException, does not pass this check.
            if (exception.GetBaseException().GetType() == typeof(HttpRequestException)
                || exception.GetBaseException().GetType() == typeof(WebException)
                || exception.GetBaseException().GetType() == typeof(SocketException)
                || exception.GetBaseException().GetType() == typeof(NoInternetException))
            {
                if (uploadResult != null)
                {
                    // Set before any rethrow, so the caller's upload result says retry-later even
                    // when this method goes on to throw.
                    uploadResult.TransmissionAction = TransmissionActionResult.FailureRetryLater;
                }
                if (exception.GetBaseException().GetType() == typeof(WebException) ||
                    (exception.InnerException != null && exception.InnerException.GetBaseException().GetType() == typeof(WebException)))
                {
                    WebException webException;
                    if (exception.GetBaseException().GetType() == typeof(WebException) ||
                        exception.GetBaseException().GetType() == typeof(SocketException))
                        webException = (WebException)exception.GetBaseException();
                    else
                        webException = (WebException)exception.GetBaseException().InnerException;

                    // Connect and DNS failures are split by whether the machine has any network:
                    // with none it is treated as offline, otherwise the configured proxy is
                    // blamed; with no proxy settings nothing is thrown.
                    if (webException.Status == WebExceptionStatus.ConnectFailure || webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        if (!NetworkInterface.GetIsNetworkAvailable())
                        {
                            throw new NoInternetException(NO_INTENRET_EXCEPTION_MESSAGE);
                        }
                        else if (proxySettings is not null)
                        {
                            throw new ProxySettingException(webException.Message, webException);
                        }
                    }
                    else if ((webException?.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        || webException.Status is WebExceptionStatus.ProxyNameResolutionFailure)
                    {
                        // Reached when the proxy answered 407 Proxy Authentication Required or the
                        // proxy host name could not be resolved.
                        throw new ProxySettingException(webException.Message, webException);
                    }
                }

                else if (exception.InnerException?.GetType() == typeof(HttpRequestException) ||
                        exception.InnerException?.GetType() == typeof(SocketException))
                {
                    Dictionary<string, object> errorInfo;
                    // Stays empty if serialization below fails, and an empty value skips the
                    // native error code check so nothing is thrown.
                    string msginfo = string.Empty;
                    try
                    {
                        // A socket error at the bottom of the inner exception is serialized
                        // directly; otherwise the HttpRequestException's own inner exception is
                        // serialized.
                        if (exception.InnerException?.GetBaseException()?.GetType() == typeof(SocketException))
                        {
                            msginfo = JsonConvert.SerializeObject((SocketException)(exception.InnerException.GetBaseException()));
                        }
                        else
                        {
                            msginfo = JsonConvert.SerializeObject(((HttpRequestException)exception.InnerException).InnerException);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    if (!string.IsNullOrEmpty(msginfo))
                    {
                        // The JSON is read back as a flat key/value map so the NativeErrorCode
                        // entry can be looked up by name.
                        errorInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(msginfo);
                        // If the map lacks a NativeErrorCode key, the method falls through and
                        // returns without throwing.
                        if (errorInfo is not null && errorInfo.ContainsKey(NATIVE_ERROR_CODE))
                        {
                            int parsedErrorCode;
                            // Example: a NativeErrorCode that parses to an int defined in
                            // HttpNativeErrorCode gives NoInternetException; a non-numeric or
                            // undefined value rethrows the original exception.
                            if (int.TryParse(errorInfo[NATIVE_ERROR_CODE].ToString(), out parsedErrorCode) && Enum.IsDefined(typeof(HttpNativeErrorCode), parsedErrorCode))
                            {
                                throw new NoInternetException(NO_INTENRET_EXCEPTION_MESSAGE);
                            }
                            else
                            {
                                throw exception;
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Builds a proxy Uri from a host string and an optional port, and returns a status code instead of
 * throwing. File and ftp schemes are rejected, and http and https get port checks. Any other
 * scheme, or a parse failure, is retried as a bare host under http.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Linq;

    public static class ProxyUri
    {
        private const String HTTP = "HTTP";
        private const String HTTPS = "HTTPS";
        private static readonly string [] AllowedSchemes = new[] { HTTP, HTTPS };

        private const String FTP = "FTP";
        private const String FILE = "FILE";
        private static readonly string [] DisallowedSchemes = new[] { FILE, FTP };

        public const Int32 MAX_PORT_NUMBER = 65535;
        public const Int32 MIN_PORT_NUMBER = 0;
        public const Int32 DEFAULT_PORT = -1;

        public delegate void ExceptionReporter(Exception exc);

        public enum ReturnCodes
        {
            SUCCESS,
            INVALID_SCHEME,
            BAD_URI,
            PORT_CONFLICT,
            PORT_NOT_IN_RANGE,
        };

        public static ReturnCodes MakeProxyUri(String hostSpecification, Int32? portNumber, ExceptionReporter reporter, out Uri proxyUri)
        {
            proxyUri = null;
            // Strings that are not well-formed, even as relative URIs, return BAD_URI before any
            // parsing.
            if (!Uri.IsWellFormedUriString(hostSpecification, UriKind.RelativeOrAbsolute))
            {
                return ReturnCodes.BAD_URI;
            }
            UriBuilder proxyUriBuilder = null;
            try
            {
                proxyUriBuilder = new UriBuilder(hostSpecification);
                // Upper-casing the scheme makes the match against the constants case-insensitive.
                if (DisallowedSchemes.Any(p => p.Equals(proxyUriBuilder.Scheme.ToUpper())))
                {
                    return ReturnCodes.INVALID_SCHEME;
                }
                if (AllowedSchemes.Any(p => p.Equals(proxyUriBuilder.Scheme.ToUpper())))
                {
                    // A null port or -1 keeps whatever port the URI already carries.
                    if (portNumber != null && portNumber != DEFAULT_PORT)
                    {
                        if (proxyUriBuilder.Uri.IsDefaultPort)
                        {
                            if (IsPortNumberInRange(portNumber))
                            {
                                proxyUriBuilder.Port = portNumber.Value;
                            }
                            else
                            {
                                // On failure codes, proxyUri still receives the URI as parsed,
                                // without the requested port.
                                proxyUri = proxyUriBuilder.Uri;
                                return ReturnCodes.PORT_NOT_IN_RANGE;
                            }
                        }
                        else if (proxyUriBuilder.Port != portNumber.Value)
                        {
                            proxyUri = proxyUriBuilder.Uri;
                            return ReturnCodes.PORT_CONFLICT;
                        }
                    }
                    proxyUri = proxyUriBuilder.Uri;
                    return ReturnCodes.SUCCESS;
                }
            }
            catch (UriFormatException)
            {
                // This is expected exception, ignore
            }
            catch (Exception exc)
            {
                // Any other exception from the first parse is reported and returns BAD_URI without
                // the http retry.
                ReportException(reporter, exc);
                return ReturnCodes.BAD_URI;
            }
            try
            {
                proxyUriBuilder = new UriBuilder(HTTP, hostSpecification);
                if (portNumber != null && portNumber != DEFAULT_PORT)
                {
                    if (IsPortNumberInRange(portNumber))
                    {
                        proxyUriBuilder.Port = portNumber.Value;
                    }
                    else
                    {
                        proxyUri = proxyUriBuilder.Uri;
                        return ReturnCodes.PORT_NOT_IN_RANGE;
                    }
                }
                proxyUri = proxyUriBuilder.Uri;
                return ReturnCodes.SUCCESS;
            }
            catch (Exception exc)
            {
                ReportException(reporter, exc);
            }
            return ReturnCodes.BAD_URI;
        }

        /// <summary>
        /// The range is inclusive, from 0 to 65535; null is out of range.
        /// </summary>
        public static Boolean IsPortNumberInRange(Int32? portNumber) => portNumber != null && portNumber >= MIN_PORT_NUMBER && portNumber <= MAX_PORT_NUMBER;

        private static void ReportException(ExceptionReporter reporter, Exception exc)
        {
            // With a null reporter the exception is dropped. A throwing reporter is swallowed so
            // it cannot replace the status result.
            if (reporter != null)
            {
                try
                {
                    reporter(exc);
                }
                catch
                {
                    // This exception MUST not be stopped 
                }
            }
        }
    }
}

/*
 * Builds a proxy Uri from a host string and an optional port, returning a ReturnCodes value with
 * the Uri in an out parameter. It first parses the string as a full URI: FILE and FTP schemes are
 * rejected, and HTTP and HTTPS are accepted with the port merged in. If that parse throws
 * UriFormatException or yields any other scheme, the string is retried as a bare host under HTTP.
 * Other exceptions go to the optional reporter, and any exception the reporter throws is
 * swallowed.
 */
using System;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public static class ProxyUri
	{
		public enum ReturnCodes
		{
			SUCCESS,
			INVALID_SCHEME,
			BAD_URI,
			PORT_CONFLICT,
			PORT_NOT_IN_RANGE,
		}

		private const string HTTP = "HTTP";
		private const string HTTPS = "HTTPS";
		private const string FTP = "FTP";
		private const string FILE = "FILE";

		public const int MAX_PORT_NUMBER = 65535;
		public const int MIN_PORT_NUMBER = 0;
		
		public const int DEFAULT_PORT = -1;

		private static readonly string[] AllowedSchemes = new string[]
		{
			HTTP,
			HTTPS
		};

		private static readonly string[] DisallowedSchemes = new string[]
		{
			FILE,
			FTP
		};

		public delegate void ExceptionReporter(Exception exc);

		public static ReturnCodes MakeProxyUri(
			String hostSpecification,
			int? portNumber,
			ExceptionReporter reporter,
			out Uri proxyUri)
		{
			// BAD_URI is the result for any path that does not return early.
			ReturnCodes retCode = ReturnCodes.BAD_URI;
			proxyUri = null;

			// Reject bad URI.
			if (!Uri.IsWellFormedUriString(hostSpecification, UriKind.RelativeOrAbsolute))
			{
				return retCode;
			}

			UriBuilder builder = null;

			try
			{
				builder = new UriBuilder(hostSpecification);

				// Reject disallowed schemes.
				if (DisallowedSchemes.Any(p => p.Equals(builder.Scheme.ToUpper())))
				{
					return ReturnCodes.INVALID_SCHEME;
				}

				// Accept allowed schemes.
				if (AllowedSchemes.Any(p => p.Equals(builder.Scheme.ToUpper())))
				{
					// Try to add the port.
					if (portNumber.HasValue && portNumber.Value != DEFAULT_PORT)
					{
						// Port has default value?
						if (builder.Uri.IsDefaultPort)
						{
							// Is the port within range?
							if (IsPortNumberInRange(portNumber))
							{
								builder.Port = portNumber.Value;
							}
							else
							{
								// Even on failure the out parameter carries the parsed URI without
								// the requested port.
								proxyUri = builder.Uri;
								return ReturnCodes.PORT_NOT_IN_RANGE;
							}

						}
						// Port conflict?
						else if (builder.Port != portNumber.Value)
						{
							proxyUri = builder.Uri;
							return ReturnCodes.PORT_CONFLICT;
						}
					}
					proxyUri = builder.Uri;
					return ReturnCodes.SUCCESS;
				}
			}
			catch (UriFormatException)
			{
				// Just swallow this exception.
			}
			catch (Exception exc)
			{
				ReportException(reporter, exc);
				// Errors other than format errors end the call here and do not try the HTTP
				// fallback.
				return ReturnCodes.BAD_URI;
			}

			try
			{
				// Create a HTTP UriBuilder
				builder = new UriBuilder(HTTP, hostSpecification);

				// Try to add the port.
				if (portNumber.HasValue && portNumber.Value != DEFAULT_PORT)
				{
					// Is the port within range?
					if (IsPortNumberInRange(portNumber))
					{
						builder.Port = portNumber.Value;
					}
					else
					{
						proxyUri = builder.Uri;
						return ReturnCodes.PORT_NOT_IN_RANGE;
					}
				}
				proxyUri = builder.Uri;
				return ReturnCodes.SUCCESS;
			}
			catch (Exception exc)
			{
				ReportException(reporter, exc);
			}
			return ReturnCodes.BAD_URI;
		}

		public static bool IsPortNumberInRange(int? portNumber)
		{
			// The range is inclusive, 0 through 65535, and null is out of range.
			return portNumber != null && portNumber >= MIN_PORT_NUMBER && portNumber <= MAX_PORT_NUMBER;
		}

		private static void ReportException(ExceptionReporter reporter, Exception exc)
		{
			// The reporter's own exceptions are swallowed, so reporting never changes the return
			// code.
			if (reporter != null)
			{
				try
				{
					reporter(exc);
				}
				catch
				{
				}
			}
		}
	}
}

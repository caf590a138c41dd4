/*
 * Exception type for an invalid application state, with the three standard constructors, each
 * passing its arguments straight to Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore
{
	[ExcludeFromCodeCoverage]
	public class InvalidAppStateException : Exception
	{
		public InvalidAppStateException()
		{
		}

		public InvalidAppStateException(String message)
			: base(message)
		{
		}

		public InvalidAppStateException(String message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

/*
 * Public exception type whose three constructors forward to Exception. It adds nothing and is
 * excluded from coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore.IO
{
	[ExcludeFromCodeCoverage]
	public class FileInfoNotSupportedException : Exception
	{
		public FileInfoNotSupportedException() :
			base()
		{
		}

		public FileInfoNotSupportedException(string message) :
			base(message)
		{
		}

		public FileInfoNotSupportedException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
	}
}

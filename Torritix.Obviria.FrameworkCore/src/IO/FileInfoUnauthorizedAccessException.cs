/*
 * Public exception type with three constructors that forward to Exception. It has no extra members
 * and is excluded from coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore.IO
{
	[ExcludeFromCodeCoverage]
	public class FileInfoUnauthorizedAccessException : Exception
	{
		public FileInfoUnauthorizedAccessException() :
			base()
		{
		}

		public FileInfoUnauthorizedAccessException(string message) :
			base(message)
		{
		}

		public FileInfoUnauthorizedAccessException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
	}
}

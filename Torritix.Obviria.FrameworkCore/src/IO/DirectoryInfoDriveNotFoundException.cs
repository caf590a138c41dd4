/*
 * Public exception type with the three usual constructors forwarding to Exception. It holds no
 * extra state and is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore.IO
{
	[ExcludeFromCodeCoverage]
	public class DirectoryInfoDriveNotFoundException : Exception
	{
		public DirectoryInfoDriveNotFoundException() :
			base()
		{
		}

		public DirectoryInfoDriveNotFoundException(string message) :
			base(message)
		{
		}

		public DirectoryInfoDriveNotFoundException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
	}
}

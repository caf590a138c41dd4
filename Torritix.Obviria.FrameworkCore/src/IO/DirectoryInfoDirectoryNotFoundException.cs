/*
 * Internal exception type with the three usual constructors, each passing straight to Exception.
 * It adds no members and is excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.FrameworkCore.IO
{
	[ExcludeFromCodeCoverage]
	internal class DirectoryInfoDirectoryNotFoundException : Exception
	{
		public DirectoryInfoDirectoryNotFoundException() :
			base()
		{
		}

		public DirectoryInfoDirectoryNotFoundException(string message) :
			base(message)
		{
		}

		public DirectoryInfoDirectoryNotFoundException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
	}
}

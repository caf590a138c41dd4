/*
 * An exception type, internal to its assembly, that adds nothing to Exception beyond the three
 * usual constructors and is excluded from code coverage.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    class DirectoryInfoDirectoryNotFoundException : Exception
    {
        public DirectoryInfoDirectoryNotFoundException() { }
        public DirectoryInfoDirectoryNotFoundException(String message) : base(message) { }
        public DirectoryInfoDirectoryNotFoundException(String message, Exception innerException) : base(message, innerException) { }
    }
}

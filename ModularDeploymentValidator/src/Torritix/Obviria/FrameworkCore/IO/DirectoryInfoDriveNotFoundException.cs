/*
 * A public exception type that adds nothing to Exception beyond the three usual constructors and
 * is excluded from code coverage.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class DirectoryInfoDriveNotFoundException : Exception
    {
        public DirectoryInfoDriveNotFoundException() { }
        public DirectoryInfoDriveNotFoundException(String message) : base(message) { }
        public DirectoryInfoDriveNotFoundException(String message, Exception innerException) : base(message, innerException) { }
    }
}

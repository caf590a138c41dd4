/*
 * A public exception type that adds nothing to Exception beyond the three usual constructors and
 * is excluded from code coverage.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class FileInfoNotSupportedException : Exception
    {
        public FileInfoNotSupportedException() { }
        public FileInfoNotSupportedException(String message) : base(message) { }
        public FileInfoNotSupportedException(String message, Exception innerException) : base(message, innerException) { }
    }
}

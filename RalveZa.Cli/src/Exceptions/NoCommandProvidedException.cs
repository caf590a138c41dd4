/*
 * Exception for a call that names no command; it holds only a message and adds nothing beyond
 * Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class NoCommandProvidedException : Exception
    {
        public NoCommandProvidedException() : base(message: "")
        {
        }

        public NoCommandProvidedException(string message) : base(message)
        {
        }
    };

} //namespace

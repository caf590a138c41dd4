/*
 * Exception for a command given without options; the commands here throw it with their help text
 * when the option dictionary is null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class NoOptionProvidedException : Exception
    {
        public NoOptionProvidedException() : base(message: "")
        {
        }

        public NoOptionProvidedException(string message) : base(message)
        {
        }
    };

} //namespace

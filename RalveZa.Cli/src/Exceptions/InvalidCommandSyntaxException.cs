/*
 * Exception for badly formed command syntax; it holds only a message and adds no state or
 * behaviour beyond Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class InvalidCommandSyntaxException : Exception
    {
        public InvalidCommandSyntaxException() : base(message: "")
        {
        }

        public InvalidCommandSyntaxException(string message) : base(message)
        {
        }
    };

} //namespace

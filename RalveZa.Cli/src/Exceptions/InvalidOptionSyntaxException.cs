/*
 * Exception for badly formed option syntax; it holds only a message and adds no state or behaviour
 * beyond Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class InvalidOptionSyntaxException : Exception
    {
        public InvalidOptionSyntaxException() : base(message: "")
        {
        }

        public InvalidOptionSyntaxException(string message) : base(message)
        {
        }
    };

} //namespace

/*
 * Exception for a command the CLI rejects; it holds only a message and adds no fields of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class InvalidCommandProvidedException : Exception
    {
        public InvalidCommandProvidedException() : base(message: "")
        {
        }

        public InvalidCommandProvidedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Joins the two strings with the platform line break, so the usage text begins on its own
        /// line.
        /// </summary>
        public InvalidCommandProvidedException(string valueName, string usage) : this (valueName + Environment.NewLine + usage)
        {
        }
    };//InvalidCommandProvidedException

} //namespace

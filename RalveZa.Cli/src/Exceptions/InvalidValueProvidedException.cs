/*
 * Exception for an option value that fails checking; it holds only a message and adds no fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class InvalidValueProvidedException : Exception
    {
        public InvalidValueProvidedException() : base(message: "")
        {
        }

        public InvalidValueProvidedException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is the first string, a platform line break, then the usage text, as in the
        /// name-plus-help form the commands throw.
        /// </summary>
        public InvalidValueProvidedException(string valueName, string usage) : this(valueName + Environment.NewLine + usage)
        {
        }
    };//InvalidValueProvidedException
} //namespace

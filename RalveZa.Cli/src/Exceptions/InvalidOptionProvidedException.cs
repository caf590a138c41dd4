/*
 * Exception for an option the CLI rejects; it holds only a message and adds no fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class InvalidOptionProvidedException : Exception
    {
        public InvalidOptionProvidedException() : base(message: "")
        {
        }

        public InvalidOptionProvidedException(string message) : base(message)
        {
        }

        /// <summary>
        /// The commands in this program pass the first option key given and their help text, so the
        /// message is that key with the usage on the next line.
        /// </summary>
        public InvalidOptionProvidedException(string valueName, string usage) : this(valueName + Environment.NewLine + usage)
        {
        }
    };//InvalidOptionProvidedException

} //namespace

/*
 * Exception for a command the system cannot carry out; it holds only a message and adds no fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class UnsupportedCommandException : Exception
    {
        public UnsupportedCommandException() : base(message: "")
        {
        }

        public UnsupportedCommandException(string message) : base(message)
        {
        }

        /// <summary>
        /// Joins the first string and the usage text with a platform line break, putting the usage
        /// on its own line.
        /// </summary>
        public UnsupportedCommandException(string valueName, string usage) : this(valueName + Environment.NewLine + usage)
        {
        }
    };//UnsupportedCommandException
} //namespace

/*
 * Exception for a setting that is not supported; it holds only a message and adds nothing beyond
 * Exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Cli.Exceptions
{
    [ExcludeFromCodeCoverage]
    internal sealed class UnsupportedSettingException : Exception
    {
        public UnsupportedSettingException() : base(message: "")
        {
        }

        public UnsupportedSettingException(string message) : base(message)
        {
        }
    };
} //namespace

/*
 * Exception for missing settings, offering empty, message-only, and message-with-inner-exception
 * constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class SettingsNotFoundException : Exception
    {
        public SettingsNotFoundException()
        { }

        public SettingsNotFoundException(string message)
            : base(message)
        { }

        public SettingsNotFoundException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}

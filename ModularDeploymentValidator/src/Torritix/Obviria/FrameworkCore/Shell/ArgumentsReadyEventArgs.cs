using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// Carries the command-line arguments another instance handed over.
    /// </summary>
    public class ArgumentsReadyEventArgs : EventArgs
    {
        public IEnumerable<string> Arguments { get; }

        public ArgumentsReadyEventArgs(IEnumerable<string> arguments)
        {
            Arguments = arguments;
        }
    }
}

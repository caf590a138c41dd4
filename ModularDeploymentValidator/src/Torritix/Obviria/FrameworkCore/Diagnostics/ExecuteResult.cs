/*
 * Holds a finished process's exit code and its captured output and error lines.
 */
namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;

    public sealed class ExecuteResult
    {
        public Int32 ExitCode { get; set; }
        public String[] Output { get; set; }
        public String[] Error { get; set; }
    }
}

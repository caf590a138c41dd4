using System.Threading.Tasks;

namespace Torritix.Obviria.Execution
{
    /// <summary>One run of a program: start it, wait for it and read its exit code.</summary>
    public interface IExecutionOperation
    {
        string ExecutableBinaryPath { get; }

        string Arguments { get; }

        /// <summary>The program's exit code once it ended; -1 before, or when it was stopped at its time-out.</summary>
        int ExitCode { get; }

        /// <summary>Runs the program and waits for it to end.</summary>
        void Start();

        Task StartAsync();
    }
}

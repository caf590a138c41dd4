using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Torritix.Obviria.Execution
{
    public static class ExecutionFactory
    {
        /// <summary>
        /// A run of <paramref name="executablePath"/>; <paramref name="commandTimeoutInMSec"/> (0: none) stops it when it takes longer.
        /// </summary>
        public static IExecutionOperation CreateExecution(string executablePath, string arguments = "", bool noLoop = false, bool enablePreScan = false,
            string workingDirPath = null, bool enableLogging = true, bool runAsUser = false, int commandTimeoutInMSec = 0, string customWorkingDirectory = null)
        {
            return new ProcessExecution(executablePath, arguments ?? string.Empty, customWorkingDirectory ?? workingDirPath, commandTimeoutInMSec);
        }

        private sealed class ProcessExecution : IExecutionOperation
        {
            private readonly string _WorkingDirectory;
            private readonly int _Timeout;

            public ProcessExecution(string executablePath, string arguments, string workingDirectory, int timeout)
            {
                ExecutableBinaryPath = executablePath;
                Arguments = arguments;
                _WorkingDirectory = workingDirectory;
                _Timeout = timeout;
            }

            public string ExecutableBinaryPath { get; }

            public string Arguments { get; }

            public int ExitCode { get; private set; } = -1;

            public void Start()
            {
                var startInfo = new ProcessStartInfo(ExecutableBinaryPath, Arguments) { UseShellExecute = false, CreateNoWindow = true };
                if (!string.IsNullOrEmpty(_WorkingDirectory))
                {
                    startInfo.WorkingDirectory = _WorkingDirectory;
                }
                using (Process process = Process.Start(startInfo))
                {
                    if (process.WaitForExit(_Timeout > 0 ? _Timeout : -1))
                    {
                        ExitCode = process.ExitCode;
                    }
                    else
                    {
                        process.Kill(true);
                    }
                }
            }

            public Task StartAsync()
            {
                return Task.Run(Start);
            }
        }
    }
}

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Torritix.Obviria.FrameworkCore.ObjectExtension;

    /// <summary>
    /// Runs a console tool, echoing and capturing both output streams character by character.
    /// </summary>
    public static class ProcessEx
    {
        /// <summary>
        /// Start console utility process.
        /// </summary>
        /// <param name="strProcessPathName">Full path name to the executable file of the process to start</param>
        /// <param name="strArguments">Set of command line parameters to pass to the process to start</param>
        /// <param name="sCancellationToken">Token used to terminate the console utility process</param>
        /// <returns>Object that contains all information regarding the execution of the console utility</returns>
        /// <exception cref="ApplicationException">Unable to start process with the <paramref name="strProcessPathName"/> file name</exception>
        public static async Task<ExecuteResult> StartConsoleAsync(String strProcessPathName, String strArguments, CancellationToken sCancellationToken)
        {
            var sProcessStartInfo = new ProcessStartInfo(strProcessPathName, strArguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };

            using (var objProcess = Process.Start(sProcessStartInfo))
            {
                if (objProcess != null)
                {
                    // Cancelling kills the process, which ends both streams and lets the read loop
                    // finish.
                    using (sCancellationToken.Register(() => { objProcess.Kill(); }))
                    {
                        var objOutputWriter = new IO.ConsoleWriter();
                        var objErrorWriter = new IO.ConsoleWriter();

                        // One pending single-character read per stream; each is renewed only after
                        // its character is handled, so both streams are drained in parallel
                        // without blocking one another.
                        var objOutputTask = objProcess.StandardOutput.ReadAsync();
                        var objErrorTask = objProcess.StandardError.ReadAsync();

                        do
                        {
                            var sTaskCompleted = await Task.WhenAny(objOutputTask, objErrorTask).ConfigureAwait(false);
                            var iValue = sTaskCompleted.Result;
                            if (sTaskCompleted == objOutputTask)
                            {
                                // A negative value marks end of stream; that task is then left
                                // completed and not renewed.
                                if (iValue >= 0)
                                {
                                    objOutputWriter.Write((Char)iValue);
                                    Console.Out.Write((Char)iValue);
                                    objOutputTask = objProcess.StandardOutput.ReadAsync();
                                }
                            }
                            else if (sTaskCompleted == objErrorTask && iValue >= 0)
                            {
                                objErrorWriter.Write((Char)iValue);
                                Console.Error.Write((Char)iValue);
                                objErrorTask = objProcess.StandardError.ReadAsync();
                            }
                        } while ((!objOutputTask.IsCompleted || !objErrorTask.IsCompleted) || (objOutputTask.Result >= 0 || objErrorTask.Result >= 0));

                        // Both streams may close before the exit is recorded, so the exit is
                        // awaited before the result is built.
                        objProcess.WaitForExit();
                        if (objProcess.HasExited)
                        {
                            return new ExecuteResult { ExitCode = objProcess.ExitCode, Output = objOutputWriter.ToArray(), Error = objErrorWriter.ToArray() };
                        }
                        else
                            throw new ApplicationException("Process output stream ended before the application exit");
                    }
                }
                else
                    throw new ApplicationException("Unable to start '" + strProcessPathName + "' process");
            }
        }
    }
}

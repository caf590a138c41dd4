using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// ProcessRunner can be used to call actions on process like running it, stopping it, etc.
/// </summary>
public class ProcessRunner : IProcessRunner
{
    private string _workingDir;
    /// <summary>
    /// The system directory is always allowed without the signature check; entries are stored
    /// without a trailing separator to match the form of _workingDir.
    /// </summary>
    private readonly HashSet<string> _allowDirectoryList =
        new(StringComparer.OrdinalIgnoreCase) { Environment.SystemDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) };

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessRunner"/> class.
    /// </summary>
    /// <param name="workingDir"></param>
    public ProcessRunner(string workingDir)
    {
        if (string.IsNullOrEmpty(workingDir))
        {
            throw new DtpException("RunProcess: Failed to start");
        }

        // Normalized to a full path without a trailing separator so it compares against the allow
        // list and can be joined with a single backslash in BuildProcess.
        _workingDir = Path.GetFullPath(workingDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Validates that the current working directory is valid.
    /// </summary>
    /// <returns></returns>
    public bool IsValid()
    {
        return IsValidDirectory(_workingDir).success;
    }

    /// <summary>
    /// Validates that the current working directory is valid.
    /// </summary>
    /// <returns></returns>
    public void Validate()
    {
        var (success, ex) = IsValidDirectory(_workingDir);
        if(success)
        {
            return;
        }

        // Clearing the directory makes every later IsValid and Validate call fail, even if the
        // directory becomes valid again.
        _workingDir = string.Empty;
        throw ex;
    }

    /// <summary>
    /// Checks if the directory is valid.
    /// </summary>
    /// <param name="directory"></param>
    /// <returns>true/false</returns>
    private (bool success, CryptographicException? exception) IsValidDirectory(string directory)
    {
        if (string.IsNullOrEmpty(directory))
        {
            return new ValueTuple<bool, CryptographicException?>(false, new CryptographicException("IProcessRunner: No working directory was provided" ));
        }

        if (!Directory.Exists(directory))
        {
            return new(false, new CryptographicException ( "IProcessRunner: The provided working directory does not exist"));
        }
            
        // Compared with OrdinalIgnoreCase, matching Windows path case rules.
        if (_allowDirectoryList.Contains(directory))
        {
            return new(true, null);
        }
            
        try
        {
            // Check for digital signature for each .dll or .exe file 
            var files = Directory.GetFiles(directory, "*");
            foreach (var file in files)
            {
                // Check for digital signature
                string fileExtn = Path.GetExtension(file).ToLower();
                if(fileExtn.Equals(".dll") || fileExtn.Equals(".exe"))
                {
                    // Any exception from a signature check fails the whole directory through the
                    // catch below.
                    SignatureValidator.ValidateAnySignature(file);
                }
            }

            return new (true, null);
        }
        catch(Exception ex)
        {
            return new (false, new CryptographicException($"IProcessRunner: Validation failed", ex ));
        }
    }

    /// <summary>
    /// Builds the process to be run. This is so test can spy on it.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="args"></param>
    /// <param name="processOutputHandler"></param>
    /// <param name="processExitedHandler"></param>
    /// <returns></returns>
    private IAsyncProcess BuildProcess(string fileName, string? args = null, DataReceivedEventHandler? processOutputHandler=null, RunTestProcessExitedHandler? processExitedHandler=null)
    {
        var process = new Process
                      {
                          StartInfo = new ProcessStartInfo
                          {
                              WindowStyle = ProcessWindowStyle.Hidden,
                              CreateNoWindow = true,
                              UseShellExecute = false,
                              FileName = _workingDir + "\\" + fileName,
                              WorkingDirectory = _workingDir,
                              RedirectStandardOutput = true,
                              RedirectStandardError = true,
                              
                              Arguments = args ?? ""
                          }
                      };

        // EnableRaisingEvents must be set to true so that the Exited event is raised.
        process.EnableRaisingEvents = true;

        if (processOutputHandler!=null)
        {
            process.OutputDataReceived += processOutputHandler;
        }
            
        if (processExitedHandler!=null)
        {
            process.Exited += (s, e) =>
                              {
                                  processExitedHandler.Invoke(s as Process, e);
                              };
        }

        return new AsyncProcess(process);
    }
    /// <summary>
    /// Validates the working directory, then builds and starts the process.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="args"></param>
    /// <param name="processOutputHandler"></param>
    /// <param name="processExitedHandler"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public Task<IAsyncProcess> RunProcess(string fileName, string args, DataReceivedEventHandler processOutputHandler, RunTestProcessExitedHandler processExitedHandler, CancellationToken cancellationToken)
    {
        Validate();
        var process = BuildProcess(fileName, args, processOutputHandler, processExitedHandler);
        // The directory is validated immediately before the process is built and started, so no
        // process starts from a directory that failed validation.
        process.Start();
        // start process output read
        // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.process.standardoutput?view=net-6.0#examples
        process.BeginOutputReadLine();
            
        return Task.FromResult(process);
    }

    private class AsyncProcess : IAsyncProcess
    {
        private readonly Process _process;
        public AsyncProcess(Process p)
        {
            _process = p;
        }
        public async Task<string> GetStdErrAsync()
        {
            return await _process.StandardError.ReadToEndAsync();
        }

        public void Start()
        {
            _process.Start();
        }

        public void BeginOutputReadLine()
        {
            _process.BeginOutputReadLine();
        }

        public async Task WaitForExitAsync(CancellationToken cancellationToken)
        {
            await _process.WaitForExitAsync(cancellationToken);
        }

        public Task<int> GetExitCode()
        {
            return Task.FromResult(_process.ExitCode);
        }

        public Task Kill()
        {
            // Passing true also kills child processes; the returned task completes once the
            // process has exited.
            _process.Kill(true);

            return _process.WaitForExitAsync();
        }
    }
}

using System.Diagnostics;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Called when a process started by <see cref="IProcessRunner"/> exits.</summary>
public delegate void RunTestProcessExitedHandler(Process? process, EventArgs e);

/// <summary>A started process, awaited asynchronously.</summary>
public interface IAsyncProcess
{
    Task<string> GetStdErrAsync();

    void Start();

    void BeginOutputReadLine();

    Task WaitForExitAsync(CancellationToken cancellationToken);

    Task<int> GetExitCode();

    Task Kill();
}

/// <summary>Runs programs from one working directory once its binaries pass the signature check.</summary>
public interface IProcessRunner
{
    bool IsValid();

    void Validate();

    Task<IAsyncProcess> RunProcess(string fileName, string args, DataReceivedEventHandler processOutputHandler, RunTestProcessExitedHandler processExitedHandler, CancellationToken cancellationToken);
}

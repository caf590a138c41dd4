/*
 * Describes the process at the client end of a named pipe. The constructor gets the client process
 * ID from the pipe handle or throws. Process, PathName and Identity are looked up on first access
 * and cached; the latter two go through Process, which throws if that process has already exited.
 * Dispose covers only what was actually created.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Text;

namespace Torritix.Obviria.ServiceModel.Channels.ValidatedNamedPipe;

internal sealed class ClientInfo : IDisposable
{
    private readonly int _ProcessId;
    private Process? _Process;
    private string? _PathName;
    private WindowsIdentity? _Identity;

    public Process Process => _Process ??= Process.GetProcessById(_ProcessId);

    public string PathName => _PathName ??= GetClientPath();

    public WindowsIdentity Identity
    {
        get
        {
            if (_Identity == null)
            {
                // The token handle is closed when this block ends, after the WindowsIdentity has
                // been built from it.
                using var handle = new SafeGeneralHandle(AdvAPIEx.GetProcessPrimaryToken(Process.Handle));

                _Identity = new(handle.DangerousGetHandle());
            }

            return _Identity;
        }
    }

    public ClientInfo(nint namedPipeHandle)
    {
        if (Kernel.GetNamedPipeClientProcessId(namedPipeHandle, out uint processId))
        {
            _ProcessId = (int)processId;
        }
        else
        {
            // Pads the handle in hex to pointer width: handle 0x1A4 prints as 0x00000000000001a4
            // on a 64-bit process and as 0x000001a4 on a 32-bit one.
            string format;
            switch (IntPtr.Size)
            {
                case 4:
                    format = "x8";
                    break;
                case 8:
                    format = "x16";
                    break;
                default:
                    format = "x";
                    break;
            }

            string handleText = namedPipeHandle.ToString(format);
            throw new ArgumentException($"Unable to retrieve a process ID for the named pipe handle 0x{handleText}");
        }
    }

    public void Dispose()
    {
        _Process?.Dispose();
        _Identity?.Dispose();
    }

    private string GetClientPath()
    {
        // Starts at 261 characters. Each failure with error 122 doubles the buffer (261, 522,
        // 1044, ...) and retries, and any other error throws Win32Exception.
        var pathBuilder = new StringBuilder(261);
        int capacity = pathBuilder.Capacity;
        while (!Kernel.QueryFullProcessImageName(Process.Handle, 0, pathBuilder, ref capacity))
        {
            switch (Kernel.GetLastError())
            {
                case 122u:
                    pathBuilder = new StringBuilder(pathBuilder.Capacity * 2);
                    // capacity is passed by ref, so it is reset to match each new buffer.
                    capacity = pathBuilder.Capacity;
                    break;
                case var error:
                    throw new Win32Exception((int)error, "Unable to retrieve a process path");
            }
        }

        return pathBuilder.ToString();
    }
}

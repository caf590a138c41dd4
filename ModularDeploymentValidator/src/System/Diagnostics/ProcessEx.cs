/*
 * Extension that narrows the system-wide file handle enumeration to handles whose process id
 * equals the given process's id.
 */
using Torritix.Obviria.FrameworkCore.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace System.Diagnostics
{
    public static class ProcessEx
    {
        public static IEnumerable<FileHandle> EnumerateFileHandles(this Process process)
        {
            return SystemResources.EnumerateFileHandles().Where(handle => handle.ProcessId == (uint)process.Id);
        }
    }
}

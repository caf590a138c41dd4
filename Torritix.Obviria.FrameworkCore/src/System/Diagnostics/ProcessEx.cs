/*
 * Lists the file handles held by a process by filtering the handle enumeration from
 * SystemResources on the process's id; the filter runs lazily, as the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Diagnostics;

namespace System.Diagnostics
{
    public static class ProcessEx
    {
        public static IEnumerable<FileHandle> EnumerateFileHandles(this Process process)
        {
            return SystemResources
                .EnumerateFileHandles()
                .Where(handle => handle.ProcessId == process.Id);
        }
    }
}

/*
 * Lists the file handles open across the system. It reads the whole handle table with
 * NtQuerySystemInformation and keeps entries whose object type number equals HANDLE_TYPE_FILE and
 * whose handle value is nonzero. The query buffer grows until the call succeeds, and a failed
 * query gives an empty list. Each kept entry becomes a FileHandle, and all are collected into a
 * list before the buffer is released.
 */
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Interop.Global;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public static class SystemResources
    {
        /// <summary>
        /// Compared exactly with each entry's ObjectTypeNumber; entries of any other type are
        /// skipped.
        /// </summary>
        private const byte HANDLE_TYPE_FILE = 36;

        public static IEnumerable<FileHandle> EnumerateFileHandles()
        {
            using (var handleInformation = QuerySystemHandleInformation())
            {
                // Null means the query failed or gave up after repeated exceptions.
                if (handleInformation == null)
                {
                    return new List<FileHandle>();
                }

                var handles = handleInformation.AsCompositeStructure().EnumerateItems();

                // Entries are read out of the unmanaged buffer, so they are all copied into this
                // list before the using block disposes it.
                var lstHandles = new List<FileHandle>();
                foreach (var handle in handles)
                {
                    if (!IsFileHandle(handle) || handle.Handle == 0)
                    {
                        continue;
                    }

                    lstHandles.Add(new FileHandle(handle));
                }

                return lstHandles;
            }
        }

        /// <summary>
        /// Returns null on any status other than success or length mismatch, and after too many
        /// exceptions; otherwise returns a buffer the caller must dispose.
        /// </summary>
        private static HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE> QuerySystemHandleInformation()
        {
            var dwQuerySize = 0U;
            var systemHandleInfoBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>();
            var i = 0;
            while (true)
            {
                try
                {
                    var status = Ntdll.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemHandleInformation, systemHandleInfoBuffer, (uint) systemHandleInfoBuffer.Size,
                                                                ref dwQuerySize);
                    if (status == NTSTATUS.STATUS_INFO_LENGTH_MISMATCH)
                    {
                        // The reported size gets a tenth added as margin before reallocating, for
                        // example 100000 becomes 110000; mismatch retries have no limit.
                        dwQuerySize += dwQuerySize / 10;
                        systemHandleInfoBuffer.Dispose();
                        systemHandleInfoBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>((int) dwQuerySize, true);
                        continue;
                    }

                    if (status == NTSTATUS.STATUS_SUCCESS)
                    {
                        break;
                    }

                    systemHandleInfoBuffer.Dispose();
                    systemHandleInfoBuffer = null;
                    break;
                }
                catch
                {
                    systemHandleInfoBuffer.Dispose();

                    // Each exception frees the buffer and retries with the last reported size. The
                    // check i++ > 3 first holds when i is 4, so the fifth exception gives up after
                    // four reallocations.
                    if (i++ > 3)
                    {
                        systemHandleInfoBuffer = null;
                        break;
                    }

                    systemHandleInfoBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>((int) dwQuerySize, true);
                }
            }

            return systemHandleInfoBuffer;
        }

        private static bool IsFileHandle(SYSTEM_HANDLE handle)
        {
            return handle.ObjectTypeNumber == HANDLE_TYPE_FILE;
        }
    }
}

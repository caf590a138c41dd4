/*
 * Lists the file handles open across the system. It reads the system handle table through
 * NtQuerySystemInformation into a buffer and keeps entries whose object type number equals
 * HANDLE_TYPE_FILE and whose handle value is nonzero. Each kept entry is wrapped in a FileHandle.
 * The buffer is read completely into a list before it is disposed, and a failed query gives an
 * empty list.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public static class SystemResources
    {
        private const byte HANDLE_TYPE_FILE = 36;//0x24

        public static IEnumerable<FileHandle> EnumerateFileHandles()
        {
            // A using statement accepts a null buffer, so the null check inside runs without a
            // disposal error.
            using (var queryBuffer = QuerySystemHandleInformation())
            {
                if (queryBuffer == null)
                {
                    return new List<FileHandle>();
                }

                IEnumerable<SYSTEM_HANDLE> allHandles = queryBuffer.AsCompositeStructure().EnumerateItems();

                var fileHandles = new List<FileHandle>();
                foreach (var systemHandle in allHandles)
                {
                    if (!IsFileHandle(systemHandle))
                    {
                        continue;
                    }

                    if (systemHandle.Handle == 0)
                    {
                        continue;
                    }

                    fileHandles.Add(new FileHandle(systemHandle));
                }

                return fileHandles;
            }
        }

        /// <summary>
        /// The caller owns the returned buffer and must dispose it. On INFO_LENGTH_MISMATCH the
        /// reported size is raised by a tenth before retrying, so 100000 becomes 110000, leaving
        /// room if the table grows between calls. Any other failing status returns null.
        /// </summary>
        private static HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>? QuerySystemHandleInformation()
        {
            UInt32 length = 0;
            var queryBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>();
            Int32 reps = 0;
            while (true)
            {
                try
                {
                    var status = Ntdll.NtQuerySystemInformation(SYSTEM_INFORMATION_CLASS.SystemHandleInformation, queryBuffer, (uint)queryBuffer.Size, ref length);

                    if (status == NTSTATUS.INFO_LENGTH_MISMATCH)
                    {
                        length = length + length / 10;
                        queryBuffer.Dispose();
                        queryBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>((Int32)length, freeBuffer: true);
                    }
                    else if (status == NTSTATUS.SUCCESS)
                    {
                        return queryBuffer;
                    }
                    else
                    {
                        queryBuffer.Dispose();
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    queryBuffer.Dispose();

                    // Retries after an exception until reps exceeds 3: exceptions seen with reps 0
                    // to 3 allocate a new buffer, and the fifth exception returns null.
                    if (reps++ > 3)
                    {
                        return null;
                    }

                    queryBuffer = new HGlobalStructureBuffer<SYSTEM_HANDLE_INFO, SYSTEM_HANDLE>((Int32)length, freeBuffer: true);
                }
            }
        }


        private static bool IsFileHandle(SYSTEM_HANDLE handle) => handle.ObjectTypeNumber == HANDLE_TYPE_FILE;

    }
}

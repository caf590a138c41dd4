/*
 * Reads and removes NTFS reparse data on one file or directory path, fixed at construction.
 * GetReparseTag opens the path itself, not its target, asks for its reparse data with
 * FSCTL_GET_REPARSE_POINT and returns the tag, or 0 when the call fails. IsSymlink treats a
 * symbolic-link or mount-point tag as a link. Delete opens the path for writing and sends
 * FSCTL_DELETE_REPARSE_POINT with the current tag. It throws only when that call fails and the
 * path still reads as a link.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using Torritix.Obviria.FrameworkCore.Unmanaged;
using System.Runtime.InteropServices;

namespace LorveVan
{
    public sealed class ReparsePoint
    {
        /// <summary>
        /// Sequential layout of the reparse header followed by a fixed inline name buffer;
        /// ByValArray with SizeConst makes the marshaled size constant.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct REPARSE_DATA_BUFFER
        {
            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] PathBuffer;
        }

        [Flags]
        private enum EDesiredAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,
        }

        [Flags]
        private enum EShareMode : uint
        {
            FileShareNone = 0x00000000,
            FileShareRead = 0x00000001,
            FileShareWrite = 0x00000002,
            FileShareDelete = 0x00000004,
        }

        private enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5,
        }

        [Flags]
        private enum EFlagsAndAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000,
        }

        /// <summary>
        /// Must equal SizeConst on PathBuffer; Delete allocates the array with this length before
        /// marshaling.
        /// </summary>
        private const uint BUFFER_SIZE = 1024;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
        private const int FSCTL_DELETE_REPARSE_POINT = 0x900AC;
        private const int FSCTL_GET_REPARSE_POINT = 0x900A8;
        private readonly string _Path;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, EDesiredAccess dwDesiredAccess, EShareMode dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFlagsAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr InBuffer, int nInBufferSize, IntPtr OutBuffer, int nOutBufferSize, out int pBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Only FullName is kept, and the path is reopened on every call, so each method sees the
        /// current state on disk.
        /// </summary>
        internal ReparsePoint(System.IO.DirectoryInfo directoryInfo)
        {
            _Path = directoryInfo.FullName;
        }

        internal ReparsePoint(System.IO.FileInfo fileInfo)
        {
            _Path = fileInfo.FullName;
        }

        public bool IsSymlink()
        {
            uint tag;
            tag = GetReparseTag();
            // A mount-point tag also counts, so directory junctions report true as well.
            return (tag == IO_REPARSE_TAG_SYMLINK || tag == IO_REPARSE_TAG_MOUNT_POINT);
        }

        public void Delete()
        {
            bool ok;
            int dontCare;
            REPARSE_DATA_BUFFER buffer;
            // BackupSemantics allows a directory to be opened, and OpenReparsePoint opens the link
            // itself rather than what it points to; the SafeFileHandle closes the handle when the
            // using block ends.
            using (SafeFileHandle fileHandle = new SafeFileHandle(CreateFile(_Path, EDesiredAccess.GenericWrite, EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete, IntPtr.Zero, ECreationDisposition.OpenExisting, EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, IntPtr.Zero), true))
            {
                buffer = new REPARSE_DATA_BUFFER();
                // The delete request must carry the tag currently on the path, so it is read first
                // through a separate handle.
                buffer.ReparseTag = GetReparseTag();
                buffer.ReparseDataLength = 0;
                buffer.PathBuffer = new byte[BUFFER_SIZE];
                ok = false;
                using (HGlobalStructure<REPARSE_DATA_BUFFER> buf = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref buffer))
                {
                    // The 8 input bytes cover ReparseTag (4), ReparseDataLength (2) and Reserved
                    // (2), the header that the delete request needs; no output buffer is used.
                    ok = DeviceIoControl(fileHandle.DangerousGetHandle(), FSCTL_DELETE_REPARSE_POINT, buf, 8, IntPtr.Zero, 0, out dontCare, IntPtr.Zero);
                }
                if (!ok)
                {
                    // A failure is ignored when the path no longer reads as a link, for example
                    // when it had no reparse data to delete.
                    if (IsSymlink())
                    {
                        throw new Win32Exception();
                    }
                }
            }
        }

        private uint GetReparseTag()
        {
            uint tag;
            int bytesReturned;
            bool result;
            REPARSE_DATA_BUFFER buffer;
            tag = 0;
            using (SafeFileHandle fileHandle = new SafeFileHandle(CreateFile(_Path, EDesiredAccess.GenericRead, EShareMode.FileShareRead | EShareMode.FileShareWrite | EShareMode.FileShareDelete, IntPtr.Zero, ECreationDisposition.OpenExisting, EFlagsAndAttributes.BackupSemantics | EFlagsAndAttributes.OpenReparsePoint, IntPtr.Zero), true))
            {
                buffer = new REPARSE_DATA_BUFFER();
                using (HGlobalStructure<REPARSE_DATA_BUFFER> buf = new HGlobalStructure<REPARSE_DATA_BUFFER>(ref buffer))
                {
                    // The output size is the full marshaled structure, the header plus the
                    // 1024-byte buffer; only the tag is read from the result.
                    result = DeviceIoControl(fileHandle.DangerousGetHandle(), FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0, buf, Marshal.SizeOf(typeof(REPARSE_DATA_BUFFER)), out bytesReturned, IntPtr.Zero);
                    if (result)
                    {
                        tag = buf.AsStructure().ReparseTag;
                    }
                }
            }
            // 0 matches neither link tag, so IsSymlink returns false when the path cannot be
            // opened or has no reparse data.
            return tag;
        }
    }
}
